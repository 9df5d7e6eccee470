using System.Diagnostics;

public static partial class AppSettings
{
	public static RaceClock Clock = new RaceClock();
}

/// <summary>
/// The race clock: milliseconds since it started.
/// </summary>
public sealed class RaceClock
{
	private readonly Stopwatch watch = Stopwatch.StartNew();

	public int Now()
	{
		return (int)watch.ElapsedMilliseconds;
	}
}
