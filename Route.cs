/// <summary>
/// One car: its state, driver, item slots, the cars it follows and is followed by, and the cells
/// it moves a step.
/// </summary>
public sealed partial class Route
{
	public Status State = new Status();
	public DriverProfile Driver = new DriverProfile();
	public PendingAction[] ItemSlots = new PendingAction[] { new PendingAction(), new PendingAction(), new PendingAction(), new PendingAction() };

	/// <summary>
	/// Control (1 human), bought item costs and counts, tempo, course length in segments.
	/// </summary>
	public int ControlMode;
	public int[] ItemCosts;
	public int[] ItemCounts;
	public int Tempo;
	public int SegmentCount;

	/// <summary>
	/// An item use was accepted; the driver asks for the warp; the car in whose slipstream it
	/// runs; the cars one place ahead and behind.
	/// </summary>
	public bool ItemRequested;
	public bool WarpRequested;
	public Route SlipstreamLeader;
	public Route CarAhead;
	public Route CarBehind;

	public string Name;
	private int step = 1;
	private int handling;

	/// <summary>
	/// A new car: its id, name, full meters, and steering allowed.
	/// </summary>
	public void Initialize(int id, string name)
	{
		State.Id = id;
		Name = name;
		FillMeters();
		State.SteeringGate = 1;
	}

	/// <summary>
	/// Fuel, speed and durability full.
	/// </summary>
	private void FillMeters()
	{
		State.Fuel = 5000;
		State.Energy = 100;
		State.Durability = 20;
	}

	public void SetTempo(int tempo)
	{
		Tempo = tempo;
	}

	public bool IsNear(Location location)
	{
		return State.Position.IsNear(location);
	}

	/// <summary>
	/// True when the other car runs in this car's band.
	/// </summary>
	public bool SharesBand(Status other)
	{
		return other.Position.GetLane() == State.Position.GetLane();
	}

	public Status GetState()
	{
		return State;
	}

	public DriverProfile GetDriver()
	{
		return Driver;
	}

	public Direction GetColor()
	{
		return State.Color;
	}

	public int GetId()
	{
		return State.Id;
	}

	public int GetFinishPlace()
	{
		return State.FinishPlace;
	}

	public int GetPlace()
	{
		return State.Place;
	}

	public int GetStanding()
	{
		return State.Standing;
	}

	public bool IsFinished()
	{
		return State.Finished;
	}

	public bool IsParked()
	{
		return State.Parked;
	}

	/// <summary>
	/// Wrecked or out of fuel.
	/// </summary>
	public bool IsDisabled()
	{
		return State.Durability < 1 || State.Fuel < 1;
	}

	/// <summary>
	/// Out of the race: left out of the relations and of targeting.
	/// </summary>
	public bool IsOutOfRace()
	{
		return IsParked() || IsDisabled();
	}

	public bool IsOut()
	{
		return IsOutOfRace();
	}

	public int GetFuel()
	{
		return State.Fuel;
	}

	public int GetDurability()
	{
		return State.Durability;
	}

	public int GetLaps()
	{
		return State.Laps;
	}

	public int GetSegment()
	{
		return State.Position.Segment;
	}

	public int GetBand()
	{
		return State.Position.GetLane();
	}

	public Location GetPosition()
	{
		return State.Position;
	}

	public Location GetPreviousPosition()
	{
		return State.PreviousPosition;
	}

	/// <summary>
	/// A copy of the position whose segment counts on over the laps done.
	/// </summary>
	public Location GetPositionOverLaps()
	{
		Location position = new Location();
		position.CopyFrom(State.Position);
		position.Segment += State.Laps * SegmentCount;
		return position;
	}

	public int GetStep()
	{
		return step;
	}

	public int SetStep(int cells)
	{
		step = cells;
		return step;
	}

	/// <summary>
	/// Pushes on: one cell more this step.
	/// </summary>
	public void IncreaseStep()
	{
		step++;
	}

	public int AddHandling(int change)
	{
		handling += change;
		return handling;
	}

	public void SavePosition()
	{
		State.PreviousPosition.CopyFrom(State.Position);
	}

	/// <summary>
	/// A step held in place: the car stands where it was.
	/// </summary>
	public void HoldPosition()
	{
		SavePosition();
	}

	/// <summary>
	/// A new turn drops the car's accepted item use and warp request.
	/// </summary>
	public void ClearRequests()
	{
		ItemRequested = false;
		WarpRequested = false;
	}

	/// <summary>
	/// A new turn drops the car's sideways input and its handling count.
	/// </summary>
	public void ClearSideInput()
	{
		State.SideInput = Side.None;
		handling = 0;
	}

	public int FindDriverItemSlot(DriverItemKind kind)
	{
		for (int slot = 0; slot < ItemSlots.Length; slot++)
		{
			if (ItemSlots[slot].DriverItem == kind && ItemSlots[slot].Count > 0)
			{
				return slot;
			}
		}
		return -1;
	}
}

/// <summary>
/// A driver's profile: limits, route choice, pace, attack and item use.
/// </summary>
public sealed partial class DriverProfile
{
	public DriverLimit Limit;
	public PathStyle Path;
	public PaceStyle Pace;
	public AttackStyle Attack;
	public ItemUseStyle ItemUse;
}

/// <summary>
/// The race-event watcher of a simulation on its course.
/// </summary>
public sealed partial class Lane
{
	public TrafficSimulation Simulation;
	public TrackBoard Track;
}

/// <summary>
/// Something placed on the course: a hazard lying on it, or a missile flying after a car (ChasedCar,
/// or Destination when it has no car) at Speed cells a step.
/// </summary>
public sealed class Target
{
	public Location Position = new Location();
	public ItemKind Kind;
	public int Damage;
	public TargetMode Mode;
	public Route ChasedCar;
	public Location Destination;

	/// <summary>
	/// The steps it still flies, and the race clock time it is gone at (0 never).
	/// </summary>
	public int Range;
	public int Expires;

	/// <summary>
	/// Its hum's sound handle (0 none), the race clock time until which it does nothing (0 none),
	/// and whether its hum is heard.
	/// </summary>
	public int SoundHandle;
	public int Cooldown;
	public bool Audible;

	/// <summary>
	/// How the board view draws it: its id, picture, turn in degrees on the cell's, and speed.
	/// </summary>
	public int Id;
	public IconKind Icon;
	public int Angle;
	public int AngleOffset;
	public int Speed;

	public Location GetPosition()
	{
		return Position;
	}

	/// <summary>
	/// It stops where it is.
	/// </summary>
	public void Halt()
	{
		Speed = 0;
	}

	/// <summary>
	/// It was moved by hand: it stops heading for a place of its own.
	/// </summary>
	public void Touch()
	{
		Destination = null;
	}

	public void CopyFrom(Target other)
	{
		Position.CopyFrom(other.Position);
		Id = other.Id;
		Kind = other.Kind;
		Icon = other.Icon;
		Angle = other.Angle;
		Speed = other.Speed;
		AngleOffset = other.AngleOffset;
		Damage = other.Damage;
		Mode = other.Mode;
		ChasedCar = other.ChasedCar;
		Destination = other.Destination;
		Range = other.Range;
		Expires = other.Expires;
		SoundHandle = other.SoundHandle;
		Cooldown = other.Cooldown;
		Audible = other.Audible;
	}
}
