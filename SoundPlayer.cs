using System;
using System.Collections.Generic;

public static partial class AppSettings
{
	public static SoundMixer SoundPlayer = new SoundMixer();
	public static RumblePad Rumble = new RumblePad();
}

/// <summary>
/// The race's sound effects: each sound has a handle and keeps whether it loops and plays, its
/// volume, level, pan and pitch; the sound device gets what would be heard, a change at a time.
/// </summary>
public sealed class SoundMixer
{
	private sealed class Sound
	{
		public string Name;
		public bool Looped;
		public int Device;
		public int Volume = 100;
		public float Level = 1f;
		public float Pan;
		public float Pitch = 1f;
	}

	private readonly Dictionary<int, Sound> sounds = new Dictionary<int, Sound>();
	private int lastHandle;

	/// <summary>
	/// A new sound, not yet playing; its handle.
	/// </summary>
	public int Load(string name, bool looped)
	{
		Sound sound = new Sound();
		sound.Name = name;
		sound.Looped = looped;
		sounds[++lastHandle] = sound;
		return lastHandle;
	}

	/// <summary>
	/// Starts the sound; one already playing goes on.
	/// </summary>
	public void Play(int handle)
	{
		Sound sound = Find(handle);
		if (sound == null || sound.Device > 0)
		{
			return;
		}
		sound.Device = SoundDevice.Play(sound.Name, sound.Looped, Loudness(sound));
		if (sound.Pan != 0f)
		{
			SoundDevice.SetPan(sound.Device, sound.Pan);
		}
		if (sound.Pitch != 1f)
		{
			SoundDevice.SetPitch(sound.Device, sound.Pitch);
		}
	}

	public void Stop(int handle)
	{
		Sound sound = Find(handle);
		if (sound == null || sound.Device == 0)
		{
			return;
		}
		SoundDevice.Stop(sound.Device);
		sound.Device = 0;
	}

	/// <summary>
	/// Stops the sound and forgets its handle.
	/// </summary>
	public void Release(int handle)
	{
		Stop(handle);
		sounds.Remove(handle);
	}

	public void StopAll()
	{
		foreach (int handle in new List<int>(sounds.Keys))
		{
			Stop(handle);
		}
	}

	/// <summary>
	/// Holds every sound; each plays again on its next Play.
	/// </summary>
	public void Pause()
	{
		StopAll();
	}

	public void Loop(int handle)
	{
		Sound sound = Find(handle);
		if (sound != null)
		{
			sound.Looped = true;
		}
	}

	/// <summary>
	/// Volume from 0 to 100.
	/// </summary>
	public void SetVolume(int handle, int volume)
	{
		Sound sound = Find(handle);
		if (sound != null)
		{
			SetLoudness(sound, volume, sound.Level);
		}
	}

	/// <summary>
	/// A share of the volume, from 0 to 1.
	/// </summary>
	public void SetLevel(int handle, float level)
	{
		Sound sound = Find(handle);
		if (sound != null)
		{
			SetLoudness(sound, sound.Volume, level);
		}
	}

	public void SetPan(int handle, float pan)
	{
		Sound sound = Find(handle);
		if (sound == null || sound.Pan == pan)
		{
			return;
		}
		sound.Pan = pan;
		if (sound.Device > 0)
		{
			SoundDevice.SetPan(sound.Device, pan);
		}
	}

	public void SetPitch(int handle, float pitch)
	{
		Sound sound = Find(handle);
		if (sound == null || sound.Pitch == pitch)
		{
			return;
		}
		sound.Pitch = pitch;
		if (sound.Device > 0)
		{
			SoundDevice.SetPitch(sound.Device, pitch);
		}
	}

	// Positions in space: the device pans by SetPan alone, so the listener and the sounds'
	// positions and their commit change nothing that is heard.

	public void SetListener(int x, int y, int z)
	{
	}

	public void SetListenerPosition(int x, int y, int z)
	{
	}

	public void SetPosition(int handle, int x, int y, int z)
	{
	}

	public void Commit(int mode)
	{
	}

	private Sound Find(int handle)
	{
		Sound sound;
		sounds.TryGetValue(handle, out sound);
		return sound;
	}

	private static int Loudness(Sound sound)
	{
		return (int)Math.Round(sound.Volume * Math.Max(0f, Math.Min(1f, sound.Level)));
	}

	private static void SetLoudness(Sound sound, int volume, float level)
	{
		int before = Loudness(sound);
		sound.Volume = volume;
		sound.Level = level;
		if (sound.Device > 0 && Loudness(sound) != before)
		{
			SoundDevice.SetVolume(sound.Device, Loudness(sound));
		}
	}
}

/// <summary>
/// The gamepad's motors.
/// </summary>
public sealed class RumblePad
{
	/// <summary>
	/// Runs the left and right motors at their speeds (0 to 65535) for their milliseconds.
	/// </summary>
	public void Vibrate(int pad, int leftSpeed, int leftTime, int rightSpeed, int rightTime)
	{
		SoundDevice.Rumble(pad, leftSpeed, leftTime, rightSpeed, rightTime);
	}
}
