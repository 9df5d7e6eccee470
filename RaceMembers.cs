using System;
using System.Collections.Generic;
using System.Drawing;

// What the race screen asks of a car, its state, its item slots and the race's event watchers,
// beyond what the simulation keeps under its own names.

public sealed partial class Route
{
	private StateTracker sounds;
	private StateTracker progress;
	private StateTracker ranking;

	/// <summary>
	/// Network seat, cup level, the car it last collided with, and its look.
	/// </summary>
	public int Seat;
	public int Level;
	public Route Rival;
	public RouteLook Appearance = new RouteLook();

	private Steer steered;
	private int drift = -1;
	private int lastAction = -1;
	private int startDelay;
	private bool frozen;
	private int hits;
	private bool dirty = true;

	/// <summary>
	/// Watchers of the car's state for its sounds, its progress and its place.
	/// </summary>
	public StateTracker Sounds
	{
		get { return sounds ?? (sounds = new StateTracker { Source = State }); }
	}

	public StateTracker Progress
	{
		get { return progress ?? (progress = new StateTracker { Source = State }); }
	}

	public StateTracker Ranking
	{
		get { return ranking ?? (ranking = new StateTracker { Source = State }); }
	}

	public string DisplayName()
	{
		return Name;
	}

	/// <summary>
	/// The network client that drives it: on the host, a remote car's seat, which is its client's
	/// id; none (-1) otherwise.
	/// </summary>
	public int ClientId()
	{
		return ControlMode == 2 ? Seat : -1;
	}

	public bool IsHuman()
	{
		return ControlMode == 1 || ControlMode == 2;
	}

	/// <summary>
	/// The car of the player at this screen (the one the simulation selected), even when the
	/// computer drives it.
	/// </summary>
	public bool IsPlayer()
	{
		return State.Controller == ControllerKind.Human;
	}

	/// <summary>
	/// Driven by the computer: its own driver, or the player's car under auto-pilot.
	/// </summary>
	public bool IsAutomatic()
	{
		return ControlMode == 0 || ControlMode == 3 || AppSettings.AutoPilot;
	}

	/// <summary>
	/// Not moving this step: still waiting (at the start or after a stop), held, or its state locked.
	/// </summary>
	public bool IsStopped()
	{
		if (startDelay > 0)
		{
			startDelay--;
			return true;
		}
		return frozen || State.IsLocked();
	}

	public bool IsHidden()
	{
		return GetDriver().Flag == ShapeFlag.Hidden;
	}

	/// <summary>
	/// True once after each change the view has not drawn.
	/// </summary>
	public bool IsDirty()
	{
		bool result = dirty;
		dirty = false;
		return result;
	}

	/// <summary>
	/// Cells it moves a step.
	/// </summary>
	public int Speed()
	{
		return GetStep();
	}

	/// <summary>
	/// How hard it is steering (0 to 4), or -1 when it goes straight.
	/// </summary>
	public int DriftLevel()
	{
		int level = drift;
		drift = -1;
		return level;
	}

	public Steer SteerDirection()
	{
		return steered;
	}

	/// <summary>
	/// The last thing done at a key: 0 steer, 1 jump, 2 brake, 3 item, 4 drift; -1 none yet.
	/// </summary>
	public int LastAction()
	{
		return lastAction;
	}

	/// <summary>
	/// A sideways move for the next step: left or right, twice as hard when fast, harder still
	/// when drifting.
	/// </summary>
	public void Steer(Steer direction, int rows)
	{
		steered = direction;
		State.SideInput = direction == global::Steer.Left || direction == global::Steer.LeftFast || direction == global::Steer.LeftDrift ? Side.Left : Side.Right;
		drift = 1;
		if (direction == global::Steer.LeftFast || direction == global::Steer.RightFast)
		{
			drift = 2;
		}
		if (direction == global::Steer.LeftDrift || direction == global::Steer.RightDrift)
		{
			drift = 4;
		}
		lastAction = drift == 4 ? 4 : 0;
		dirty = true;
	}

