// Stand-in for the sound device and the gamepad's motors: nothing is played; each call writes what
// would be heard or felt to sound.log beside the exe.
using System;
using System.Globalization;
using System.IO;

public static class SoundDevice
{
	private static int lastHandle;

	public static int Play(string name, bool loop, int volume)
	{
		int handle = ++lastHandle;
		Write("play " + handle + " " + name + (loop ? " loop" : string.Empty) + " volume " + volume);
		return handle;
	}

	public static void Stop(int handle)
	{
		Write("stop " + handle);
	}

	public static void SetVolume(int handle, int volume)
	{
		Write("volume " + handle + " " + volume);
	}

	/// <summary>
	/// Pan from -1 (left) to 1 (right).
	/// </summary>
	public static void SetPan(int handle, float pan)
	{
		Write("pan " + handle + " " + pan.ToString(CultureInfo.InvariantCulture));
	}

	/// <summary>
	/// Playback speed, 1 the normal one.
	/// </summary>
	public static void SetPitch(int handle, float pitch)
	{
		Write("pitch " + handle + " " + pitch.ToString(CultureInfo.InvariantCulture));
	}

	/// <summary>
	/// The gamepad's motors: speed (0 to 65535) and milliseconds, left and right.
	/// </summary>
	public static void Rumble(int pad, int leftSpeed, int leftTime, int rightSpeed, int rightTime)
	{
		Write("rumble " + pad + " left " + leftSpeed + " " + leftTime + " right " + rightSpeed + " " + rightTime);
	}

	private static void Write(string line)
	{
		lock (typeof(SoundDevice))
		{
			File.AppendAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "sound.log"), line + Environment.NewLine);
		}
	}
}
