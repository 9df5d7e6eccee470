/// <summary>
/// Load reads a table from the path plus a stored suffix; Resolve sets it as Table, then reads text
/// by group and index.
/// </summary>
internal sealed class ResolverService : CardFormatter
{
	private ResultExporter lookup;
	public ResolverService()
	{
		this.lookup = new ResultExporter();
	}
	public bool Load(string path)
	{
		this.lookup = this.LoadTable(path + StringTable.GetString(96632196));
		return true;
	}
	public string Resolve(int group, int index)
	{
		this.Table = this.lookup;
		return this.GetText(group, index);
	}
}
