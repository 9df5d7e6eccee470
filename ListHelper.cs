using System.Windows.Forms;

public static class ListHelper
{
	/// <summary>
	/// Selects the item whose text is value; with none the selection stays.
	/// </summary>
	public static void ComboBoxSelectString(ComboBox combo, string value)
	{
		int index = combo.FindStringExact(value);
		if (index >= 0)
		{
			combo.SelectedIndex = index;
		}
	}

	/// <summary>
	/// The number in s, or 0 when s is not one.
	/// </summary>
	public static int ParseInt(string s)
	{
		int value;
		return int.TryParse(s, out value) ? value : 0;
	}
}
