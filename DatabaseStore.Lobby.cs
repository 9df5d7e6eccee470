using System.Data;
using MySqlConnector;

public sealed partial class DatabaseStore
{
	/// <summary>
	/// Where the lobby database is: MariaDB on this machine by default. The database is one fixed
	/// database (named here) that every lobby shares, so that an id is held by one lobby at a time;
	/// LobbyName goes into each row's name column and tells the lobbies apart.
	/// </summary>
	public static string LobbyConnection = "Server=127.0.0.1;Port=3306;Database=lobby;User ID=lobby;Password=lobby;Connection Timeout=5";

	/// <summary>
	/// The kind of the rows that AddSecondary adds (AddPrimary's kind is the one JobQueue compares).
	/// </summary>
	const string SecondaryKind = "secondary";

	public string LobbyName;

	/// <summary>
	/// The lobby-table method: the unexpired rows of every lobby, so that ids held anywhere are
	/// seen; an empty table when the database fails.
	/// </summary>
	public DataTable BariBariNetLobby()
	{
		DataTable table = new DataTable();
		try
		{
			using (MySqlConnection connection = new MySqlConnection(LobbyConnection))
			using (MySqlCommand command = new MySqlCommand("SELECT * FROM lobby_rows WHERE expires > NOW() ORDER BY `-1990991308`", connection))
			{
				connection.Open();
				using (MySqlDataReader reader = command.ExecuteReader())
				{
					table.Load(reader);
				}
			}
		}
		catch (MySqlException)
		{
		}
		return table;
	}

	public bool AddPrimary(int code, int id, int seconds, string group)
	{
		return this.Run(AddSql, StringTable.GetString(-1990991212), code, id, seconds, group);
	}

	public bool AddSecondary(int code, int id, int seconds, string group)
	{
		return this.Run(AddSql, SecondaryKind, code, id, seconds, group);
	}

	public bool RemovePrimary(int id)
	{
		return this.Run(RemoveSql, StringTable.GetString(-1990991212), 0, id, 0, null);
	}

	public bool RemoveSecondary(int id)
	{
		return this.Run(RemoveSql, SecondaryKind, 0, id, 0, null);
	}

	/// <summary>
	/// True when the database cannot be reached.
	/// </summary>
	public bool IsUnreachable()
	{
		try
		{
			using (MySqlConnection connection = new MySqlConnection(LobbyConnection))
			{
				connection.Open();
			}
			return false;
		}
		catch (MySqlException)
		{
			return true;
		}
	}

	// Expired rows are dropped first so that their ids can be taken again; a held id fails the insert.
	const string AddSql = "DELETE FROM lobby_rows WHERE expires <= NOW(); INSERT INTO lobby_rows (`-1990991308`, `-1990991294`, `-1990991254`, `-1990991244`, code, expires) VALUES (@id, @name, @kind, @group, @code, NOW() + INTERVAL @seconds SECOND)";
	const string RemoveSql = "DELETE FROM lobby_rows WHERE `-1990991308` = @id AND `-1990991294` = @name AND `-1990991254` = @kind";

	/// <summary>
	/// True when a row was changed; false when none was or the database fails.
	/// </summary>
	bool Run(string sql, string kind, int code, int id, int seconds, string group)
	{
		try
		{
			using (MySqlConnection connection = new MySqlConnection(LobbyConnection))
			using (MySqlCommand command = new MySqlCommand(sql, connection))
			{
				command.Parameters.AddWithValue("@id", id);
				command.Parameters.AddWithValue("@name", this.LobbyName);
				command.Parameters.AddWithValue("@kind", kind);
				command.Parameters.AddWithValue("@group", group);
				command.Parameters.AddWithValue("@code", code);
				command.Parameters.AddWithValue("@seconds", seconds);
				connection.Open();
				return command.ExecuteNonQuery() > 0;
			}
		}
		catch (MySqlException)
		{
			return false;
		}
	}
}
