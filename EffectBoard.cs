using System;
using System.Collections.Generic;

/// <summary>
/// What lies on the course besides the cars: traps, spikes and boosters placed before the race,
/// mines dropped and missiles launched during it. Missiles fly a number of steps and mines lie
/// a while; then they are gone, and Expired tells their ids once.
/// </summary>
public sealed class EffectBoard
{
	private const int MissileSpeed = 3;
	private const int MissileRange = 60;
	private const int MineTime = 30000;

	private List<Target> targets = new List<Target>();
	private List<int> expired = new List<int>();
	private TrackBoard track;
	private int lastId;
	private int lastTag;

	public void Attach(TrackBoard board)
	{
		track = board;
	}

	/// <summary>
	/// A hazard lying in segment's lane (0 to 4), row along the segment; damage is what it does.
	/// </summary>
	public void Place(ItemKind kind, int segment, int lane, int row, int damage)
	{
		Target target = Make(kind);
		target.Position.Segment = segment;
		target.Position.Across = lane * Dimensions.Unit;
		target.Position.Along = row;
		target.Damage = damage;
	}

	/// <summary>
	/// A hazard lying where the car left it, there for a while.
	/// </summary>
	public void Drop(Route owner, ItemKind kind, Location at)
	{
		Target target = Make(kind);
		target.Position.CopyFrom(at);
		target.Damage = 1;
		target.Expires = AppSettings.Clock.Now() + MineTime;
	}

	/// <summary>
	/// A missile from the car's front after the other car, or after whoever leads when none.
	/// </summary>
	public void Launch(Route owner, ItemKind kind, Location from, Route chased)
	{
		Target target = Make(kind);
		target.Position.CopyFrom(from);
		target.Damage = 2;
		target.Mode = TargetMode.Homing;
		target.ChasedCar = chased;
		target.Speed = MissileSpeed;
		target.Range = MissileRange;
	}

	/// <summary>
	/// A target a network race's host told of, under the host's id.
	/// </summary>
	public Target Add(int id, ItemKind kind)
	{
		Target target = Make(kind);
		target.Id = id;
		return target;
	}

	public Target FindById(int id)
	{
		foreach (Target target in targets)
		{
			if (target.Id == id)
			{
				return target;
			}
		}
		return null;
	}

	private Target Make(ItemKind kind)
	{
		Target target = new Target();
		target.Id = ++lastId;
		target.Kind = kind;
		target.Icon = IconOf(kind);
		targets.Add(target);
		return target;
	}

	/// <summary>
	/// The board view's picture of a kind: the trap's and the spike's are loaded under their hums'
	/// names, the others under names of their own.
	/// </summary>
	private static IconKind IconOf(ItemKind kind)
	{
		if (kind == ItemKind.Trap)
		{
			return (IconKind)45;
		}
		if (kind == ItemKind.Spike)
		{
			return (IconKind)46;
		}
		if (kind == ItemKind.Mine)
		{
			return (IconKind)47;
		}
		if (kind == ItemKind.Missile)
		{
			return (IconKind)48;
		}
		return (IconKind)49;
	}

	/// <summary>
	/// Moves a flying target Speed cells along the course, each a column nearer the destination's
	/// when it is in the same segment. True when it moved.
	/// </summary>
	public bool Advance(TrafficSimulation simulation, Target target, Location destination)
	{
		if (target.Speed < 1 || target.Range < 1)
		{
			return false;
		}
		int lap = 0;
		for (int step = 0; step < target.Speed; step++)
		{
			target.Position.Along++;
			track.AdvancePosition(ref target.Position, ref lap);
			if (destination != null && destination.Segment == target.Position.Segment)
			{
				target.Position.Across += Math.Sign(destination.Across - target.Position.Across);
			}
		}
		target.Range--;
		return true;
	}

	/// <summary>
	/// Takes away the missiles that have flown their range and the mines whose time is up.
	/// </summary>
	public void Update(int now)
	{
		for (int index = targets.Count - 1; index > -1; index--)
		{
			Target target = targets[index];
			if ((target.Mode == TargetMode.Homing && target.Range < 1) || (target.Expires > 0 && target.Expires <= now))
			{
				targets.RemoveAt(index);
				expired.Add(target.Id);
			}
		}
	}

	/// <summary>
	/// The ids of the targets gone since the last call.
	/// </summary>
	public List<int> Expired()
	{
		List<int> gone = expired;
		expired = new List<int>();
		return gone;
	}

	/// <summary>
	/// A copy of the list, so targets may be taken away while it is walked.
	/// </summary>
	public List<Target> Targets()
	{
		return new List<Target>(targets);
	}

	public int Count()
	{
		return targets.Count;
	}

	public Target TargetAt(int index)
	{
		return targets[index];
	}

	public void Remove(Target target)
	{
		targets.Remove(target);
	}

	/// <summary>
	/// A target that has done its work is gone.
	/// </summary>
	public void Consume(Target target)
	{
		targets.Remove(target);
	}

	public void Clear()
	{
		targets.Clear();
	}

	public void Reset()
	{
		Clear();
	}

	/// <summary>
	/// The target a car at the position runs into: same segment and lane, at most half a lane
	/// along from it.
	/// </summary>
	public Target FindAt(Location position)
	{
		foreach (Target target in targets)
		{
			if (target.Position.IsNear(position))
			{
				return target;
			}
		}
		return null;
	}

	/// <summary>
	/// The nearest target at most range cells ahead in the same segment or the next ones.
	/// </summary>
	public Target FindNear(Location position, int range)
	{
		Target nearest = null;
		int best = range + 1;
		foreach (Target target in targets)
		{
			int distance = CellsAhead(position, target.Position);
			if (distance >= 0 && distance < best)
			{
				best = distance;
				nearest = target;
			}
		}
		return nearest;
	}

	/// <summary>
	/// The targets ahead of the position on this lap, nearest first.
	/// </summary>
	public List<Target> Ahead(Location position)
	{
		List<Target> ahead = new List<Target>();
		foreach (Target target in targets)
		{
			if (CellsAhead(position, target.Position) >= 0)
			{
				ahead.Add(target);
			}
		}
		ahead.Sort((first, second) => CellsAhead(position, first.Position).CompareTo(CellsAhead(position, second.Position)));
		return ahead;
	}

	private static int CellsAhead(Location from, Location to)
	{
		return (to.Segment - from.Segment) * Dimensions.Large + to.Along - from.Along;
	}

	/// <summary>
	/// A tag not yet given, for the cells of one paint.
	/// </summary>
	public int NextTag()
	{
		return ++lastTag;
	}
}
