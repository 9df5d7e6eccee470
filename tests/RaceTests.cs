/*
 * Drives BattleControl through a whole cup race from MainWindow, and through windowless races from
 * TestSupport.NewRace whose loop the test ticks by hand. Countdown runs first wherever a check
 * needs a moving clock, since the race clock stays put until then. Queued and Drawn read the
 * private fields events and ui by reflection, so renaming them, or the Kind, Value1, Pieces, Id
 * and Position fields of their items, breaks these tests. AppSettings.Clock, Speech and AutoPilot
 * are shared static state, which is why tests clear PendingText before reading it.
 */
using System;
using System.Collections;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

/// <summary>
/// The race screen: a race from the main menu to its results, the status menu, item keys, and the
/// rules they rest on.
/// </summary>
public class RaceTests
{
	/// <summary>
	/// Runs the game loop until the countdown is over and the race clock runs.
	/// </summary>
	private static void Countdown(BattleControl race)
	{
		// Enter starts the countdown; the loop then ticks every 20 ms of real time until the race
		// clock leaves its value, for at most 30 seconds, and the assertion fails the test if it
		// never moved.
		race.OnKeyDown(Keys.Enter);
		DateTime end = DateTime.Now.AddSeconds(30);
		int before = AppSettings.Clock.Now();
		while (DateTime.Now < end && AppSettings.Clock.Now() == before)
		{
			TestSupport.Tick(race, 1);
			Thread.Sleep(20);
		}
		Assert.NotEqual(before, AppSettings.Clock.Now());
	}

