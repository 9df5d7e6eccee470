/// <summary>
/// A car's state in a race: laps, positions, meters, effects.
/// </summary>
public sealed partial class Status
{
	public bool InSlipstream;
	public int ItemCount;
	public int ActivityCount;
	public int WallContact;
	public int EventCount;
	public int WindActive;
	public int StepsWithoutSteering;
	public int StepsWithSteering;
	public int LevelCount;
	public int Durability;
	public bool Finished;
	public int Place;

	/// <summary>
	/// The position now and the one before the last move.
	/// </summary>
	public Location Position = new Location();
	public Location PreviousPosition = new Location();

	/// <summary>
	/// Laps completed, the band steered for, the Mud countdown, the band last entered, and the
	/// steering gate (below 1 a sideways input is dropped).
	/// </summary>
	public int Laps;
	public int TargetBand;
	public int MudCountdown;
	public int LastBand;
	public int SteeringGate;
	public Side SideInput;
	public Side LatchedSide;

	/// <summary>
	/// Parked after the finish, moves since the finish, finish place and time, previous place,
	/// the car the Shadow driver watches, and the standing.
	/// </summary>
	public bool Parked;
	public int MovesSinceFinish;
	public int FinishPlace;
	public int FinishTime;
	public int PreviousPlace;
	public int WatchedCarIndex;
	public int Standing;

	public RelationKind PlaceChange;
	public RelationKind GapClass;
	public RelationKind GapTrendAhead;
	public RelationKind GapTrendBehind;
	public ControllerKind Controller;
	public ControllerKind SecondController;
	public ControllerKind ThirdController;

	/// <summary>
	/// Fuel (one a move), energy (one a step on Sand) and the spin request of a Spring tile.
	/// </summary>
	public int Fuel;
	public int Energy;
	public bool SpinRequest;

	public Direction Color;
	public Direction DrawnColor;
	public int StartPlace;
	public int Id;
	public SpeedClassKind SpeedClass;
	public int DriverCode;
	public int MoveCountdown;
	public bool LateralLocked;

	/// <summary>
	/// How the board view draws the car: colour (1 to 10), picture, turn in degrees on the cell's,
	/// hidden, ghost, and the marks for boost, power (2 or 3), damage (health below -10, -20, -30)
	/// and a negative score.
	/// </summary>
	public int ColorIndex;
	public IconKind Icon;
	public int Angle;
	public int AngleOffset;
	public bool Hidden;
	public bool IsGhost;
	public int BoostCount;
	public int PowerLevel;
	public int Health;
	public int Score;

	/// <summary>
	/// Timed effects by CodeValues code.
	/// </summary>
	public TimedEffect[] Effects = new TimedEffect[CodeValues.Guard + 1];

	public Status()
	{
		for (int code = 0; code < Effects.Length; code++)
		{
			Effects[code] = new TimedEffect();
		}
	}

	public Location GetPosition()
	{
		return Position;
	}

	/// <summary>
	/// True while the effect's expiry lies ahead on the race clock.
	/// </summary>
	public bool HasEffect(int code)
	{
		return Effects[code].Expires > AppSettings.Clock.Now();
	}

	/// <summary>
	/// Starts a relation pass: the place change is reported only by the pass that saw it.
	/// </summary>
	public void ClearPlaceChange()
	{
		PlaceChange = RelationKind.None;
	}

	/// <summary>
	/// SortBy calls it before giving a running car its place; the place needs nothing prepared.
	/// </summary>
	public void PreparePlace()
	{
	}

	/// <summary>
	/// A finished car's driver stops deciding.
	/// </summary>
	public bool CanDecide()
	{
		return !Finished;
	}

	public void SetPlace(int place)
	{
		Place = place;
	}

	/// <summary>
	/// Moves the band steered for one band that way within the road's bands. Steering past the
	/// road's edge leaves the band and answers the side of the wall hit.
	/// </summary>
	public InputKind MoveTargetBand(Side side, int bands)
	{
		int edge = (Dimensions.Medium / Dimensions.Unit - bands) / 2;
		if (side == Side.Left)
		{
			if (TargetBand <= edge)
			{
				return InputKind.Left;
			}
			TargetBand--;
		}
		if (side == Side.Right)
		{
			if (TargetBand >= Dimensions.Medium / Dimensions.Unit - 1 - edge)
			{
				return InputKind.Right;
			}
			TargetBand++;
		}
		return InputKind.Straight;
	}

	public void SetStanding(int standing)
	{
		Standing = standing;
	}
}

/// <summary>
/// One timed effect: the race clock time it ends at.
/// </summary>
public sealed partial class TimedEffect
{
	public int Expires;
}
