// Stand-in for the engine's SystemInfo: this machine as .NET and /proc/cpuinfo tell it; no graphics device, as on a headless machine.
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace UnityEngine
{
	public static class SystemInfo
	{
		public static string operatingSystem
		{
			get { return RuntimeInformation.OSDescription; }
		}

		public static string processorType
		{
			get { return CpuInfo("model name") ?? RuntimeInformation.ProcessArchitecture.ToString(); }
		}

		public static int processorCount
		{
			get { return Environment.ProcessorCount; }
		}

		// In MHz, 0 when the machine does not tell.
		public static int processorFrequency
		{
			get
			{
				double mhz;
				string s = CpuInfo("cpu MHz");
				return s != null && double.TryParse(s, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out mhz) ? (int)Math.Round(mhz) : 0;
			}
		}

		// In MB.
		public static int systemMemorySize
		{
			get { return (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024L * 1024L)); }
		}

		public static string graphicsDeviceName
		{
			get { return "Headless"; }
		}

		public static string graphicsDeviceVendor
		{
			get { return "None"; }
		}

		public static string graphicsDeviceVersion
		{
			get { return "None"; }
		}

		public static bool supportsInstancing
		{
			get { return false; }
		}

		public static bool supportsComputeShaders
		{
			get { return false; }
		}

		// The first value of that field in /proc/cpuinfo, or null.
		private static string CpuInfo(string field)
		{
			try
			{
				if (!File.Exists("/proc/cpuinfo"))
				{
					return null;
				}
				foreach (string line in File.ReadLines("/proc/cpuinfo"))
				{
					int colon = line.IndexOf(':');
					if (colon > 0 && line.Substring(0, colon).Trim() == field)
					{
						return line.Substring(colon + 1).Trim();
					}
				}
			}
			catch (IOException)
			{
			}
			return null;
		}
	}
}
