/*
 * Checks the course model and race rules on shipped courses: TestSupport.Load builds a TrackBoard,
 * TestSupport.Field puts cars on it in a TrafficSimulation, and Place forces one car onto a chosen
 * segment, row and cell so that a single move can be checked. Cell grids are indexed by row first,
 * then by cell along the segment. Tests select a course on the shared CourseCatalog.Current before
 * reading its layout.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;

public class CourseTests
{
	/// <summary>
	/// The target band is the band holding the row, found by integer division; the step stays 1
	/// until a test calls SetStep again.
	/// </summary>
	private static Route Place(TrafficSimulation sim, int index, int segment, int row, int cell)
	{
		Route car = sim.VehicleAt(index);
		car.State.Position.Segment = segment;
		car.State.Position.Across = row;
		car.State.Position.Along = cell;
		car.State.TargetBand = row / Dimensions.Unit;
		car.SavePosition();
		car.SetStep(1);
		return car;
	}

	[Fact]
	public void ACourseLoadsIntoSegmentsTurnsAndACollisionMap()
	{
		TrackBoard board = TestSupport.Load(1, 1);
		// 32 segments, 6 right turns and 26 straights, so there are no left turns.
		Assert.Equal(32, board.GetSegmentCount());
		Assert.Equal(6, board.Segments.Count(s => s.Info.Turn == InputKind.Right));
		Assert.Equal(26, board.Segments.Count(s => s.Info.Turn == InputKind.Straight));
		Cell[,] straight = board.GetCellGrid(board.Segments.First(s => s.Info.Turn == InputKind.Straight).Info.Index);
		// On a straight, row 12 is open up to cell 17 and blocked at cell 18.
		Assert.Equal(CellState.Hazard, straight[2, 0].State);
		Assert.Equal(CellState.None, straight[12, 17].State);
		Assert.Equal(CellState.Blocked, straight[12, 18].State);
		Assert.Equal(CellState.Hazard, straight[22, 0].State);
		Cell[,] turn = board.GetCellGrid(board.Segments.First(s => s.Info.Turn == InputKind.Right).Info.Index);
		// A right turn's rows are longer than a straight's: row 0 is still a hazard at cell 29.
		Assert.Equal(CellState.Hazard, turn[0, 29].State);
		Assert.Equal(CellState.Hazard, turn[24, 5].State);
		Assert.Equal(CellState.Blocked, turn[24, 6].State);

		TrackBoard narrow = TestSupport.Load(4, 4);
		// Three bands wall off the outer rows: rows 2 and 24 are blocked, row 7 is a hazard and
		// row 12 is open.
		Cell[,] cells = narrow.GetCellGrid(narrow.Segments.First(s => s.Info.BandCount == 3).Info.Index);
		Assert.Equal(CellState.Blocked, cells[2, 0].State);
		Assert.Equal(CellState.Hazard, cells[7, 0].State);
		Assert.Equal(CellState.None, cells[12, 0].State);
		Assert.Equal(CellState.Blocked, cells[24, 0].State);

		CourseCatalog.Current.Select(1, 1);
		LevelData single = CourseCatalog.Current.Layout();
		// The copy from Layout is cut to one band at its second point; segment 4 then keeps only
		// row 12 open.
		single.Points[1].BandCount = 1;
		TrackBoard lane = new TrackBoard();
		lane.LoadLayout(single);
		cells = lane.GetCellGrid(4);
		Assert.NotEqual(CellState.Blocked, cells[12, 0].State);
		Assert.Equal(CellState.Blocked, cells[11, 0].State);
		Assert.Equal(CellState.Blocked, cells[13, 0].State);
	}

	[Theory]
	[InlineData(1, 1)]
	[InlineData(2, 3)]
	public void CarsMoveChangeLanesCountLapsTakePlacesAndFinish(int level, int size)
	{
		TrackBoard board = TestSupport.Load(level, size);
		TrafficSimulation sim = TestSupport.Field(board, 10);
		HashSet<int> bands = new HashSet<int>();
		bool sorted = false;
		// Capped at 5000 ticks, the loop ends early once every car has finished or is disabled.
		for (int tick = 0; tick < 5000 && !sim.Vehicles.All(v => v.IsFinished() || v.IsDisabled()); tick++)
		{
			sim.SortBy(0);
			sim.LinkSlipstreams();
			// Cars move in sorted order over a ToList snapshot, skipping parked and disabled ones.
			foreach (Route car in sim.SortedVehicleList().ToList())
			{
				if (car.IsParked() || car.IsDisabled())
				{
					continue;
				}
				sim.DecideAction(car);
				if (sim.ScanAhead(car) == TrafficSimulation.MoveResult.Finished)
				{
					sim.AddFinished(car);
				}
				// Records the key id * 10 + band for each car and band seen; more keys than cars
				// proves that some car changed band.
				bands.Add(car.GetId() * 10 + car.GetBand());
			}
			sim.SortBy(1);
			// At tick 100, places must run 1, 2, 3 and so on in list order, with progress never
			// rising down the list.
			if (tick == 100)
			{
				List<Route> running = sim.GetRunningVehicles();
				for (int index = 0; index < running.Count; index++)
				{
					Assert.Equal(index + 1, running[index].GetPlace());
					Assert.True(index == 0 || sim.ProgressOf(running[index - 1]) >= sim.ProgressOf(running[index]));
				}
				sorted = true;
			}
		}
		Assert.True(sorted);
		Assert.True(bands.Count > sim.VehicleCount());
		List<Route> finished = sim.GetFinishedVehicles();
		// Each finisher's finish place and standing equal its position in the finished list.
		Assert.True(finished.Count >= 8);
		for (int place = 1; place <= finished.Count; place++)
		{
			Route car = finished[place - 1];
			Assert.Equal(place, car.GetFinishPlace());
			Assert.Equal(place, car.GetStanding());
			// On an open course the step that finishes on the goal may carry the car past the end.
			Assert.True(car.GetLaps() == board.Settings.LapCount || (board.Settings.LapCount == 0 && car.GetLaps() == 1));
		}
		Assert.All(sim.Vehicles.Except(finished), car => Assert.True(car.IsDisabled()));
	}

	[Fact]
	public void ACarAtTheRoadsEdgeIsHeldInsideAndHurt()
	{
		TrackBoard board = TestSupport.Load(4, 4);
		// Rows 0 and 24 lie outside the open rows; one ScanAhead brings the cars to rows 5 and 19,
		// records wall sides 3 and 2, and leaves each at durability 19.
		int segment = board.Segments.First(s => s.Info.BandCount == 3).Info.Index;
		TrafficSimulation sim = TestSupport.Field(board, 2);
		Route left = Place(sim, 0, segment, 0, 0);
		Route right = Place(sim, 1, segment, 24, 0);
		left.State.TargetBand = 1;
		right.State.TargetBand = 3;
		sim.ScanAhead(left);
		sim.ScanAhead(right);
		Assert.Equal(5, left.GetPosition().Across);
		Assert.Equal(3, left.State.WallContact);
		Assert.Equal(19, left.GetDurability());
		Assert.Equal(19, right.GetPosition().Across);
		Assert.Equal(2, right.State.WallContact);
		Assert.Equal(19, right.GetDurability());
	}

	[Fact]
	public void DistancesCountTheSegmentsBetweenTheCarsWhereverThePlayerIs()
	{
		TrackBoard board = TestSupport.Load(1, 1);
		TrafficSimulation sim = TestSupport.Field(board, 2);
		Route behind = Place(sim, 0, 1, 5, 0);
		Route ahead = Place(sim, 1, 2, 5, 0);
		sim.SortAll();
		Location from = new Location { Segment = 1, Across = 5 }, to = new Location { Segment = 2, Across = 5 };
		// Segment 8 is a right turn, whose row 5 is longer than a straight's.
		Assert.Equal(InputKind.Right, board.GetSegmentTurn(8));
		// With the cursor on segment 7, cars one segment apart measure 3, and the along offset at
		// row 5 is 18.
		board.SetCursor(7, 0);
		Assert.Equal(3, board.MeasureSignedDistance(behind, ahead));
		Assert.Equal(18, board.ComputeOffset(from, to).Along);
	}

	[Fact]
	public void EachCarOfTheLineupTakesItsTurnAndStopsOnlyForWhatItsStepReaches()
	{
		TrafficSimulation sim = TestSupport.Field(TestSupport.Load(1, 1), 4);
		sim.SortAll();
		for (int cycle = 0; cycle < 2; cycle++)
		{
			List<Route> turns = new List<Route>();
			// Each car comes once, equal to CurrentLineup, and then null follows; a second cycle
			// repeats the order, so the lineup restarts after null.
			for (Route car = sim.AdvanceLineup(); car != null; car = sim.AdvanceLineup())
			{
				Assert.Same(car, sim.CurrentLineup());
				turns.Add(car);
			}
			Assert.Equal(sim.SortedVehicleList(), turns);
		}

		// Row 12 of a straight is open up to cell 17.
		Route open = Place(sim, 0, 2, 12, 10);
		// A step of 5 from cell 10 ends on cell 15, short of the blocked cell 18.
		open.SetStep(5);
		Assert.Equal(TrafficSimulation.MoveResult.None, sim.ScanAhead(open));
		Assert.Equal(15, open.GetPosition().Along);
		Route end = Place(sim, 1, 2, 12, 15);
		// A step of 3 from cell 15 would reach cell 18, so the move reports Stopped.
		end.SetStep(3);
		Assert.Equal(TrafficSimulation.MoveResult.Stopped, sim.ScanAhead(end));
	}

	[Fact]
	public void ACollisionPushesTheLoserIntoTheNextBandAwayFromTheWinner()
	{
		TrafficSimulation sim = TestSupport.Field(TestSupport.Load(1, 1), 3);
		Route winner = Place(sim, 0, 3, 12, 8);
		Route loser = Place(sim, 1, 3, 13, 9);
		// The loser at row 13 goes to row 17, on the same segment and cell, away from the winner
		// at row 12; a car at row 11 goes to row 7.
		sim.SnapToGrid(winner, loser);
		Assert.Equal(17, loser.GetPosition().Across);
		Assert.Equal(3, loser.GetPosition().Segment);
		Assert.Equal(9, loser.GetPosition().Along);
		Route other = Place(sim, 2, 3, 11, 9);
		sim.SnapToGrid(winner, other);
		Assert.Equal(7, other.GetPosition().Across);
	}

	[Fact]
	public void TheShippedCoursesAreTheOnesTheRaceAsksForAndKeepTheRules()
	{
		// The courses asked for are 1,1, level 999 at sizes 1 to 3, and levels 2 to 4 at sizes 1
		// to 9; size 10 must not exist.
		List<int[]> asked = new List<int[]> { new[] { 1, 1 }, new[] { 999, 1 }, new[] { 999, 2 }, new[] { 999, 3 } };
		for (int level = 2; level <= 4; level++)
		{
			asked.AddRange(Enumerable.Range(1, 9).Select(size => new[] { level, size }));
			Assert.False(CourseCatalog.Current.Exists(level, 10));
		}
		foreach (int[] course in asked)
		{
			Assert.True(CourseCatalog.Current.Exists(course[0], course[1]));
			CourseCatalog.Current.Select(course[0], course[1]);
			LevelData data = CourseCatalog.Current.Layout();
			List<SegmentInfo> points = data.Points;
			// Consecutive points, wrapping to the first only on a lapped course, must differ and
			// lie straight or diagonal (dx equal to dy), with 3 or 5 bands.
			for (int index = 0; index < points.Count - (data.Settings.LapCount == 0 ? 1 : 0); index++)
			{
				SegmentInfo next = points[(index + 1) % points.Count];
				int dx = Math.Abs(next.X - points[index].X), dy = Math.Abs(next.Y - points[index].Y);
				Assert.True(dx + dy > 0);
				Assert.True(dx == 0 || dy == 0 || dx == dy);
				Assert.Contains(points[index].BandCount, new[] { 3, 5 });
				Assert.NotEqual(7, points[index].TileCode);
			}
			TrackBoard board = new TrackBoard();
			board.LoadLayout(data);
			Assert.InRange(board.GetSegmentCount(), 5, board.TileLimit);
			// An open course (LapCount 0) has one goal tile, on its last segment; a lapped course
			// has none.
			int goals = board.Segments.Count(s => s.Info.Tile == Session.Goal);
			Assert.Equal(data.Settings.LapCount == 0 ? 1 : 0, goals);
			Assert.True(data.Settings.LapCount > 0 || board.GetSegmentTile(board.GetSegmentCount() - 1) == Session.Goal);
		}
		CourseCatalog.Current.Select(1, 1);
		// Layout returns a fresh copy, so editing it leaves course 1,1 at 3 laps.
		CourseCatalog.Current.Layout().Settings.LapCount = 100;
		Assert.Equal(3, CourseCatalog.Current.Layout().Settings.LapCount);
	}

	[Fact]
	public void SlipstreamMovesCostNoFuelAndTheRacePhaseFollowsTheLaps()
	{
		TrackBoard board = TestSupport.Load(1, 1);
		TrafficSimulation sim = TestSupport.Field(board, 2);
		Route behind = Place(sim, 0, 1, 12, 0);
		Route ahead = Place(sim, 1, 4, 12, 0);
		// Only the rear car, on segment 1, is linked to the leader on segment 4; it then moves
		// without using fuel while the leader uses 1.
		sim.LinkSlipstreams();
		Assert.True(behind.State.InSlipstream);
		Assert.Same(ahead, behind.SlipstreamLeader);
		Assert.False(ahead.State.InSlipstream);
		int fuel = behind.GetFuel();
		sim.ScanAhead(behind);
		sim.ScanAhead(ahead);
		Assert.Equal(fuel, behind.GetFuel());
		Assert.Equal(fuel - 1, ahead.GetFuel());

		// The result is Front at lap 0, Middle at lap 1, and Back at lap 2 on segment 30.
		Assert.Equal(ZoneKind.Front, board.ClassifyPosition(behind.State));
		behind.State.Laps = 1;
		Assert.Equal(ZoneKind.Middle, board.ClassifyPosition(behind.State));
		behind.State.Laps = 2;
		behind.State.Position.Segment = 30;
		Assert.Equal(ZoneKind.Back, board.ClassifyPosition(behind.State));
	}

	[Fact]
	public void BrokenCoursesUnknownCoursesAndStoppedCarsFail()
	{
		LevelData single = new LevelData();
		single.Points.Add(new SegmentInfo { BandCount = 5 });
		Assert.Throws<ArgumentOutOfRangeException>(() => new TrackBoard().LoadLayout(single));
		Assert.Throws<KeyNotFoundException>(() => CourseCatalog.Current.Select(5, 1));

		TrafficSimulation sim = TestSupport.Field(TestSupport.Load(1, 1), 2);
		Route empty = Place(sim, 0, 2, 12, 0);
		Route held = Place(sim, 1, 2, 17, 0);
		// Having no fuel, or a Held effect that never expires, keeps a car on cell 0.
		empty.State.Fuel = 0;
		held.State.Effects[CodeValues.Held].Expires = int.MaxValue;
		sim.ScanAhead(empty);
		sim.ScanAhead(held);
		Assert.Equal(0, empty.GetPosition().Along);
		Assert.Equal(0, held.GetPosition().Along);
	}

	[Fact]
	public void ACourseLoadedIntoABoardThatDrewAnotherIsLaidOutAfresh()
	{
		System.Drawing.Rectangle area = new System.Drawing.Rectangle(0, 0, 800, 600);
		TrackBoard fresh = TestSupport.Load(999, 3);
		// Both boards get the same lap count; after drawing course 999,2 first, the reloaded board
		// must place cell 0,0,0 where a fresh board does.
		fresh.LapCount = 100;
		fresh.RenderTrack(area);
		TrackBoard board = TestSupport.Load(999, 2);
		board.LapCount = 100;
		board.RenderTrack(area);
		CourseCatalog.Current.Select(999, 3);
		board.LoadLayout(CourseCatalog.Current.Layout());
		board.RenderTrack(area);
		Assert.NotEqual(System.Drawing.Point.Empty, board.GetCellCentre(0, 0, 0));
		Assert.Equal(fresh.GetCellCentre(0, 0, 0), board.GetCellCentre(0, 0, 0));
	}
}
