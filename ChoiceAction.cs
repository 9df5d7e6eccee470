using System.Collections.Generic;

/// <summary>
/// What a sound channel plays: effects (Effect) or music (Music).
/// </summary>
public enum ActionKind
{
	Effect,
	Music
}

/// <summary>
/// A sound channel: it keeps its level and the handles of what it plays, and hands the output to
/// the sound device.
/// </summary>
public sealed class ChoiceAction
{
	public ActionKind Kind;

	private int level = 100;
	private readonly List<int> handles = new List<int>();

	public ChoiceAction(ActionKind kind)
	{
		Kind = kind;
	}

	/// <summary>
	/// Plays the sound once and gives its handle.
	/// </summary>
	public int Play(string name)
	{
		int handle = SoundDevice.Play(name, false, level);
		handles.Add(handle);
		return handle;
	}

	/// <summary>
	/// Plays the music in a loop, in place of what the channel played.
	/// </summary>
	public void PlayLoop(string name)
	{
		StopAll();
		handles.Add(SoundDevice.Play(name, true, level));
	}

	public void PlayMusic(string name)
	{
		PlayLoop(name);
	}

	/// <summary>
	/// Stops what the channel plays.
	/// </summary>
	public void StopAll()
	{
		foreach (int handle in handles)
		{
			SoundDevice.Stop(handle);
		}
		handles.Clear();
	}

	public void Stop()
	{
		StopAll();
	}

	/// <summary>
	/// Sets the level (0 to 100) of the channel and of what it plays.
	/// </summary>
	public void SetLevel(int newLevel)
	{
		level = newLevel;
		foreach (int handle in handles)
		{
			SoundDevice.SetVolume(handle, level);
		}
	}
}
