/// <summary>
/// Pairs a private string name with an int value, created by an empty constructor.
/// </summary>
internal sealed class HistoryEntry
{
	private string name;
	private int value;

	public HistoryEntry()
	{
	}
}
