/// <summary>
/// A car's place key: avd is its progress times 100 plus its column, ave the car's index.
/// </summary>
public sealed class Page
{
	public int avd;
	public int ave;
}

public sealed partial class ListSorter
{
	private sealed partial class ComparerCache
	{
		public int CompareAscending(Page a, Page b)
		{
			return a.avd.CompareTo(b.avd);
		}

		public int CompareDescending(Page a, Page b)
		{
			return b.avd.CompareTo(a.avd);
		}
	}
}
