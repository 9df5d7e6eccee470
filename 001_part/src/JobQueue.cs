using System.Collections.Generic;
using System.Data;


/// <summary>
/// ids, names, kinds and categories are parallel lists, so index j is one row; add and remove them
/// together.
/// </summary>
public sealed class JobQueue
{
	DatabaseStore BDLlayer;

	public List<int> ids;
	public List<string> names;
	public List<string> kinds;
	public List<string> categories;

	/// <summary>
	/// Parallel to タイプ: numbers this instance reserved, released again by the finalizer.
	/// </summary>
	List<int> スレッドID;
	List<int> タイプ;

	public int secondaryMode;

	bool Hit;

	string BariBariNetLobbyname;
	string GroupName;

	public int primaryMode = 1;

	public JobQueue()
	{
		this.ids = new List<int>();
		this.names = new List<string>();
		this.kinds = new List<string>();
		this.categories = new List<string>();

		this.スレッドID = new List<int>();
		this.タイプ = new List<int>();

		this.BDLlayer = new DatabaseStore();

		this.Hit = false;
	}
	/// <summary>
	/// Every type other than primaryMode is released through 他国会談Pair.
	/// </summary>
	~JobQueue()
	{
		int i;

		for (i = 0; i < this.スレッドID.Count; i++)
		{
			if (this.タイプ[i] == this.primaryMode)
			{
				this.BDLlayer.会談Pair(this.スレッドID[i]);
			}
			else
			{
				this.BDLlayer.他国会談Pair(this.スレッドID[i]);
			}
		}
	}
	public void SetFilter(string sBariBariNetLobbyname, string sGroupName)
	{
		this.BDLlayer.Filename = sBariBariNetLobbyname;

		this.BariBariNetLobbyname = sBariBariNetLobbyname;
		this.GroupName = sGroupName;
	}
	public void LoadRows()
	{
		this.ids.Clear();
		this.names.Clear();
		this.kinds.Clear();
		this.categories.Clear();

		DataTable sBariBariNetLobby;

		int ii;

		// The table is fetched before the availability check.
		sBariBariNetLobby = this.BDLlayer.BariBariNetLobby();
		if (this.IsUnavailable() == true)
		{
			return;
		}

		for (ii = 0; ii < sBariBariNetLobby.Rows.Count; ii++)
		{
			DataRow dx = sBariBariNetLobby.Rows[ii];
			this.ids.Add((int)dx[StringTable.GetString(-1990991308)]);
			this.names.Add((string)dx[StringTable.GetString(-1990991294)]);
			this.kinds.Add((string)dx[StringTable.GetString(-1990991254)]);
			this.categories.Add((string)dx[StringTable.GetString(-1990991244)]);
		}
	}

	public void RemoveEntries()
	{
		// The result is discarded; removal works on the lists from the last LoadRows.
		this.BDLlayer.BariBariNetLobby();
		if (this.IsUnavailable() == true)
		{
			return;
		}

		int j;

		// Walks backwards so RemoveAt never shifts an index not yet visited.
		for (j = this.ids.Count - 1; j > -1; j--)
		{
			if (this.categories[j] == this.GroupName && this.names[j] == this.BariBariNetLobbyname)
			{
				if (this.kinds[j] == StringTable.GetString(-1990991212))
				{
					this.BDLlayer.会談Pair(this.ids[j]);
				}
				else
				{
					this.BDLlayer.他国会談Pair(this.ids[j]);
				}
				this.ids.RemoveAt(j);
				this.names.RemoveAt(j);
				this.kinds.RemoveAt(j);
				this.categories.RemoveAt(j);
			}
		}
	}

	public bool IsUnavailable()
	{
		return this.BDLlayer.IsEmpty();
	}

	public int ReserveId(int sマッチングコードdata, int sType)
	{
		int j;
		int スレッドID;

		// Once Hit is set, every later call returns -1 without trying.
		if (this.Hit == true)
		{
			return -1;
		}

		if (this.IsUnavailable() == true)
		{
			return -1;
		}

		スレッドID = sマッチングコードdata;
		int sBiki = 0;
		bool 一にも二にもスレッドIDが被っていないかbool;
		int 失敗回数 = 0;

		// Tries up to 100 consecutive numbers from the given code, e.g. 500 covers 500 to 599.
		for (sBiki = 0; sBiki < 100; sBiki++)
		{
			一にも二にもスレッドIDが被っていないかbool = false;
			for (j = 0; j < this.ids.Count; j++)
			{
				if (this.ids[j] == スレッドID)
				{
					一にも二にもスレッドIDが被っていないかbool = true;
					break;
				}
			}
			if (一にも二にもスレッドIDが被っていないかbool == false)
			{
				bool 戻り値 = false;
				// A type matching neither mode leaves 戻り値 false and counts as a failure.
				if (sType == this.primaryMode)
				{
					戻り値 = this.BDLlayer.会談Pair(sマッチングコードdata, スレッドID, 86400, this.GroupName);
				}
				if (sType == this.secondaryMode)
				{
					戻り値 = this.BDLlayer.他国会談Pair(sマッチングコードdata, スレッドID, 86400, this.GroupName);
				}
				if (戻り値 == true)
				{
					this.スレッドID.Add(スレッドID);
					this.タイプ.Add(sType);
					return スレッドID;
				}
				// Gives up after the 21st failed store call, even with candidates left.
				失敗回数++;
				if (失敗回数 > 20)
				{
					break;
				}
			}
			スレッドID++;
		}

		// Reached by either limit; the flag stays set for this instance.
		this.Hit = true;
		return -1;
	}

	public bool IsExhausted()
	{
		return this.Hit;
	}
}
