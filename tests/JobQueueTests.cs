/*
 * Checks JobQueue against the lobby table: reserving ids past held ones, listing rows, removing
 * its own rows, giving up at its limits and reporting an unreachable database. Queue makes a queue
 * for one lobby. Hold writes another lobby's rows straight through DatabaseStore. Rows reads the
 * whole table back as id|lobby|type|filter strings for comparison.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using MySqlConnector;
using Xunit;

// Needs the lobby database running (see README); each test uses its own lobby names, as a
// JobQueue's finalizer may later release what it reserved.
public class JobQueueTests
{
	static readonly string Primary = StringTable.GetString(-1990991212);

	/// <summary>
	/// xUnit makes a new instance for each test, so every test starts from an empty lobby_rows.
	/// </summary>
	public JobQueueTests()
	{
		using (MySqlConnection connection = new MySqlConnection(DatabaseStore.LobbyConnection))
		using (MySqlCommand command = new MySqlCommand("DELETE FROM lobby_rows", connection))
		{
			connection.Open();
			command.ExecuteNonQuery();
		}
	}

	static JobQueue Queue(string lobby)
	{
		JobQueue queue = new JobQueue();
		queue.SetFilter(lobby, "g");
		// With secondaryMode 2 the tests see type 1 stored under Primary, type 2 stored as
		// "secondary", and type 3 not stored at all.
		queue.secondaryMode = 2;
		return queue;
	}

	static void Hold(string lobby, int from, int count)
	{
		DatabaseStore store = new DatabaseStore { LobbyName = lobby };
		for (int id = from; id < from + count; id++)
		{
			Assert.True(store.AddPrimary(from, id, 60, "g"));
		}
	}

	static List<string> Rows()
	{
		return new DatabaseStore().BariBariNetLobby().Rows.Cast<DataRow>()
			.Select(r => string.Join("|", r[StringTable.GetString(-1990991308)], r[StringTable.GetString(-1990991294)], r[StringTable.GetString(-1990991254)], r[StringTable.GetString(-1990991244)])).ToList();
	}

	[Fact]
	public void IdsAreReservedListedAndOwnRowsRemoved()
	{
		Hold("other", 500, 1);
		JobQueue queue = Queue("a");
		queue.LoadRows();
		Assert.Equal(new[] { 500 }, queue.ids);
		// 500 is already listed, so type 1 takes 501, and the next call, for type 2, takes 502.
		Assert.Equal(501, queue.ReserveId(500, 1));
		Assert.Equal(502, queue.ReserveId(500, 2));
		Assert.Equal(new[] { "500|other|" + Primary + "|g", "501|a|" + Primary + "|g", "502|a|secondary|g" }, Rows());

		queue.LoadRows();
		Assert.Equal(new[] { "other", "a", "a" }, queue.names);
		// Only lobby a's rows go; the other lobby's 500 stays both in the table and in ids.
		queue.RemoveEntries();
		Assert.Equal(new[] { 500 }, queue.ids);
		Assert.Equal(new[] { "500|other|" + Primary + "|g" }, Rows());
	}

	[Fact]
	public void SearchSkipsHeldIdsAndStopsAtItsLimits()
	{
		// 20 failed stores (ids held but not loaded) are allowed, the 21st ends the search.
		Hold("other", 600, 20);
		// b1 never loaded rows, so its stores at 600 to 619 fail, and 620, after 20 failures,
		// succeeds.
		Assert.Equal(620, Queue("b1").ReserveId(600, 1));
		Hold("other", 700, 21);
		JobQueue failing = Queue("b2");
		Assert.Equal(-1, failing.ReserveId(700, 1));
		Assert.True(failing.IsExhausted());
		// Once exhausted, the queue returns -1 even from a fresh start id.
		Assert.Equal(-1, failing.ReserveId(900, 1));

		// 100 loaded ids held: nothing is tried past them.
		Hold("other", 1000, 100);
		JobQueue full = Queue("b3");
		full.LoadRows();
		Assert.Equal(-1, full.ReserveId(1000, 1));
		Assert.True(full.IsExhausted());

		// A type of neither mode stores nothing.
		JobQueue wrong = Queue("b4");
		Assert.Equal(-1, wrong.ReserveId(2000, 3));
		Assert.True(wrong.IsExhausted());
		Assert.DoesNotContain(Rows(), r => r.Contains("|b4|"));
	}

	[Fact]
	public void UnreachableDatabaseIsUnavailable()
	{
		string saved = DatabaseStore.LobbyConnection;
		DatabaseStore.LobbyConnection = "Server=127.0.0.1;Port=1;Database=lobby;User ID=lobby;Password=lobby";
		try
		{
			JobQueue queue = Queue("c");
			Assert.True(queue.IsUnavailable());
			queue.LoadRows();
			Assert.Empty(queue.ids);
			Assert.Equal(-1, queue.ReserveId(500, 1));
		}
		finally
		{
			// LobbyConnection is static; restoring it keeps later tests on the real database.
			DatabaseStore.LobbyConnection = saved;
		}
	}
}
