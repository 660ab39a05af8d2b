// Stand-in for the engine's ComputeBuffer: a block of count * stride bytes holding a real copy of the data set into it; no graphics device is involved.
using System;
using System.Runtime.InteropServices;

namespace UnityEngine
{
	public enum ComputeBufferType
	{
		Default = 0,
		IndirectArguments = 256
	}

	public class ComputeBuffer : IDisposable
	{
		private byte[] contents;

		public ComputeBuffer(int count, int stride) : this(count, stride, ComputeBufferType.Default)
		{
		}

		public ComputeBuffer(int count, int stride, ComputeBufferType type)
		{
			if (count <= 0)
			{
				throw new ArgumentException("ComputeBuffer count must be greater than 0.", "count");
			}
			if (stride <= 0 || stride % 4 != 0)
			{
				throw new ArgumentException("ComputeBuffer stride must be a positive multiple of 4.", "stride");
			}
			contents = new byte[count * stride];
		}

		/// <summary>Copies the whole array into the start of the buffer.</summary>
		public void SetData(Array data)
		{
			SetData(data, 0, 0, data.Length);
		}

		/// <summary>Copies count elements from data[managedBufferStartIndex] to element computeBufferStartIndex of the buffer (elements sized as data's).</summary>
		public void SetData(Array data, int managedBufferStartIndex, int computeBufferStartIndex, int count)
		{
			int elementSize = ElementSize(data);
			CheckRange(data, managedBufferStartIndex, computeBufferStartIndex, count, elementSize);
			GCHandle handle = GCHandle.Alloc(data, GCHandleType.Pinned);
			try
			{
				IntPtr source = handle.AddrOfPinnedObject() + managedBufferStartIndex * elementSize;
				Marshal.Copy(source, contents, computeBufferStartIndex * elementSize, count * elementSize);
			}
			finally
			{
				handle.Free();
			}
		}

		public void Release()
		{
			contents = null;
		}

		public void Dispose()
		{
			Release();
		}

		private static int ElementSize(Array data)
		{
			if (data == null)
			{
				throw new ArgumentNullException("data");
			}
			return Marshal.SizeOf(data.GetType().GetElementType());
		}

		private void CheckRange(Array data, int managedStart, int bufferStart, int elements, int elementSize)
		{
			if (contents == null)
			{
				throw new InvalidOperationException("The ComputeBuffer has been released.");
			}
			if (managedStart < 0 || bufferStart < 0 || elements < 0 || managedStart + elements > data.Length || (bufferStart + elements) * elementSize > contents.Length)
			{
				throw new ArgumentException("Bad indices/count arguments (managed start " + managedStart + ", buffer start " + bufferStart + ", count " + elements + ").");
			}
		}
	}
}