	/// <summary>
	/// A jump forward: one cell more a step, up to five. -2 when it already runs at five.
	/// </summary>
	public int TryJump()
	{
		lastAction = 1;
		if (GetStep() >= 5)
		{
			return -2;
		}
		IncreaseStep();
		return GetStep();
	}

	/// <summary>
	/// One cell less a step, down to one.
	/// </summary>
	public void UseBrake()
	{
		lastAction = 2;
		SetStep(Math.Max(1, GetStep() - 1));
	}

	/// <summary>
	/// Down to one cell a step.
	/// </summary>
	public void Brake()
	{
		SetStep(1);
	}

	/// <summary>
	/// Two cells more a step, up to five.
	/// </summary>
	public void Boost()
	{
		SetStep(Math.Min(5, GetStep() + 2));
	}

	/// <summary>
	/// The throttle in percent: 10 a cell a step.
	/// </summary>
	public void SetThrottle(int percent)
	{
		SetStep(Math.Max(1, percent / 10));
	}

	public void SetHeading(Direction heading)
	{
		State.Heading = heading;
	}

	/// <summary>
	/// Marks the item slot to be used next.
	/// </summary>
	public void SelectItem(int slot)
	{
		if (slot >= 0 && slot < ItemSlots.Length)
		{
			ItemSlots[slot].TrySelect();
		}
	}

	/// <summary>
	/// Waits ticks at the start before it moves.
	/// </summary>
	public void Delay(int ticks)
	{
		startDelay = ticks;
	}

	/// <summary>
	/// Back to the start of the race: its meters full, no effects, no steering.
	/// </summary>
	public void Reset()
	{
		FillMeters();
		foreach (TimedEffect effect in State.Effects)
		{
			effect.Expires = 0;
		}
		ClearSteering();
	}

	/// <summary>
	/// Takes the race's laps, course length and field size; the car keeps its place on the course.
	/// </summary>
	public void Configure(int laps, int segments, int opponents)
	{
		SegmentCount = segments;
		State.Start.CopyFrom(State.Position);
	}

	public void ClearSteering()
	{
		State.SideInput = Side.None;
		State.LatchedSide = Side.None;
		drift = -1;
	}

	public void ClearItems()
	{
		foreach (PendingAction action in ItemSlots)
		{
			action.Clear();
		}
	}

	/// <summary>
	/// Its colour is the one its state holds: the view draws it anew, with its own picture (its
	/// number) in the view's colour nearest to it (black, sky blue for silver, white, purple for
	/// the rainbow, red, yellow, blue).
	/// </summary>
	public void RefreshColor()
	{
		State.DrawnColor = State.Color;
		State.ColorIndex = new int[] { 9, 7, 10, 5, 2, 3, 1 }[(int)State.Color];
		State.Icon = (IconKind)State.Id;
		dirty = true;
	}

	public void Paint(Direction color)
	{
		State.Color = color;
	}

	/// <summary>
	/// Takes the damage off its durability and counts the hit.
	/// </summary>
	public void Damage(int amount)
	{
		State.Durability -= amount;
		hits++;
		dirty = true;
	}

	public int Hits()
	{
		return hits;
	}

	/// <summary>
	/// Shakes the car in the view: frames -1 once now, 0 settles it.
	/// </summary>
	public void Shake(int frames, int strength)
	{
		State.AngleOffset = frames == 0 ? 0 : (frames < 0 ? 1 : frames % 2 * 2 - 1) * strength * 10;
		if (frames < 0)
		{
			State.ShakeRequest = 0;
		}
		dirty = true;
	}

	/// <summary>
	/// Held in place until it is moved on or its timer is reset.
	/// </summary>
	public void Freeze()
	{
		frozen = true;
	}

	public void Advance()
	{
		frozen = false;
	}

	/// <summary>
	/// Slows to one cell a step and waits StopTicks steps of the game loop (10 s) before it moves on.
	/// </summary>
	public void Stop()
	{
		Brake();
		Delay(StopTicks);
	}

