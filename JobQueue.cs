/*
 * Reserves numbers in a DatabaseStore and lists or removes its entries for one lobby name and
 * group. LoadRows copies the store's rows into four parallel lists. ReserveId searches upward from
 * a requested number, skips ids already loaded and records each number it adds, and the finalizer
 * releases those recorded numbers. SetFilter should run first, because the group and lobby name it
 * stores are used by both adds and removals.
 */
using System.Collections.Generic;
using System.Data;


public sealed class JobQueue
{
	DatabaseStore BDLlayer;

	/// <summary>
	/// ids, names, kinds and categories share indexes, so entry i is held in all four lists and
	/// every add or remove must touch each of them.
	/// </summary>
	public List<int> ids;
	public List<string> names;
	public List<string> kinds;
	public List<string> categories;

	/// <summary>
	/// Parallel to reservedTypes: numbers this instance reserved, released again by the finalizer.
	/// </summary>
	List<int> reservedIds;
	List<int> reservedTypes;

	/// <summary>
	/// Left at 0 unless set, so with the defaults type 1 adds a primary entry and type 0 a
	/// secondary one.
	/// </summary>
	public int secondaryMode;

	bool exhausted;

	string BariBariNetLobbyname;
	string GroupName;

	public int primaryMode = 1;

	public JobQueue()
	{
		this.ids = new List<int>();
		this.names = new List<string>();
		this.kinds = new List<string>();
		this.categories = new List<string>();

		this.reservedIds = new List<int>();
		this.reservedTypes = new List<int>();

		this.BDLlayer = new DatabaseStore();

		this.exhausted = false;
	}
	/// <summary>
	/// Every type other than primaryMode is released through RemoveSecondary.
	/// </summary>
	~JobQueue()
	{
		int i;

		for (i = 0; i < this.reservedIds.Count; i++)
		{
			if (this.reservedTypes[i] == this.primaryMode)
			{
				this.BDLlayer.RemovePrimary(this.reservedIds[i]);
			}
			else
			{
				this.BDLlayer.RemoveSecondary(this.reservedIds[i]);
			}
		}
	}
	public void SetFilter(string sBariBariNetLobbyname, string sGroupName)
	{
		this.BDLlayer.LobbyName = sBariBariNetLobbyname;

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

		sBariBariNetLobby = this.BDLlayer.BariBariNetLobby();
		// The lists were cleared first, so an unreachable store leaves them empty.
		if (this.IsUnavailable() == true)
		{
			return;
		}

		for (ii = 0; ii < sBariBariNetLobby.Rows.Count; ii++)
		{
			DataRow row = sBariBariNetLobby.Rows[ii];
			this.ids.Add((int)row[StringTable.GetString(-1990991308)]);
			this.names.Add((string)row[StringTable.GetString(-1990991294)]);
			this.kinds.Add((string)row[StringTable.GetString(-1990991254)]);
			this.categories.Add((string)row[StringTable.GetString(-1990991244)]);
		}
	}

	public void RemoveEntries()
	{
		this.BDLlayer.BariBariNetLobby();
		if (this.IsUnavailable() == true)
		{
			return;
		}

		int j;

		// Walks backwards so that RemoveAt only shifts entries that were already visited.
		for (j = this.ids.Count - 1; j > -1; j--)
		{
			if (this.categories[j] == this.GroupName && this.names[j] == this.BariBariNetLobbyname)
			{
				if (this.kinds[j] == StringTable.GetString(-1990991212))
				{
					this.BDLlayer.RemovePrimary(this.ids[j]);
				}
				else
				{
					this.BDLlayer.RemoveSecondary(this.ids[j]);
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
		return this.BDLlayer.IsUnreachable();
	}

	public int ReserveId(int sマッチングコードdata, int sType)
	{
		int j;
		int candidate;

		// Once exhausted is set, every later call returns -1 without trying.
		if (this.exhausted == true)
		{
			return -1;
		}

		if (this.IsUnavailable() == true)
		{
			return -1;
		}

		candidate = sマッチングコードdata;
		int attempt = 0;
		bool taken;
		int 失敗回数 = 0;

		// Tries up to 100 consecutive candidates, skipping only ids from the last LoadRows,
		// because numbers reserved since then are not added to ids. Example: a request for 500
		// with ids holding 500 and 501 tries 502 first, and a failed add moves on to 503.
		for (attempt = 0; attempt < 100; attempt++)
		{
			taken = false;
			for (j = 0; j < this.ids.Count; j++)
			{
				if (this.ids[j] == candidate)
				{
					taken = true;
					break;
				}
			}
			if (taken == false)
			{
				bool added = false;
				// A type matching neither mode leaves added false and counts as a failure.
				if (sType == this.primaryMode)
				{
					added = this.BDLlayer.AddPrimary(sマッチングコードdata, candidate, 86400, this.GroupName);
				}
				if (sType == this.secondaryMode)
				{
					added = this.BDLlayer.AddSecondary(sマッチングコードdata, candidate, 86400, this.GroupName);
				}
				if (added == true)
				{
					this.reservedIds.Add(candidate);
					this.reservedTypes.Add(sType);
					return candidate;
				}
				失敗回数++;
				// More than 20 failed adds, or 100 candidates, ends the search and marks the queue
				// exhausted.
				if (失敗回数 > 20)
				{
					break;
				}
			}
			candidate++;
		}

		this.exhausted = true;
		return -1;
	}

	public bool IsExhausted()
	{
		return this.exhausted;
	}
}
