using System.Collections.Generic;
using System.IO;

/// <summary>
/// Texts kept one a line as "section,key,text".
/// </summary>
internal class ExportBase
{
	/// <summary>
	/// Adds the file's lines to items; a missing file or a malformed line adds nothing.
	/// </summary>
	protected void ファイル追加処理(string fileName, ref List<PageItem> items)
	{
		if (!File.Exists(fileName))
		{
			return;
		}
		foreach (string line in File.ReadAllLines(fileName))
		{
			string[] parts = line.Split(new char[] { ',' }, 3);
			int sec, key;
			if (parts.Length == 3 && int.TryParse(parts[0], out sec) && int.TryParse(parts[1], out key))
			{
				items.Add(new PageItem { Left = sec, Top = key, Title = parts[2] });
			}
		}
	}

	/// <summary>
	/// The last text added for section and key, or an empty string.
	/// </summary>
	protected string 文字列取得(List<PageItem> items, int sec, int key)
	{
		for (int i = items.Count - 1; i >= 0; i--)
		{
			if (items[i].Left == sec && items[i].Top == key)
			{
				return items[i].Title;
			}
		}
		return string.Empty;
	}
}
