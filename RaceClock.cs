using System.Diagnostics;

public static partial class AppSettings
{
	public static RaceClock Clock = new RaceClock();
}

/// <summary>
/// The race clock: milliseconds since it started. Paused it holds its time and runs on from it;
/// stopped it starts again from 0.
/// </summary>
public sealed class RaceClock
{
	private readonly Stopwatch watch = Stopwatch.StartNew();
	private int offset;
	private bool stopped;
	private int lastSecond;

	public int Now()
	{
		return offset + (int)watch.ElapsedMilliseconds;
	}

	public void Start()
	{
		if (stopped)
		{
			offset = 0;
			watch.Reset();
			stopped = false;
		}
		watch.Start();
	}

	public void Pause()
	{
		watch.Stop();
	}

	public void Stop()
	{
		watch.Stop();
		stopped = true;
	}

	/// <summary>
	/// The time a network race's host gives.
	/// </summary>
	public void Set(int milliseconds)
	{
		offset = milliseconds - (int)watch.ElapsedMilliseconds;
	}

	/// <summary>
	/// True once each time the clock passes a whole second.
	/// </summary>
	public bool Ticked()
	{
		int second = Now() / 1000;
		bool ticked = second != lastSecond;
		lastSecond = second;
		return ticked;
	}
}
