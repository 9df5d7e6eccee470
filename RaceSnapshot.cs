/// <summary>
/// Where a car stands at one moment: its place on the course and its neighbours in the running
/// order (-1 where none).
/// </summary>
public sealed class RaceSnapshot
{
	public int Id;
	public int Segment;
	public int Column;
	public int Height;
	public int Row;
	public Session Tile;
	public int Index;
	public int Total;
	public int Next;
	public int Previous;
	public int[] Order = new int[32];
}
