using System.Drawing;

/// <summary>
/// One segment of a course: its header, its cells, the corners of each row's last cell, and
/// whether it has been laid out on screen.
/// </summary>
public sealed class ItemRecord
{
	public SegmentInfo Info = new SegmentInfo();
	public Cell[,] Cells = new Cell[Dimensions.Medium, Dimensions.Large];
	public Point[,] RowCorners = new Point[Dimensions.Medium, 4];
	public bool LaidOut;

	public ItemRecord()
	{
		for (int row = 0; row < Dimensions.Medium; row++)
		{
			for (int column = 0; column < Dimensions.Large; column++)
			{
				Cells[row, column] = new Cell();
			}
		}
	}

	public void ClearLaidOut()
	{
		LaidOut = false;
	}
}

/// <summary>
/// A segment's header, or a course's control point: grid position (X, Y), height, index,
/// width in bands, tile code and tile, stop id, and turn.
/// </summary>
public sealed class SegmentInfo
{
	public int X;
	public int Y;
	public int Height;
	public int Index;
	public int BandCount;
	public int TileCode;
	public int StopId;
	public Session Tile;
	public InputKind Turn;
}

/// <summary>
/// One cell of a segment: marker and its tag, screen corners, centre and angle, and state.
/// </summary>
public sealed class Cell
{
	public int Marker;
	public int MarkerTag;
	public Point[] Corners = new Point[4];
	public Point Centre;
	public CellState State;
	public int Angle;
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
	public DriverItemKind DriverItem;
	public int Count;
	public bool Spent;
	public bool Selected;

	/// <summary>
	/// Selects the slot for use when it still holds an item.
	/// </summary>
	public bool TrySelect()
	{
		if (Count < 1 || Spent)
		{
			return false;
		}
		Selected = true;
		return true;
	}
}
