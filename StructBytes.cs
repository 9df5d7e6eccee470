/*
 * Converts structs to and from their marshaled byte layout by copying through a temporary
 * unmanaged buffer, and joins byte arrays. Margins goes through StructToBytes and BytesToStruct as
 * four ints, and AppendStruct marshals a value and then adds it with Concat.
 */
using System;
using System.Runtime.InteropServices;

public class StructBytes
{
	public struct Margins
	{
		public int Left;
		public int Top;
		public int Right;
		public int Bottom;
	}
	public StructBytes()
	{
	}
	public byte[] ToBytes(int left, int top, int right, int bottom)
	{
		Margins margins = new Margins();
		margins.Left = left; margins.Top = top; margins.Right = right; margins.Bottom = bottom;
		return this.StructToBytes<Margins>(margins);
	}
	public Margins FromBytes(byte[] data)
	{
		return this.BytesToStruct<Margins>(data);
	}
	/// <summary>
	/// A null side returns the other array itself, not a copy, and both null gives null; lengths 3
	/// and 16 give 19 bytes, with the second array starting at index 3.
	/// </summary>
	public byte[] Concat(byte[] first, byte[] second)
	{
		byte[] result;
		if (first == null)
		{
			result = second;
		}
		else
		{
			if (second == null)
			{
				result = first;
			}
			else
			{
				byte[] array = new byte[first.Length + second.Length];
				first.CopyTo(array, 0);
				second.CopyTo(array, first.Length);
				result = array;
			}
		}
		return result;
	}
	public int SizeOf<TStruct>()
	{
		return Marshal.SizeOf(typeof(TStruct));
	}
	/// <summary>
	/// The struct bytes go after data, so with null data the result is the struct bytes alone.
	/// </summary>
	public byte[] AppendStruct<TStruct>(TStruct value, byte[] data) where TStruct : struct
	{
		byte[] structBytes = this.StructToBytes<TStruct>(value);
		return this.Concat(data, structBytes);
	}
	public byte[] StructToBytes<TStruct>(TStruct value) where TStruct : struct
	{
		int size = Marshal.SizeOf(typeof(TStruct));
		byte[] bytes = new byte[size];
		IntPtr buffer = IntPtr.Zero;
		try
		{
			buffer = Marshal.AllocHGlobal(size);
			Marshal.StructureToPtr(value, buffer, false);
			Marshal.Copy(buffer, bytes, 0, size);
		}
		finally
		{
			// The check skips freeing when AllocHGlobal failed and buffer is still zero.
			if (buffer != IntPtr.Zero)
			{
				Marshal.FreeHGlobal(buffer);
			}
		}
		return bytes;
	}
	public TStruct BytesToStruct<TStruct>(byte[] data) where TStruct : struct
	{
		return this.BytesToStructAt<TStruct>(data, 0);
	}
	public TStruct BytesToStructAt<TStruct>(byte[] data, int offset) where TStruct : struct
	{
		int size = Marshal.SizeOf(typeof(TStruct));
		IntPtr buffer = IntPtr.Zero;
		TStruct result;
		try
		{
			buffer = Marshal.AllocHGlobal(size);
			// Data must hold offset plus size bytes; Margins is 16 bytes, so offset 4 needs at
			// least 20.
			Marshal.Copy(data, offset, buffer, size);
			result = (TStruct)Marshal.PtrToStructure(buffer, typeof(TStruct));
		}
		finally
		{
			if (buffer != IntPtr.Zero)
			{
				Marshal.FreeHGlobal(buffer);
			}
		}
		return result;
	}
}
