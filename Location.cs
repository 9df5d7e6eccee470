using System;

/// <summary>
/// A vehicle's track position, plus three extra values that are copied but never compared.
/// </summary>
public sealed class Location
{
    public int Segment;
    public int Across;
    public int Layer;
    public int Along;
    public int Flags;
    public int Tag;
    public int Extra;

    public Location()
	{
    }

    public int GetIndex()
    {
        // If Dimensions.Large were 100, Segment 3 with Along 7 gives 307. The index is unique only
        // while Along stays within 0 to Large-1.
        return this.Segment * Dimensions.Large + this.Along;
    }

    public int GetLane()
    {
        // Integer division truncates toward zero, so Across positions within one Unit share a lane.
        return this.Across / Dimensions.Unit;
    }

    /// <summary>
    /// Flags, Tag and Extra are ignored here.
    /// </summary>
    public bool EqualsPosition(Location other)
    {
        if (Segment != other.Segment)
        {
            return false;
        }

        if (Across != other.Across)
        {
            return false;
        }

        if (Layer != other.Layer)
        {
            return false;
        }

        if (Along != other.Along)
        {
            return false;
        }
        return true;
    }

    public bool IsNear(Location other)
    {
        if (other.Segment != Segment)
        {
            return false;
        }

        int tolerance = Dimensions.Unit / 2;

        // Along may differ by at most Unit/2 inclusive, while lane and layer must match exactly.
        if (GetLane() == other.GetLane() && Layer == other.Layer && System.Math.Abs(Along - other.Along) <= tolerance)
        {
            return true;
        }

        return false;
    }

    public bool IsInRange(Location other)
    {
        int i;
        int j;
        int offset = Dimensions.Unit / 2;
        Location candidate = new Location();
        // Across matches when Across minus other.Across lies from -Unit/2 to 2*(Unit/2)-1. For a Unit of 4
        // or 5, that is -2 to 3.
        for (i = -offset; i < offset * 2; i++)
        {
            candidate.CopyFrom(other);
            candidate.Across = other.Across + i;
            for (j = -offset; j < offset + 1; j++)
            {
                if (Across == candidate.Across)
                {
                    return true;
                }
            }
        }
        return false;
    }

    public void CopyFrom(Location other)
    {
        Segment = other.Segment;
        Across = other.Across;
        Layer = other.Layer;
        Along = other.Along;
        Flags = other.Flags;
        Tag = other.Tag;
        Extra = other.Extra;
    }
}
