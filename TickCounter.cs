using System;

/// <summary>
/// Counts how many periods of its rate (in ms) have passed since it was last reset.
/// </summary>
public sealed class TickCounter
{
	private int rate = 1;
	private int started;

	public void Start()
	{
		Reset();
	}

	public void SetRate(int milliseconds)
	{
		rate = milliseconds;
	}

	public void Reset()
	{
		started = Environment.TickCount;
	}

	public int Steps()
	{
		return (Environment.TickCount - started) / rate;
	}
}
