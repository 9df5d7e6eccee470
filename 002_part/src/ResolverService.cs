internal sealed class ResolverService : CardFormatter
{
	private ResultExporter lookup;
	public ResolverService()
	{
		this.lookup = new ResultExporter();
	}
	public bool Load(string path)
	{
		// The path gets a fixed suffix; the result is always true.
		this.lookup = this.bxl(path + StringTable.GetString(96632196));
		return true;
	}
	public string Resolve(int group, int index)
	{
		this.bxj = this.lookup;
		return this.bxl(group, index);
	}
}
