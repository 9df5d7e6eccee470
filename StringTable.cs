/// <summary>
/// The program's hidden strings. They stay hidden: each call gives its id's decimal text.
/// </summary>
public static class StringTable
{
	public static string GetString(int id)
	{
		return id.ToString();
	}

	public static string Get(int id)
	{
		return GetString(id);
	}

	public static string Lookup(int id)
	{
		return GetString(id);
	}
}
