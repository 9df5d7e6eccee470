/*
 * Parses a comma-separated string such as "7,abc,x" into Id 7 and Name "abc", ignoring any further
 * fields.
 */
using System;


public sealed class IdPair
{
	public int Id;
	public string Name;
	public IdPair()
	{
	}
	public bool TryParse(string sStringValue)
	{
		string[] sSplit = sStringValue.Split(',');


		if (sSplit.Length < 2)
		{
			return false;
		}

		try
		{
			Id = Int32.Parse(sSplit[0]);
		}
		catch
		{
			return false;
		}

		Name = sSplit[1];

		return true;
	}
}
