/// <summary>
/// One segment of a course: its header and its cells.
/// </summary>
public sealed class ItemRecord
{
	public SegmentInfo bwx;
}

/// <summary>
/// A segment's header: its index and its turn.
/// </summary>
public sealed class SegmentInfo
{
	public int bvd;
	public InputKind buw;
}

/// <summary>
/// A segment's turn.
/// </summary>
public enum InputKind
{
	Straight,
	Primary,
	Secondary
}

/// <summary>
/// What a cell of the course holds.
/// </summary>
public enum CellState
{
	None
}

/// <summary>
/// An action waiting for a car.
/// </summary>
public sealed class PendingAction
{
}
