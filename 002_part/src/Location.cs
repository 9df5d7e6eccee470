using System;

/// <summary>
/// A vehicle's track position, plus three extra values that are copied but never compared.
/// </summary>
public sealed class Location
{
    public int Column;
    public int Depth;
    public int Layer;
    public int Lane;
    public int Flags;
    public int Tag;
    public int Extra;

    public Location()
	{
    }

    public int GetIndex()
    {
        // If Dimensions.Large were 100, Column 3 with Lane 7 gives 307. The index is unique only
        // while Lane stays within 0 to Large-1.
        return this.Column * Dimensions.Large + this.Lane;
    }

    public int GetRow()
    {
        // Integer division truncates toward zero, so depths within one Unit share a row.
        return this.Depth / Dimensions.Unit;
    }

    /// <summary>
    /// Flags, Tag and Extra are ignored here.
    /// </summary>
    public bool EqualsPosition(Location other)
    {
        if (Column != other.Column)
        {
            return false;
        }

        if (Depth != other.Depth)
        {
            return false;
        }

        if (Layer != other.Layer)
        {
            return false;
        }

        if (Lane != other.Lane)
        {
            return false;
        }
        return true;
    }

    public bool IsNear(Location other)
    {
        if (other.Column != Column)
        {
            return false;
        }

        int tolerance = Dimensions.Unit / 2;

        // Lanes may differ by at most Unit/2 inclusive, while row and layer must match exactly.
        if (GetRow() == other.GetRow() && Layer == other.Layer && System.Math.Abs(Lane - other.Lane) <= tolerance)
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
        // Depth matches when Depth minus other.Depth lies from -Unit/2 to Unit-1. For a Unit of 4,
        // that is -2 to 3.
        for (i = -offset; i < offset * 2; i++)
        {
            candidate.CopyFrom(other);
            candidate.Depth = other.Depth + i;
            for (j = -offset; j < offset + 1; j++)
            {
                if (Depth == candidate.Depth)
                {
                    return true;
                }
            }
        }
        return false;
    }

    public void CopyFrom(Location other)
    {
        Column = other.Column;
        Depth = other.Depth;
        Layer = other.Layer;
        Lane = other.Lane;
        Flags = other.Flags;
        Tag = other.Tag;
        Extra = other.Extra;
    }
}
