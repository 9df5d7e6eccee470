/// <summary>
/// A car's place key: SortKey is its progress times 100 plus its Along, VehicleIndex the car's index.
/// </summary>
public sealed class Page
{
	public int SortKey;
	public int VehicleIndex;
}

public sealed partial class ListSorter
{
	private sealed partial class ComparerCache
	{
		public int CompareAscending(Page a, Page b)
		{
			return a.SortKey.CompareTo(b.SortKey);
		}

		public int CompareDescending(Page a, Page b)
		{
			return b.SortKey.CompareTo(a.SortKey);
		}
	}
}