	private const int StopTicks = 200;

	/// <summary>
	/// Its waits are over: a stop or start wait, and a hold.
	/// </summary>
	public void ResetTimer()
	{
		startDelay = 0;
		frozen = false;
	}

	/// <summary>
	/// A random item from the item box.
	/// </summary>
	public ItemKind PickItem()
	{
		ItemKind item = (ItemKind)(KeyMap.Random((int)ItemKind.Shockwave) + 1);
		Store(item);
		dirty = true;
		return item;
	}

	/// <summary>
	/// Puts the item into the slot holding its kind, or else into the first empty one.
	/// </summary>
	private void Store(ItemKind item)
	{
		foreach (PendingAction action in ItemSlots)
		{
			if (action.Kind == item || action.Count < 1)
			{
				action.Kind = item;
				action.Count++;
				action.Spent = false;
				break;
			}
		}
	}

	/// <summary>
	/// The slot holding the kind, or -1.
	/// </summary>
	public int FindItem(ItemKind item)
	{
		for (int slot = 0; slot < ItemSlots.Length; slot++)
		{
			if (ItemSlots[slot].Kind == item && ItemSlots[slot].Count > 0)
			{
				return slot;
			}
		}
		return -1;
	}

	/// <summary>
	/// Takes the first item the other car holds into a slot of this one; None when it has none.
	/// </summary>
	public ItemKind Steal(ref PendingAction[] from)
	{
		foreach (PendingAction other in from)
		{
			if (other.Kind != ItemKind.None && other.Count > 0)
			{
				ItemKind item = other.Kind;
				other.Clear();
				Store(item);
				return item;
			}
		}
		return ItemKind.None;
	}

	/// <summary>
	/// The place a car length ahead of it, and one behind it.
	/// </summary>
	public Location Head()
	{
		return Offset(-Dimensions.Unit, 0);
	}

	public Location Tail()
	{
		return Offset(Dimensions.Unit, 0);
	}

	/// <summary>
	/// The place cells back along the course and columns across from it (in the segment it is in).
	/// </summary>
	public Location Offset(int back, int across)
	{
		Location place = new Location();
		place.CopyFrom(State.Position);
		place.Along = Math.Max(0, Math.Min(Dimensions.Large - 1, place.Along - back));
		place.Across = Math.Max(0, Math.Min(Dimensions.Medium - 1, place.Across + across));
		return place;
	}

	/// <summary>
	/// Cells ahead of the car one place behind; 0 without one.
	/// </summary>
	public int Lead()
	{
		if (CarBehind == null)
		{
			return 0;
		}
		return (GetLaps() - CarBehind.GetLaps()) * SegmentCount * Dimensions.Large + (State.Position.Segment - CarBehind.State.Position.Segment) * Dimensions.Large + State.Position.Along - CarBehind.State.Position.Along;
	}

	/// <summary>
	/// Points: places made up from its start, less the hits taken.
	/// </summary>
	public int Score()
	{
		return State.StartPlace - Math.Max(1, State.Place) - hits;
	}
}

/// <summary>
/// A car's look.
/// </summary>
public sealed class RouteLook
{
	public VehicleStyle Style;
}

public sealed partial class DriverProfile
{
	public ShapeFlag Flag;
}

public sealed partial class Status
{
	/// <summary>
	/// Handles of the car's sound loops (0 or less none), and the engine its rivals hear.
	/// </summary>
	public int EngineSound;
	public int SkidSound;
	public int WindSound;
	public int TireSound;
	public int HornSound;

	/// <summary>
	/// Hit since its bump sound last played; flagged; invincible while above 0; boost steps left.
	/// </summary>
	public bool Bumped;
	public bool Flagged;
	public int Invincible;
	public int BoostTime;

	/// <summary>
	/// Asked for by the simulation: a shake (1) and a spin; the driver's flag; commentary silenced
	/// while not 0; wreck or empty tank logged.
	/// </summary>
	public int ShakeRequest;
	public bool CrashRequest;
	public int AiFlag;
	public int Silenced;
	public bool Announced;

