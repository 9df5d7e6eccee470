/*
 * AppendRecord passes the file name plus a suffix, and the entry list by reference, to ファイル追加処理
 * and always returns true. BuildText hands that list to 文字列取得.
 */
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;


internal sealed class ResultExporter : ExportBase
{
	List<PageItem> entries;

	public ResultExporter()
	{
		this.entries = new List<PageItem>();
	}

	public bool AppendRecord(string sFilename)
	{
		this.ファイル追加処理(sFilename + StringTable.GetString(-1990998551), ref this.entries);

		return true;
	}
	public string BuildText(int sec, int key)
	{
		return this.文字列取得(this.entries, sec, key);
	}
}
