using System;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

/// <summary>
/// What several test classes do alike: keys to the menu, a race set up and run, a course and its
/// field, message boxes closed.
/// </summary>
internal static class TestSupport
{
	/// <summary>
	/// A key to the menu, as the window hands it on.
	/// </summary>
	public static void Press(SelectionPanel panel, Keys key)
	{
		typeof(SelectionPanel).GetMethod("SelectionPanel_KeyDown", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(panel, new object[] { panel, new KeyEventArgs(key) });
		panel.ProcessKey(panel, new KeyEventArgs(key));
	}

	/// <summary>
	/// A race screen of the stage by the rule, with no window: the test runs its loop.
	/// </summary>
	public static BattleControl NewRace(StageKind stage, RuleKind rule)
	{
		BattleControl race = new BattleControl();
		race.StageMode = stage;
		race.RaceRule = rule;
		race.Initialize();
		race.StartRace(0);
		return race;
	}

	public static void Tick(BattleControl race, int ticks)
	{
		for (int tick = 0; tick < ticks; tick++)
		{
			race.ProcessEvents();
			race.OnTick();
			Application.DoEvents();
		}
	}

	/// <summary>
	/// Runs the races' game loops (and what their links bring) until done says so or the time is up.
	/// </summary>
	public static void Run(Func<bool> done, int seconds, params BattleControl[] races)
	{
		DateTime end = DateTime.Now.AddSeconds(seconds);
		while (DateTime.Now < end && !done())
		{
			foreach (BattleControl race in races)
			{
				race.ProcessEvents();
				if (!race.IsPaused())
				{
					race.OnTick();
				}
			}
			Application.DoEvents();
			Thread.Sleep(2);
		}
	}

	public static TrackBoard Load(int level, int size)
	{
		CourseCatalog.Current.Select(level, size);
		TrackBoard board = new TrackBoard();
		board.LoadLayout(CourseCatalog.Current.Layout());
		board.LapCount = board.Settings.LapCount;
		return board;
	}

	/// <summary>
	/// Joins the course and the cars the way the race screen's StartRace does.
	/// </summary>
	public static TrafficSimulation Field(TrackBoard board, int cars)
	{
		TrafficSimulation sim = new TrafficSimulation();
		sim.AttachTrack(board);
		for (int code = 1; code <= cars; code++)
		{
			sim.SpawnVehicle(cars, board.GetSegmentCount() * 5, code, "car", sim.ColorForCode(code));
		}
		sim.SelectVehicle(0);
		return sim;
	}

	/// <summary>
	/// Closes each form (message box) that opens, then tells closed.
	/// </summary>
	public static System.Windows.Forms.Timer CloseEachForm(Action closed)
	{
		System.Windows.Forms.Timer closer = new System.Windows.Forms.Timer { Interval = 200 };
		closer.Tick += (s, e) =>
		{
			if (Application.OpenForms.Count > 0)
			{
				Application.OpenForms[Application.OpenForms.Count - 1].Close();
				closed();
			}
		};
		closer.Start();
		return closer;
	}
}
