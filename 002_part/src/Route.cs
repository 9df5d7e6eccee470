/// <summary>
/// One car: its state, driver, item slots, the cars it follows and is followed by, and the cells
/// it moves a step.
/// </summary>
public sealed partial class Route
{
	public Status awm = new Status();
	public df awn = new df();
	public PendingAction[] awt = new PendingAction[] { new PendingAction(), new PendingAction(), new PendingAction(), new PendingAction() };

	/// <summary>
	/// Control (1 human), bought item costs and counts, tempo, course length in segments.
	/// </summary>
	public int awo;
	public int[] awq;
	public int[] awr;
	public int axd;
	public int axb;

	/// <summary>
	/// An item use was accepted; the driver asks for the warp; the car in whose slipstream it
	/// runs; the cars one place ahead and behind.
	/// </summary>
	public bool aws;
	public bool awu;
	public Route awv;
	public Route aww;
	public Route awx;

	public string Name;
	private int step = 1;
	private int handling;

	/// <summary>
	/// A new car: its number, name, full meters, and steering allowed.
	/// </summary>
	public void axk(int number, string name)
	{
		awm.bio = number;
		Name = name;
		FillMeters();
		awm.bjh = 1;
	}

	/// <summary>
	/// Fuel, speed and durability full.
	/// </summary>
	private void FillMeters()
	{
		awm.bkr = 5000;
		awm.bks = 100;
		awm.bkt = 20;
	}

	public void axk(int tempo)
	{
		axd = tempo;
	}

	public bool axk(Location location)
	{
		return awm.blc.IsNear(location);
	}

	/// <summary>
	/// True when the other car runs in this car's band.
	/// </summary>
	public bool axk(Status other)
	{
		return other.blc.GetRow() == awm.blc.GetRow();
	}

	public Status cii()
	{
		return awm;
	}

	public df cij()
	{
		return awn;
	}

	public Direction cil()
	{
		return awm.bkz;
	}

	public int cix()
	{
		return awm.bio;
	}

	public int cjh()
	{
		return awm.bjr;
	}

	public int cja()
	{
		return awm.bjt;
	}

	public int cjj()
	{
		return awm.Standing;
	}

	public bool ciw()
	{
		return awm.bjo;
	}

	public bool cin()
	{
		return awm.bjp;
	}

	/// <summary>
	/// Wrecked or out of fuel.
	/// </summary>
	public bool cit()
	{
		return awm.bkt < 1 || awm.bkr < 1;
	}

	/// <summary>
	/// Out of the race: left out of the relations and of targeting.
	/// </summary>
	public bool ciz()
	{
		return cin() || cit();
	}

	public bool cji()
	{
		return ciz();
	}

	public int ayb()
	{
		return awm.bkr;
	}

	public int ayd()
	{
		return awm.bkt;
	}

	public int aya()
	{
		return awm.bjn;
	}

	public int axw()
	{
		return awm.blc.Column;
	}

	public int axv()
	{
		return awm.blc.GetRow();
	}

	public Location cip()
	{
		return awm.blc;
	}

	public Location cis()
	{
		return awm.bld;
	}

	/// <summary>
	/// A copy of the position whose segment counts on over the laps done.
	/// </summary>
	public Location cig()
	{
		Location position = new Location();
		position.CopyFrom(awm.blc);
		position.Column += awm.bjn * axb;
		return position;
	}

	public int cir()
	{
		return step;
	}

	public int cjq(int cells)
	{
		step = cells;
		return step;
	}

	/// <summary>
	/// Pushes on: one cell more this step.
	/// </summary>
	public void cio()
	{
		step++;
	}

	public int cjd(int change)
	{
		handling += change;
		return handling;
	}

	public void cjs()
	{
		awm.bld.CopyFrom(awm.blc);
	}

	/// <summary>
	/// A step held in place: the car stands where it was.
	/// </summary>
	public void axu()
	{
		cjs();
	}

	/// <summary>
	/// A new turn drops the car's accepted item use and warp request.
	/// </summary>
	public void axr()
	{
		aws = false;
		awu = false;
	}

	/// <summary>
	/// A new turn drops the car's sideways input and its handling count.
	/// </summary>
	public void axt()
	{
		awm.bji = dz.None;
		handling = 0;
	}

	public int cjf(ad kind)
	{
		for (int slot = 0; slot < awt.Length; slot++)
		{
			if (awt[slot].xo == kind && awt[slot].xp > 0)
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
public sealed partial class df
{
	public dc ajv;
	public g ajw;
	public bm ajx;
	public gq ajy;
	public am ajz;
}

/// <summary>
/// The race-event watcher of a simulation on its course.
/// </summary>
public sealed partial class Lane
{
	public TrafficSimulation atb;
	public TrackBoard atc;
}

/// <summary>
/// Something placed on the course: a hazard lying on it, or a missile flying after a car (Owner,
/// or Destination when it has no car) at Speed cells a step.
/// </summary>
public sealed class Target
{
	public Location Position = new Location();
	public ItemKind Kind;
	public int Damage;
	public TargetMode Mode;
	public Route Owner;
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

	public Location cbz()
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
		Owner = other.Owner;
		Destination = other.Destination;
		Range = other.Range;
		Expires = other.Expires;
		SoundHandle = other.SoundHandle;
		Cooldown = other.Cooldown;
		Audible = other.Audible;
	}
}
