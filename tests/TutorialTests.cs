/*
 * Drives a tutorial race through its steps without real waiting, by pulling the due times of its
 * private scheduled events forward. Events reads that list by reflection; Pass moves every event's
 * Due earlier by a number of ms and runs one tick; Wait passes exactly the time left until the
 * first command 100 event; ReadStep repeats Wait until a given step is reached and its keys are
 * unlocked. The tests then press keys and check the stage, the player's last action and the speech
 * text left pending.
 */
using System;
using System.Collections;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

/// <summary>
/// The lessons: one from the main menu through its steps to its end, and the rules of its keys and
/// its timer.
/// </summary>
public class TutorialTests
{
	/// <summary>
	/// The list is a private instance field of GameScreenBase, so it is read by reflection.
	/// </summary>
	private static IList Events(BattleControl race)
	{
		return (IList)typeof(GameScreenBase).GetField("events", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(race);
	}

	/// <summary>
	/// Converts the named public field to int, so enum and integer fields of an event compare as
	/// plain numbers.
	/// </summary>
	private static int Field(object scheduled, string name)
	{
		return Convert.ToInt32(scheduled.GetType().GetField(name).GetValue(scheduled));
	}

	/// <summary>
	/// Lets ms of time pass for the lesson's events, then runs a tick.
	/// </summary>
	private static void Pass(BattleControl race, int ms)
	{
		foreach (object scheduled in Events(race))
		{
			// Lowering Due by ms makes the event look ms older, so the tick below handles whatever
			// is now due.
			scheduled.GetType().GetField("Due").SetValue(scheduled, Field(scheduled, "Due") - ms);
		}
		TestSupport.Tick(race, 1);
	}

	/// <summary>
	/// Lets the time pass until the lesson's next command (100/x) falls due.
	/// </summary>
	private static void Wait(BattleControl race)
	{
		int ms = 0;
		foreach (object scheduled in Events(race))
		{
			// Only the first matching command counts; the break stops at it.
			if (Field(scheduled, "Kind") == (int)GameScreenBase.Layout.Command && Field(scheduled, "Value1") == 100)
			{
				// Due is on the Environment.TickCount clock, so this is the time left, e.g. Due
				// 4000 ms ahead gives Pass(race, 4000); with no match ms stays 0 and Pass only
				// ticks.
				ms = Field(scheduled, "Due") - Environment.TickCount;
				break;
			}
		}
		Pass(race, ms);
	}

	/// <summary>
	/// Runs the lesson until the step has been read out and its keys are free.
	/// </summary>
	private static void ReadStep(BattleControl race, int step)
	{
		// At most 20 waits, so a step that never comes fails on the asserts below instead of
		// looping forever.
		for (int wait = 0; wait < 20 && (race.TutorialStage != step || race.TutorialLocked); wait++)
		{
			Wait(race);
		}
		Assert.Equal(step, race.TutorialStage);
		Assert.False(race.TutorialLocked, "unlocked");
	}

	/// <summary>
	/// How far the car is along the course in its lap: its segment, then its cell in it.
	/// </summary>
	private static int Place(Route car)
	{
		// Segment 2, cell 35 gives 2035; the order of places holds only while Along stays under
		// 1000.
		return car.GetState().Position.Segment * 1000 + car.GetState().Position.Along;
	}

	[Fact]
	public void SteerLessonFromTheMenuRunsOnItsKeysToItsEndAndBack()
	{
		// The keys choose the entry: the pointer, wherever it rests on the display, must not.
		AppSettings.PlayerProfile.MouseEnabled = false;
		MainWindow window = new MainWindow();
		window.Show();
		// 99 is a value RoundEnded is not expected to report, so the test can tell whether it has
		// fired.
		int result = 99;
		try
		{
			// Pumps window messages for 700 ms of wall time before any key is sent.
			for (DateTime end = DateTime.Now.AddMilliseconds(700); DateTime.Now < end; )
			{
				Application.DoEvents();
			}
			foreach (Keys key in new[] { Keys.PageDown, Keys.Down, Keys.Down, Keys.Down, Keys.Down, Keys.Enter })
			{
				TestSupport.Press(window.Menu, key);
			}
			BattleControl race = (BattleControl)window.Screen;
			Assert.Equal(StageKind.TutorialSteer, race.StageMode);
			race.RoundEnded += value => result = value;
			Assert.Equal(RuleKind.Tutorial, race.RaceRule);
			Assert.Equal(TutorialStep.Steer, race.TutorialStage);
			Assert.True(race.TutorialLocked);
			Wait(race);
			Assert.Equal(GameScreenBase.PlayMode.Silent, race.Mode);
			Assert.Equal("Steering. Wait for the countdown.", AppSettings.Speech.PendingText);
			Route player = race.Battlefield.CurrentVehicle();
			// The three arrays run side by side: at each step its key is pressed and the player's
			// last action must equal the matching entry, e.g. Down at Steer5 gives 2.
			int[] steps = { TutorialStep.Steer1, TutorialStep.Steer2, TutorialStep.Steer3, TutorialStep.Steer5, TutorialStep.Steer6 };
			Keys[] keys = { Keys.Right, Keys.Right, Keys.Right, Keys.Down, Keys.Up };
			int[] actions = { 0, 0, 0, 2, 1 };
			// -1 means no action has been taken yet.
			Assert.Equal(-1, player.LastAction());
			for (int index = 0; index < steps.Length; index++)
			{
				ReadStep(race, steps[index]);
				Assert.Equal(GameScreenBase.PlayMode.Realtime, race.Mode);
				race.OnKeyDown(keys[index]);
				Assert.Equal(TutorialStep.Waiting, race.TutorialStage);
				Assert.Equal(actions[index], player.LastAction());
			}
			ReadStep(race, TutorialStep.SteerDone);
			Assert.Equal("Well done. Drive on for a while.", AppSettings.Speech.PendingText);
			// Five ticks after SteerDone must move the car, so driving is free once the steps are
			// done.
			int place = Place(player);
			TestSupport.Tick(race, 5);
			Assert.NotEqual(place, Place(player));
			Wait(race);
			Assert.Equal(TutorialStep.Finished, race.TutorialStage);
			Assert.Equal("The lesson is over. Press any key.", AppSettings.Speech.PendingText);
			// RoundEnded has not fired before the last key; Space then ends the round with 0 and
			// returns to the menu.
			Assert.Equal(99, result);
			race.OnKeyDown(Keys.Space);
			Assert.Equal(0, result);
			Assert.Null(window.Screen);
			Assert.True(window.Menu.Visible, "menu");
		}
		finally
		{
			// Closing in finally keeps a failed assert from leaving the window open.
			window.Close();
		}
	}

	[Fact]
	public void KeysWaitForTheLessonToBeReadAndOnlyTheExpectedOneMovesOn()
	{
		BattleControl race = TestSupport.NewRace(StageKind.TutorialPass, RuleKind.Tutorial);
		// No cap here: the step is reached while still locked, before it is read out.
		while (race.TutorialStage != TutorialStep.Pass1)
		{
			Wait(race);
		}
		Assert.True(race.TutorialLocked);
		Route player = race.Battlefield.CurrentVehicle();
		// A correct key while locked is ignored: stage and action stay put.
		race.OnKeyDown(Keys.Right);
		Assert.Equal(TutorialStep.Pass1, race.TutorialStage);
		Assert.Equal(-1, player.LastAction());
		ReadStep(race, TutorialStep.Pass1);
		// Wrong keys are ignored even once unlocked.
		race.OnKeyDown(Keys.Left);
		race.OnKeyDown(Keys.Up);
		Assert.Equal(TutorialStep.Pass1, race.TutorialStage);
		Assert.Equal(-1, player.LastAction());
		// 3000 ms after the wrong keys the lesson points out the mistake.
		Pass(race, 3000);
		Assert.Equal("That is not the key for this step.", AppSettings.Speech.PendingText);
		race.OnKeyDown(Keys.Right);
		Assert.Equal(TutorialStep.Waiting, race.TutorialStage);
		Assert.Equal(0, player.LastAction());
		ReadStep(race, TutorialStep.Pass4);
		TestSupport.Tick(race, 60);
		race.OnKeyDown(Keys.Right);
		while (race.TutorialStage != TutorialStep.Pass5)
		{
			Wait(race);
		}
		TestSupport.Tick(race, 1);
		Assert.Equal("You passed it.", AppSettings.Speech.PendingText);
		// Passing means the player's place is now beyond the car at index 1.
		Assert.True(Place(player) > Place(race.Battlefield.VehicleAt(1)), "ahead");
	}

	[Fact]
	public void TimedStepsMoveOnWhenTheirTimeIsUp()
	{
		// Colors1 is a timed step: ten ticks leave the stage and the car where they were, and the
		// later steps come by waiting alone, with no key pressed.
		BattleControl race = TestSupport.NewRace(StageKind.TutorialColors, RuleKind.Tutorial);
		ReadStep(race, TutorialStep.Colors);
		ReadStep(race, TutorialStep.Colors1);
		int place = Place(race.Battlefield.CurrentVehicle());
		TestSupport.Tick(race, 10);
		Assert.Equal(TutorialStep.Colors1, race.TutorialStage);
		Assert.Equal(place, Place(race.Battlefield.CurrentVehicle()));
		ReadStep(race, TutorialStep.Colors2);
		ReadStep(race, TutorialStep.Colors3);
	}
}
