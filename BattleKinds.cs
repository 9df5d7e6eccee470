/// <summary>
/// The sounds of a race; fewer than 256, so one byte each on the wire.
/// </summary>
public enum SoundEffect
{
	None,
	Tires,
	Brake,
	Horn,
	Engine,
	Clap,
	Crash,
	Bump,
	Cheer,
	Start,
	Drift,
	Collision,
	Skid,
	Fail,
	Blocked,
	Boost,
	Shield,
	Heavy,
	Mine,
	Missile,
	Barrier,
	Reset,
	Stun,
	Oil,
	Ghost,
	Swap,
	Magnet,
	Shockwave,
	Anchor,
	Steal,
	Teleport,
	Warp,
	Spin,
	Fanfare,
	Win,
	Lose,
	Grab,
	Warning,
	LaneChange,
	Pickup,
	Wind,
	Cue,
	CueDouble,
	Chime1,
	Chime2,
	Chime3,
	Chime4,
	Chime5,
	Chime6,
	Chime7,
	Chime8,
	Chime9,
	Chime10,
	Chime11,
	Chime12,
	Chime13,
	Chime14,
	Chime15,
	Chime16,
	Chime17,
	Chime18,
	Chime19,
	Chime20,
	Chime21,
	TileBump,
	TileSand,
	TileIce,
	TileWarp,
	TileSpring,
	TileWater,
	TileGrass,
	TileMud,
	CountBeep,
	CountGo,
	CueStraight,
	CueRight,
	CueLeft,
	Menu,
	Lesson,
	Champion,
	Ambient1,
	Ambient2,
	Ambient3,
	Ambient4,
	Ambient5,
	Ambient6,
	Ambient7,
	TrapHum,
	CoinHum,
	Guard,
	BoosterHum,
	TurnLeftSoft,
	TurnLeft,
	TurnStraight,
	TurnRight,
	TurnRightSoft}

/// <summary>
/// The music of a race.
/// </summary>
public enum MusicTrack
{
	Stop,
	Start,
	Win,
	Lose
}

/// <summary>
/// The rule a race is run by.
/// </summary>
public enum RuleKind
{
	Plain,
	Monochrome,
	ItemHunt,
	Solid,
	Mixed,
	MixedItems,
	Timed,
	Tutorial,
	Finale
}

/// <summary>
/// The items a car can hold and the hazards on the course.
/// </summary>
public enum ItemKind
{
	None,
	Shield,
	Boost,
	Heavy,
	Missile,
	Mine,
	Paint,
	Swap,
	Anchor,
	Warp,
	Curse,
	Magnet,
	Ghost,
	Oil,
	Shockwave,
	Steal,
	Crash,
	Reset,
	Bomb,
	Trap,
	Spike,
	Booster
}

/// <summary>
/// The race screen's menus; Status is 1, the menu Enter opens in a race.
/// </summary>
public enum MenuKind
{
	Start,
	Status,
	Result,
	Wreck
}

/// <summary>
/// The ids of the race menus' entries. Entries 21 and on are the cars; Retry (72) ends the round.
/// </summary>
public enum LayoutSlot
{
	Root = 0,
	Header = 1,
	Players = 2,
	Course = 3,
	Info = 4,
	Items = 5,
	Item = 6,
	Log = 7,
	Options = 8,
	Retry = 72,
	Quit = 73
}

public enum HighlightKind
{
	None,
	Three,
	Two,
	One
}

/// <summary>
/// What the race's item menu is choosing.
/// </summary>
public enum InputMode
{
	None,
	Main,
	ItemSelect,
	TargetSelect,
	System
}

/// <summary>
/// What the race screen is doing.
/// </summary>
public enum ScreenState
{
	None,
	Ready,
	Racing,
	Menu,
	Busy,
	Wrecked,
	Finished,
	Retired,
	Setup
}

/// <summary>
/// The pictures shown over the course: the countdown and the end of a race. Each is the number of
/// the board view's picture (IconKind) it shows: the countdown shares the picture loaded under the
/// countdown beep's name, Go the one under the go sound's, Win and Lose theirs.
/// </summary>
public enum Picture
{
	None = 0,
	Three = 17,
	Two = 17,
	One = 17,
	Go = 18,
	Wrecked = 19,
	NoFuel = 20,
	Lose = 22,
	Win = 23
}

/// <summary>
/// A steering input.
/// </summary>
public enum Steer
{
	Left,
	Right,
	LeftFast,
	RightFast,
	LeftDrift,
	RightDrift
}

public enum ShapeFlag
{
	Visible,
	Hidden
}

/// <summary>
/// How a target moves.
/// </summary>
public enum TargetMode
{
	None,
	Homing
}

public enum VehicleStyle
{
	Plain,
	Striped
}

/// <summary>
/// Where a car stands among its neighbours.
/// </summary>
public enum LanePosition
{
	None,
	Leader,
	Blocked,
	Front,
	Middle,
	Last,
	Ahead,
	Behind,
	RightBlocked,
	LeftBlocked
}

/// <summary>
/// The commands the peers of a network race wait for together.
/// </summary>
public static class Commands
{
	public const int Start = 1;
}

/// <summary>
/// The steps of the lessons. A step's number is also the group of its lines in the lesson texts.
/// </summary>
public static class TutorialStep
{
	public const int None = 0;
	public const int Waiting = 1;
	public const int Finished = 2;
	public const int Intro = 10;
	public const int Steer = 20;
	public const int Steer1 = 21;
	public const int Steer2 = 22;
	public const int Steer3 = 23;
	public const int Steer4 = 24;
	public const int Steer5 = 25;
	public const int Steer6 = 26;
	public const int SteerDone = 27;
	public const int Colors = 30;
	public const int Colors1 = 31;
	public const int Colors2 = 32;
	public const int Colors3 = 33;
	public const int Colors4 = 34;
	public const int Colors5 = 35;
	public const int Colors6 = 36;
	public const int ColorsDone = 37;
	public const int Pass = 40;
	public const int Pass1 = 41;
	public const int Pass2 = 42;
	public const int Pass3 = 43;
	public const int Pass4 = 44;
	public const int Pass5 = 45;
	public const int PassDone = 46;
	public const int Tiles = 50;
	public const int Tiles1 = 51;
	public const int Tiles2 = 52;
	public const int Tiles3 = 53;
	public const int Tiles4 = 54;
	public const int Tiles5 = 55;
	public const int Tiles6 = 56;
	public const int Tiles7 = 57;
	public const int TilesDone = 58;
	public const int Paint = 60;
	public const int Paint1 = 61;
	public const int Paint2 = 62;
	public const int Paint3 = 63;
	public const int Paint4 = 64;
	public const int Paint5 = 65;
	public const int Paint6 = 66;
	public const int Paint7 = 67;
	public const int Paint8 = 68;
	public const int Paint9 = 69;
	public const int Paint10 = 70;
	public const int Paint11 = 71;
	public const int Paint12 = 72;
	public const int Paint13 = 73;
	public const int Paint14 = 74;
	public const int Paint15 = 75;
	public const int Paint16 = 76;
	public const int Paint17 = 77;
	public const int Paint18 = 78;
	public const int Paint19 = 79;
	public const int Paint20 = 80;
	public const int Paint21 = 81;
	public const int Paint22 = 82;
	public const int Paint23 = 83;
	public const int PaintDone = 84;
	public const int Free = 90;
	public const int FreeWait = 91;
}
