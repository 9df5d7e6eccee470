using System.Drawing;

/// <summary>
/// One segment of a course: its header, its cells, the corners of each row's last cell, and
/// whether it has been laid out on screen.
/// </summary>
public sealed class ItemRecord
{
	public SegmentInfo bwx = new SegmentInfo();
	public Cell[,] bwy = new Cell[Dimensions.Medium, Dimensions.Large];
	public Point[,] bwz = new Point[Dimensions.Medium, 4];
	public bool bxa;

	public ItemRecord()
	{
		for (int row = 0; row < Dimensions.Medium; row++)
		{
			for (int column = 0; column < Dimensions.Large; column++)
			{
				bwy[row, column] = new Cell();
			}
		}
	}

	public void bxc()
	{
		bxa = false;
	}
}

/// <summary>
/// A segment's header, or a course's control point: grid position (buy, bva), height, index,
/// width in bands, tile code and tile, stop id, and turn.
/// </summary>
public sealed class SegmentInfo
{
	public int buy;
	public int bva;
	public int buz;
	public int bvd;
	public int bve;
	public int bvb;
	public int bvi;
	public Session bvc;
	public InputKind buw;
}

/// <summary>
/// One cell of a segment: marker and its tag, screen corners, centre and angle, and state.
/// </summary>
public sealed class Cell
{
	public int qz;
	public int ra;
	public Point[] rc = new Point[4];
	public Point rd;
	public CellState re;
	public int rf;
}

/// <summary>
/// A segment's turn, or which side a car hit.
/// </summary>
public enum InputKind
{
	Straight,
	Right,
	Left,
	None
}

/// <summary>
/// What a cell of the course holds: open road, the edge band, or nothing to drive on.
/// </summary>
public enum CellState
{
	None,
	Hazard,
	Blocked
}

/// <summary>
/// An item slot of a car: the item, how many, and whether it is spent.
/// </summary>
public sealed partial class PendingAction
{
	public ad xo;
	public int xp;
	public bool xq;
	public bool Selected;

	/// <summary>
	/// Selects the slot for use when it still holds an item.
	/// </summary>
	public bool xt()
	{
		if (xp < 1 || xq)
		{
			return false;
		}
		Selected = true;
		return true;
	}
}