	public Direction Heading;
	public Location Start = new Location();
	public Location Offset = new Location();
	public Rectangle Bounds;
	public int Tick;
	public int Index;
	public int Total;
	public int Distance;

	/// <summary>
	/// How it stands to the cars around it.
	/// </summary>
	public LanePosition Order;
	public LanePosition Zone;
	public LanePosition LeftSide;
	public LanePosition RightSide;

	private bool locked;

	/// <summary>
	/// The engine sound of its kind of car.
	/// </summary>
	public SoundEffect EngineKind
	{
		get { return SoundEffect.Ambient1 + (int)Color; }
	}

	/// <summary>
	/// The brush of its colour, for the list beside the course.
	/// </summary>
	public Brush Brush
	{
		get { return ColorBrushes[Math.Max(0, Math.Min(ColorBrushes.Length - 1, (int)Color))]; }
	}

	private static readonly Brush[] ColorBrushes = new Brush[] { Brushes.Black, Brushes.Silver, Brushes.White, Brushes.Purple, Brushes.Red, Brushes.Yellow, Brushes.Blue };

	/// <summary>
	/// Counts the ticks of the race clock it was updated at, and its invincibility down.
	/// </summary>
	public void Update(int now)
	{
		Tick = now;
		if (Invincible > 0)
		{
			Invincible--;
		}
	}

	/// <summary>
	/// The effect runs until the race clock time, with its loop's sound handle.
	/// </summary>
	public void SetEffect(int code, int sound, int expires)
	{
		Effects[code].Sound = sound;
		Effects[code].Expires = expires;
	}

	/// <summary>
	/// Held out of collisions.
	/// </summary>
	public bool IsLocked()
	{
		return locked;
	}

	public void SetFrozen(bool frozen)
	{
		locked = frozen;
	}

	/// <summary>
	/// Cells it moves in a turn.
	/// </summary>
	public int StepCount()
	{
		return Math.Max(1, Energy / 20);
	}

	private static readonly System.Reflection.FieldInfo[] CopiedFields = typeof(Status).GetFields(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);

	/// <summary>
	/// Takes every value of the other state; positions and effects are copied, not shared.
	/// </summary>
	public void CopyFrom(Status other)
	{
		foreach (System.Reflection.FieldInfo field in CopiedFields)
		{
			object value = field.GetValue(other);
			if (field.FieldType == typeof(Location))
			{
				((Location)field.GetValue(this)).CopyFrom((Location)value);
			}
			else if (field.FieldType == typeof(TimedEffect[]))
			{
				for (int code = 0; code < Effects.Length; code++)
				{
					Effects[code].Expires = other.Effects[code].Expires;
					Effects[code].Sound = other.Effects[code].Sound;
				}
			}
			else
			{
				field.SetValue(this, value);
			}
		}
	}
}

public sealed partial class TimedEffect
{
	/// <summary>
	/// Its loop's sound handle; 0 none.
	/// </summary>
	public int Sound;
}

public sealed partial class PendingAction
{
	/// <summary>
	/// The item the slot holds, and the car it is aimed at.
	/// </summary>
	public ItemKind Kind;
	public Route Target;

	/// <summary>
	/// One of the items is spent; the slot is empty when none is left.
	/// </summary>
	public void Consume()
	{
		Selected = false;
		Count--;
		if (Count < 1)
		{
			Clear();
		}
	}

	public void Clear()
	{
		Kind = ItemKind.None;
		DriverItem = DriverItemKind.None;
		Count = 0;
		Spent = false;
		Selected = false;
		Target = null;
	}
}

/// <summary>
/// The race's event watchers: each tells an event once, the first time it is asked after the
/// event. Events it does not watch it never tells.
/// </summary>
public sealed partial class Lane
{
	/// <summary>
	/// Cells from the car to the one ahead of it, when it lost its place.
	/// </summary>
	public int LastGap;

	private readonly Dictionary<string, int> seen = new Dictionary<string, int>();

