using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;

/// <summary>
/// The key tests shared by the menus and the race screen, the random rolls, and the int/byte
/// conversions of the data sent over the wire.
/// </summary>
public static class KeyMap
{
	private static readonly Random random = new Random();
	private static Dictionary<string, Keys> bindings;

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

	public static bool IsCancel(Keys key)
	{
		return key == Keys.Escape;
	}

	public static bool IsHelp(Keys key)
	{
		return key == Keys.F1;
	}

	public static bool IsReplay(Keys key)
	{
		return key == Keys.F2;
	}

	public static bool IsRanking(Keys key)
	{
		return key == Keys.F3;
	}

	public static bool IsPause(Keys key)
	{
		return key == Keys.Pause;
	}

	/// <summary>
	/// The digit of a number key, or -1.
	/// </summary>
	public static int DigitOf(Keys key)
	{
		if (key >= Keys.D0 && key <= Keys.D9)
		{
			return key - Keys.D0;
		}
		return -1;
	}

	/// <summary>
	/// Whether the key is the one bound to the name in keys.txt beside the exe ("name,key" lines,
	/// the key by its Keys name).
	/// </summary>
	public static bool IsKey(Keys key, string name)
	{
		if (bindings == null)
		{
			Dictionary<string, Keys> read = new Dictionary<string, Keys>();
			string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "keys.txt");
			if (File.Exists(path))
			{
				foreach (string line in File.ReadAllLines(path))
				{
					string[] parts = line.Split(new char[] { ',' }, 2);
					if (parts.Length == 2)
					{
						read[parts[0].Trim()] = (Keys)Enum.Parse(typeof(Keys), parts[1].Trim());
					}
				}
			}
			bindings = read;
		}
		Keys bound;
		return bindings.TryGetValue(name, out bound) && bound == key;
	}

	/// <summary>
	/// The time seconds after now, both on the race clock.
	/// </summary>
	public static int Deadline(int seconds, int now)
	{
		return now + seconds * 1000;
	}

	/// <summary>
	/// True when there is no deadline or it has passed; a passed one is cleared.
	/// </summary>
	public static bool Expired(ref int deadline, int now)
	{
		if (deadline != 0 && now < deadline)
		{
			return false;
		}
		deadline = 0;
		return true;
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
	public static int ParseInt(string text)
	{
		return ListHelper.ParseInt(text);
	}
}
