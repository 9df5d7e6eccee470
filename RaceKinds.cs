/// <summary>
/// A car's colour.
/// </summary>
public enum Direction
{
	Black,
	Silver,
	White,
	Purple,
	Red,
	Yellow,
	Blue
}

/// <summary>
/// A heading on the grid, turned by RotateDirection.
/// </summary>
public enum Direction2
{
	_왼쪽방향,
	_밑쪽방향,
	_오른쪽끝,
	_오른쪽아래끝,
	_오른쪽위끝,
	_위쪽방향,
	_오른쪽방향,
	_아래쪽방향
}

/// <summary>
/// Where a car is in the race: the middle, the first sixth, or the last sixth.
/// </summary>
public enum ZoneKind
{
	Middle,
	Front,
	Back
}

public enum TrackKind
{
	_3차선
}

/// <summary>
/// How the field is spread: the leader or the second car away, or a pack.
/// </summary>
public enum TrackPattern
{
	None,
	LeaderAway,
	SecondAway,
	Pack
}

/// <summary>
/// An item kind.
/// </summary>
public enum DriverItemKind
{
	None,
	Boost,
	Block,
	Oil,
	Bump,
	Missile,
	Patch,
	Shield,
	Armor,
	Smoke,
	Nitro,
	Jump,
	Fuel,
	Repair
}

/// <summary>
/// How often a driver uses items.
/// </summary>
public enum ItemUseStyle
{
	Never,
	Rare,
	Occasional,
	Late
}

/// <summary>
/// A driver's pace.
/// </summary>
public enum PaceStyle
{
	Normal,
	Tactical,
	Aggressive,
	Steady,
	Shadow
}

/// <summary>
/// A driver's limits.
/// </summary>
public enum DriverLimit
{
	None,
	NoItems,
	NoSteering
}

/// <summary>
/// Who controls a car.
/// </summary>
public enum ControllerKind
{
	None,
	Human,
	All
}

/// <summary>
/// A sideways input.
/// </summary>
public enum Side
{
	None,
	Left,
	Right
}

/// <summary>
/// How a car stands to its neighbours: gap trend, gap class, place change.
/// </summary>
public enum RelationKind
{
	None,
	Diverging,
	Converging,
	Level,
	FrontFar,
	FrontClose,
	BehindFar,
	BehindClose,
	Gained,
	Lost
}

/// <summary>
/// A car's speed class.
/// </summary>
public enum SpeedClassKind
{
	Class1,
	Class2,
	Class3,
	Class4,
	Class5,
	Class6,
	Class7,
	Class8,
	Class9,
	Class10
}

/// <summary>
/// A driver's route choice.
/// </summary>
public enum PathStyle
{
	Cautious,
	Erratic,
	Follower,
	Planner
}

/// <summary>
/// A driver's attack.
/// </summary>
public enum AttackStyle
{
	Passive,
	Attacker,
	Evasive,
	Rusher
}

public sealed partial class TrafficSimulation
{
	/// <summary>
	/// What a car's move came to: nothing, a stop ahead in its lane, or its finish.
	/// </summary>
	public enum MoveResult
	{
		None,
		Stopped,
		Finished
	}
}