	private static string SoundLog()
	{
		string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "sound.log");
		return File.Exists(path) ? File.ReadAllText(path) : string.Empty;
	}

	/// <summary>
	/// How many of the sound's plays the race has queued.
	/// </summary>
	private static int Queued(BattleControl race, SoundEffect effect)
	{
		int count = 0;
		foreach (object scheduled in (IList)typeof(GameScreenBase).GetField("events", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(race))
		{
			// Only Sound events whose Value1 is the effect's number are counted; other kinds of
			// event are skipped.
			if ((GameScreenBase.Layout)scheduled.GetType().GetField("Kind").GetValue(scheduled) == GameScreenBase.Layout.Sound && (int)scheduled.GetType().GetField("Value1").GetValue(scheduled) == (int)effect)
			{
				count++;
			}
		}
		return count;
	}

	/// <summary>
	/// Where the race's view draws the car.
	/// </summary>
	private static Location Drawn(BattleControl race, Route vehicle)
	{
		object view = typeof(BattleControl).GetField("ui", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(race);
		foreach (object piece in (IList)view.GetType().GetField("Pieces").GetValue(view))
		{
			if ((int)piece.GetType().GetField("Id").GetValue(piece) == vehicle.State.Id)
			{
				return (Location)piece.GetType().GetField("Position").GetValue(piece);
			}
		}
		return null;
	}

	[Fact]
	public void CupRaceFromTheMenuRunsToItsResultsAndBack()
	{
		MainWindow window = new MainWindow();
		window.Show();
		// 99 marks that RoundEnded has not fired yet; it must still be 99 after the results come
		// up.
		int result = 99;
		// AutoPilot lets the computer drive the player's car to the finish; finally turns it off
		// again because it is shared.
		AppSettings.AutoPilot = true;
		try
		{
			BattleControl race = window.StartRace(StageKind.Cup1);
			race.RoundEnded += value => result = value;
			Assert.Same(race, window.Screen);
			Assert.False(window.Menu.Visible);
			Countdown(race);
			Assert.Contains("96625302", SoundLog());
			Route player = race.Battlefield.CurrentVehicle();
			// Fuel and durability to spare, so the computer cannot wreck the car on the way.
			player.State.Fuel = 1000000;
			player.State.Durability = 1000000;
			TestSupport.Run(() => player.IsFinished(), 180, race);
			Assert.True(player.IsFinished(), "finished");
			// One tick after the finish, the first Enter speaks the results header and the second
			// ends the round: RoundEnded gets 1 for first place and -1 for any other, and the menu
			// comes back.
			TestSupport.Tick(race, 1);
			race.OnKeyDown(Keys.Enter);
			string header = AppSettings.Speech.PendingText;
			Assert.True(header.Contains("won") || header.Contains("place"), header);
			Assert.Equal(99, result);
			race.OnKeyDown(Keys.Enter);
			Assert.Equal(player.GetPlace() == 1 ? 1 : -1, result);
			Assert.Null(window.Screen);
			Assert.True(window.Menu.Visible, "menu");
		}
		finally
		{
			AppSettings.AutoPilot = false;
			window.Close();
		}
	}

	[Fact]
	public void EnterInARaceOpensTheStatusMenuAndHoldsTheRace()
	{
		BattleControl race = TestSupport.NewRace(StageKind.Free2, RuleKind.ItemHunt);
		Countdown(race);
		Route player = race.Battlefield.CurrentVehicle();
		TestSupport.Tick(race, 20);
		// Enter during the race opens the status menu; the tick after it lets the pause take hold
		// before clock and position are read.
		race.OnKeyDown(Keys.Enter);
		TestSupport.Tick(race, 1);
		int clock = AppSettings.Clock.Now();
		int lane = player.State.Position.Along;
		int segment = player.State.Position.Segment;
		// 200 ms and 20 ticks later, an unchanged clock, segment and lane show the race is held.
		Thread.Sleep(200);
		TestSupport.Tick(race, 20);
		Assert.Equal(clock, AppSettings.Clock.Now());
		Assert.Equal(segment, player.State.Position.Segment);
		Assert.Equal(lane, player.State.Position.Along);
		AppSettings.Speech.PendingText = string.Empty;
		race.OnKeyDown(Keys.Down);
		TestSupport.Tick(race, 1);
		Assert.NotEqual(string.Empty, AppSettings.Speech.PendingText);
		// Enter on the entry Down moved to lets the race go on, so clock and car move again.
		race.OnKeyDown(Keys.Enter);
		Thread.Sleep(100);
		TestSupport.Tick(race, 20);
		Assert.True(AppSettings.Clock.Now() > clock, "clock runs again");
		Assert.True(player.State.Position.Segment != segment || player.State.Position.Along != lane, "car moves again");
	}

	[Fact]
	public void ItemKeysUseTheItemInTheirSlotButNotOnIce()
	{
		BattleControl race = TestSupport.NewRace(StageKind.Free1, RuleKind.ItemHunt);
		Route player = race.Battlefield.CurrentVehicle();
		player.ItemSlots[0].Kind = ItemKind.Boost;
		player.ItemSlots[0].Count = 1;
		player.ItemSlots[1].Kind = ItemKind.Shield;
		player.ItemSlots[1].Count = 1;
		int speed = player.Speed();
		// X uses slot 1 only: the shield takes effect and empties its slot, while slot 0's boost
		// and the speed stay as they were.
		race.HandleVehicleKey(player, Keys.X);
		Assert.True(player.State.HasEffect(CodeValues.Shield));
		Assert.Equal(ItemKind.None, player.ItemSlots[1].Kind);
		Assert.Equal(ItemKind.Boost, player.ItemSlots[0].Kind);
		Assert.Equal(speed, player.Speed());
		// On an Ice tile, Z keeps the boost and marks the car Blocked. On Bump, the boost is used
		// and speed goes from s to s + 2. A further Z on the now empty slot adds nothing.
		race.Battlefield.Track.Segments[player.GetSegment()].Info.Tile = Session.Ice;
		race.HandleVehicleKey(player, Keys.Z);
		Assert.Equal(ItemKind.Boost, player.ItemSlots[0].Kind);
		Assert.True(player.State.HasEffect(CodeValues.Blocked));
		race.Battlefield.Track.Segments[player.GetSegment()].Info.Tile = Session.Bump;
		race.HandleVehicleKey(player, Keys.Z);
		Assert.Equal(ItemKind.None, player.ItemSlots[0].Kind);
		Assert.Equal(speed + 2, player.Speed());
		race.HandleVehicleKey(player, Keys.Z);
		Assert.Equal(speed + 2, player.Speed());
	}

	[Fact]
	public void TimedEffectsEndOnTheRaceClockAndLetTheirLoopGo()
	{
		BattleControl race = TestSupport.NewRace(StageKind.Free1, RuleKind.ItemHunt);
		Route player = race.Battlefield.CurrentVehicle();
		// The effect starts at clock 10000 with 5; at 15001, ExpireEffects ends it and sets its
		// sound handle back to 0.
		AppSettings.Clock.Set(10000);
		race.ApplyEffect(player, CodeValues.Heavy, SoundEffect.Heavy, 5);
		int loop = player.State.Effects[CodeValues.Heavy].Sound;
		Assert.True(loop > 0);
		Assert.True(race.CheckEffect(player, CodeValues.Heavy));
		AppSettings.Clock.Set(15001);
		race.ExpireEffects(player);
		Assert.False(player.State.HasEffect(CodeValues.Heavy));
		Assert.Equal(0, player.State.Effects[CodeValues.Heavy].Sound);
	}

	[Fact]
	public void CarsSideBySideCollideAndTheLoserTakesDamage()
	{
		BattleControl race = TestSupport.NewRace(StageKind.Free2, RuleKind.ItemHunt);
		Route first = race.Battlefield.VehicleAt(0);
		Route second = race.Battlefield.VehicleAt(1);
		// Both cars on one spot, one of them Heavy: the collision takes exactly 1 durability off
		// the pair and makes each the other's Rival. With Invincible set on the first, a second
		// collision takes nothing.
		second.State.Position.CopyFrom(first.State.Position);
		race.ApplyEffect(first, CodeValues.Heavy, SoundEffect.None, 5);
		int health = first.State.Durability + second.State.Durability;
		race.ResolveCollision(first, 0);
		Assert.Equal(health - 1, first.State.Durability + second.State.Durability);
		Assert.True(first.Rival == second && second.Rival == first);
		first.State.Invincible = 5;
		race.ResolveCollision(first, 0);
		Assert.Equal(health - 1, first.State.Durability + second.State.Durability);
	}

	[Fact]
	public void HazardsHitTheCarThatRunsIntoThem()
	{
		BattleControl race = TestSupport.NewRace(StageKind.Free1, RuleKind.ItemHunt);
		Route player = race.Battlefield.CurrentVehicle();
		race.Effects.Clear();
		Location at = player.State.Position;
		int health = player.State.Durability;
		// A spike with 3 under the car stays on the board and gives Guard without damage; a mine
		// dropped at the same spot is removed and costs 1 durability.
		race.Effects.Place(ItemKind.Spike, at.Segment, at.GetLane(), at.Along, 3);
		race.ResolveTarget(player, 0);
		Assert.Equal(1, race.Effects.Count());
		Assert.True(player.State.HasEffect(CodeValues.Guard));
		Assert.Equal(health, player.State.Durability);
		race.Effects.Clear();
		race.Effects.Drop(race.Battlefield.VehicleAt(0), ItemKind.Mine, at);
		race.ResolveTarget(player, 0);
		Assert.Equal(0, race.Effects.Count());
		Assert.Equal(health - 1, player.State.Durability);
	}

	[Fact]
	public void ARivalsItemUseIsSaidUnderItsName()
	{
		BattleControl race = TestSupport.NewRace(StageKind.Free2, RuleKind.ItemHunt);
		Countdown(race);
		Route rival = race.Battlefield.VehicleAt(1);
		Assert.NotSame(race.Battlefield.CurrentVehicle(), rival);
		AppSettings.Speech.PendingText = string.Empty;
		rival.ItemSlots[0].Kind = ItemKind.Shield;
		rival.ItemSlots[0].Count = 1;
		race.UseItem(rival, 0);
		// Two ticks give the spoken line time to reach PendingText.
		TestSupport.Tick(race, 2);
		Assert.Contains("Blue Comet raised a shield", AppSettings.Speech.PendingText);
	}

	[Fact]
	public void AShockwaveCrashesOnlyTheCarsNearItAndTurnBasedPlayDrawsThem()
	{
		BattleControl race = TestSupport.NewRace(StageKind.Free2, RuleKind.ItemHunt);
		Route player = race.Battlefield.CurrentVehicle();
		Route rival = race.Battlefield.VehicleAt(1);
		int health = rival.State.Durability;
		// A lap ahead and half a lap round the course: far off.
		rival.State.Laps = player.State.Laps + 1;
		rival.State.Position.Segment = (player.State.Position.Segment + race.Battlefield.Track.GetSegmentCount() / 2) % race.Battlefield.Track.GetSegmentCount();
		player.ItemSlots[0].Kind = ItemKind.Shockwave;
		player.ItemSlots[0].Count = 2;
		// Count 2 lets the shockwave be used twice: first while the rival is far off, doing
		// nothing, then on the same spot, costing 3.
		race.UseItem(player, 0);
		Assert.Equal(health, rival.State.Durability);
		// In turn-based play the rival's drawn place lags its real one until ProcessEvents runs.
		race.Mode = GameScreenBase.PlayMode.TurnBased;
		rival.State.Laps = player.State.Laps;
		rival.State.Position.CopyFrom(player.State.Position);
		Assert.False(Drawn(race, rival).EqualsPosition(rival.State.Position));
		race.UseItem(player, 0);
		Assert.Equal(health - 3, rival.State.Durability);
		race.ProcessEvents();
		Assert.True(Drawn(race, rival).EqualsPosition(rival.State.Position), "drawn where it is");
	}

	[Fact]
	public void DigitKeysScanTheLaneToTheLeftAheadOrToTheRight()
	{
		BattleControl race = TestSupport.NewRace(StageKind.Free1, RuleKind.ItemHunt);
		Route player = race.Battlefield.CurrentVehicle();
		race.Effects.Clear();
		Location head = player.Head();
		Assert.True(head.GetLane() > 0);
		// A spike a few cells ahead in the lane to the left of the car: its cells get a second tone.
		race.Effects.Place(ItemKind.Spike, head.Segment, head.GetLane() - 1, head.Along + 3, 3);
		int tones = Queued(race, SoundEffect.Mine);
		race.HandleDigitKey(Keys.D2);
		// Scanning ahead (D2) or to the right (D3) queues 9 Mine tones each; scanning to the left
		// (D1) queues more, as the spike's cells add a second tone.
		Assert.Equal(tones + 9, Queued(race, SoundEffect.Mine));
		tones = Queued(race, SoundEffect.Mine);
		race.HandleDigitKey(Keys.D3);
		Assert.Equal(tones + 9, Queued(race, SoundEffect.Mine));
		tones = Queued(race, SoundEffect.Mine);
		race.HandleDigitKey(Keys.D1);
		Assert.True(Queued(race, SoundEffect.Mine) > tones + 9, "left lane's spike");
	}
}
