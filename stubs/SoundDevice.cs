// Stand-in for the sound device: nothing is played; each call writes what would be heard to
// sound.log beside the exe.
using System;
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

	private static void Write(string line)
	{
		lock (typeof(SoundDevice))
		{
			File.AppendAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "sound.log"), line + Environment.NewLine);
		}
	}
}
