/// <summary>
/// A car's state in a race: laps, positions, meters, effects.
/// </summary>
public sealed partial class Status
{
	public bool bjl;
	public int biu;
	public int biw;
	public int bku;
	public int bjg;
	public int bkn;
	public int bja;
	public int bjb;
	public int bjc;
	public int bkt;
	public bool bjo;
	public int bjt;

	/// <summary>
	/// The position now and the one before the last move.
	/// </summary>
	public Location blc = new Location();
	public Location bld = new Location();

	/// <summary>
	/// Laps completed, the band steered for, the Mud countdown, the band last entered, and the
	/// steering gate (below 1 a sideways input is dropped).
	/// </summary>
	public int bjn;
	public int bjd;
	public int bje;
	public int bjf;
	public int bjh;
	public dz bji;
	public dz bjj;

	/// <summary>
	/// Parked after the finish, moves since the finish, finish place and time, previous place,
	/// the car the Shadow driver watches, and the standing.
	/// </summary>
	public bool bjp;
	public int bjq;
	public int bjr;
	public int bjs;
	public int bju;
	public int bjy;
	public int Standing;

	public eg bkb;
	public eg bkc;
	public eg bkd;
	public eg bke;
	public dq bkk;
	public dq bkl;
	public dq bkm;

	/// <summary>
	/// Fuel (one a move), energy (one a step on Sand) and the spin request of a Spring tile.
	/// </summary>
	public int bkr;
	public int bks;
	public bool bkv;

	public Direction bkz;
	public Direction bla;
	public int bin;
	public int bio;
	public ft bip;
	public int bir;
	public int biy;
	public bool blg;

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
	public TimedEffect[] Effects = new TimedEffect[CodeValues.CodeThirteen + 1];

	public Status()
	{
		for (int code = 0; code < Effects.Length; code++)
		{
			Effects[code] = new TimedEffect();
		}
	}

	public Location cnq()
	{
		return blc;
	}

	/// <summary>
	/// True while the effect's expiry lies ahead on the race clock.
	/// </summary>
	public bool cnu(int code)
	{
		return Effects[code].Expires > AppSettings.Clock.Now();
	}

	/// <summary>
	/// Starts a relation pass: the place change is reported only by the pass that saw it.
	/// </summary>
	public void cns()
	{
		bkb = eg.None;
	}

	/// <summary>
	/// SortBy calls it before giving a running car its place; the place needs nothing prepared.
	/// </summary>
	public void cnr()
	{
	}

	/// <summary>
	/// A finished car's driver stops deciding.
	/// </summary>
	public bool cnt()
	{
		return !bjo;
	}

	public void bli(int place)
	{
		bjt = place;
	}

	/// <summary>
	/// Moves the band steered for one band that way within the road's bands. Steering past the
	/// road's edge leaves the band and answers the side of the wall hit.
	/// </summary>
	public InputKind bli(dz side, int bands)
	{
		int edge = (Dimensions.Medium / Dimensions.Unit - bands) / 2;
		if (side == dz.Left)
		{
			if (bjd <= edge)
			{
				return InputKind.Left;
			}
			bjd--;
		}
		if (side == dz.Right)
		{
			if (bjd >= Dimensions.Medium / Dimensions.Unit - 1 - edge)
			{
				return InputKind.Right;
			}
			bjd++;
		}
		return InputKind.Straight;
	}

	public void blj(int standing)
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
