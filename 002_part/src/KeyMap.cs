using System;
using System.Windows.Forms;

/// <summary>
/// The key tests shared by the menus and the race screen, the random rolls, and the int/byte
/// conversions of the data sent over the wire.
/// </summary>
public static class KeyMap
{
	private static readonly Random random = new Random();

	public static bool IsUp(Keys key)
	{
		return key == Keys.Up || key == Keys.NumPad8;
	}

	public static bool IsDown(Keys key)
	{
		return key == Keys.Down || key == Keys.NumPad2;
	}

	public static bool IsLeft(Keys key)
	{
		return key == Keys.Left || key == Keys.NumPad4;
	}

	public static bool IsRight(Keys key)
	{
		return key == Keys.Right || key == Keys.NumPad6;
	}

	public static bool IsPageUp(Keys key)
	{
		return key == Keys.PageUp || key == Keys.NumPad9;
	}

	public static bool IsPageDown(Keys key)
	{
		return key == Keys.PageDown || key == Keys.NumPad3;
	}

	public static bool IsHome(Keys key)
	{
		return key == Keys.Home || key == Keys.NumPad7;
	}

	public static bool IsEnd(Keys key)
	{
		return key == Keys.End || key == Keys.NumPad1;
	}

	public static bool IsEnter(Keys key)
	{
		return key == Keys.Enter || key == Keys.Space;
	}

	/// <summary>
	/// A roll in [0, max).
	/// </summary>
	public static int Random(int max)
	{
		lock (random)
		{
			return random.Next(max);
		}
	}

	/// <summary>
	/// Four little-endian bytes a value.
	/// </summary>
	public static byte[] ToBytes(int[] values)
	{
		byte[] data = new byte[values.Length * 4];
		Buffer.BlockCopy(values, 0, data, 0, data.Length);
		return data;
	}

	public static int[] ToInts(byte[] data)
	{
		int[] values = new int[data.Length / 4];
		Buffer.BlockCopy(data, 0, values, 0, values.Length * 4);
		return values;
	}

	/// <summary>
	/// The number in text, or 0 when it is not one.
	/// </summary>
	public static int cms(string text)
	{
		int value;
		return int.TryParse(text, out value) ? value : 0;
	}
}