	private bool Changed(string key, int value)
	{
		int last;
		return Remember(key, value, out last) && last != value;
	}

	/// <summary>
	/// Keeps the value under the key; whether one was kept before, and which.
	/// </summary>
	private bool Remember(string key, int value, out int last)
	{
		bool known = seen.TryGetValue(key, out last);
		seen[key] = value;
		return known;
	}

	/// <summary>
	/// 1 the first time asked in a race, 2 when the player's car starts a new lap; -1 otherwise.
	/// </summary>
	public int Phase()
	{
		Route player = Simulation.CurrentVehicle();
		bool first = !seen.ContainsKey("phase");
		if (Changed("phase", player.GetLaps()) )
		{
			return 2;
		}
		return first ? 1 : -1;
	}

	/// <summary>
	/// The car that has just taken the lead; null when the lead has not changed.
	/// </summary>
	public Route NewLeader()
	{
		Route leader = Simulation.FindByPlace(1);
		if (leader != null && Changed("leader", leader.GetId()))
		{
			return leader;
		}
		return null;
	}

	/// <summary>
	/// The car has just finished.
	/// </summary>
	public bool CheckFinished(Route vehicle)
	{
		return Changed("finished" + vehicle.GetId(), vehicle.IsFinished() ? 1 : 0) && vehicle.IsFinished();
	}

	/// <summary>
	/// The car has just burnt another hundred of its fuel; value is the hundreds left.
	/// </summary>
	public bool CheckFuelUsed(Route vehicle, ref int value)
	{
		value = vehicle.State.Fuel / 100;
		return Changed("fuel" + vehicle.GetId(), value);
	}

	/// <summary>
	/// The car has just started a new lap.
	/// </summary>
	public bool CheckNewLap(Route vehicle)
	{
		return Changed("lap" + vehicle.GetId(), vehicle.GetLaps()) && vehicle.GetLaps() > 0;
	}

	/// <summary>
	/// The car has just moved up a place; value is its place now.
	/// </summary>
	public bool CheckPlaceGained(Route vehicle, ref int value)
	{
		int place = vehicle.GetPlace();
		int last;
		value = place;
		return Remember("up" + vehicle.GetId(), place, out last) && place < last;
	}

	/// <summary>
	/// The car has just lost a place; LastGap is then the cells to the car ahead.
	/// </summary>
	public bool CheckPlaceLost(Route vehicle)
	{
		int place = vehicle.GetPlace();
		int last;
		if (Remember("down" + vehicle.GetId(), place, out last) && place > last)
		{
			LastGap = vehicle.CarAhead == null ? 0 : vehicle.CarAhead.Lead();
			return true;
		}
		return false;
	}

	/// <summary>
	/// The car has just taken damage; value is the durability left.
	/// </summary>
	public bool CheckDamaged(Route vehicle, ref int value)
	{
		value = vehicle.State.Durability;
		return Changed("durability" + vehicle.GetId(), value);
	}

	public bool CheckGained(ref int value)
	{
		return false;
	}

	public bool CheckEvent()
	{
		return false;
	}

	public bool CheckEvent(int stop)
	{
		return false;
	}

	public bool CheckEvent(ref ItemRecord record)
	{
		return false;
	}

	public bool CheckEvent(Route vehicle, ref Route other, ref int value)
	{
		return false;
	}

	public bool CheckClose(Route vehicle, ref Route other, ref int value)
	{
		return false;
	}

	public bool CheckBehind(Route vehicle, ref Route other, ref int value)
	{
		return false;
	}

	public bool CheckGained(Route vehicle, ref Route other, ref int value)
	{
		return false;
	}

	public bool CheckLost(Route vehicle, ref Route other, ref int value)
	{
		return false;
	}

	public bool CheckFinished(Route vehicle, ref Route other, ref int value)
	{
		return false;
	}
}

public sealed partial class CourseCatalog
{
	/// <summary>
	/// The rule the selected course is run by: the courses are the same under every rule.
	/// </summary>
	public void SetRule(RuleKind newRule)
	{
	}
}
