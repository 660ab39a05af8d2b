using System;
#if !UNITY_FLASH
using System.Reflection.Emit;

#endif

using UnityEngine;

namespace AmplifyImpostors
{
	/// <summary>
	/// Class mapping the asset's version.
	/// </summary>
	[System.Serializable]
	public class VersionInfo
	{
		public const byte Major = 0;
		public const byte Minor = 9;
		public const byte Release = 1;

		public static byte Revision = 0;

		/// <summary>
		/// Returns the current version mapped : Major.Minor.Release [rRevision].
		/// </summary>
		/// <returns>The mapped version</returns>
		public static string StaticToString()
		{
			return string.Format( "{0}.{1}.{2}{3}", Major, Minor, Release, ( Revision > 0 ? ( "r" + Revision ) : string.Empty ) );
		}

		/// <summary>
		/// Returns the current full version number
		/// </summary>
		/// <returns>The mapped version</returns>
		public static int FullNumber { get { return ( 10000 * Major + 1000 * Minor + 100 * Release + Revision ); } }

		public static string FullLabel { get { return "Version=" + FullNumber; } }
	}
}
