using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;

/// <summary>
/// The program's static state: the options Startup parses, the paths, the profile and the
/// public log whose texts the dialogs look up by section and key.
/// </summary>
internal static class AppState
{
	public static int AcceptFilePost;
	public static int AcceptFilePort;
	public static int Port;
	public static int AdminPort;
	public static int SendFilePort;
	public static int SendFilePost;
	public static int UseScriptLogSearch;
	public static string ConfigFile = "config.xml";
	public static string AccessServer;
	public static string SelectedRoomNo;
	public static string StartupOption1;
	public static string StartupOption2;
	public static string StartupOption3;
	public static string StartupOption4;
	public static bool DisablePopupConfirmation;
	public static bool DisablePopupMenu;
	public static bool ExceptionOccurred;

	public static string CurrentPath;
	public static string LogPath;
	public static string WorkPath;
	public static string RoomLogPath;
	public static string TripKeyString;
	public static string LocalIPAddress;

	public static Config Config;
	public static Registry AppRegistry;
	public static ResultExporter PublicLog;
	public static Playlist ActionList;
	public static Session CurrentSession;

	public static int MaxPacketLength;
	public static int MaxPacketLengthType;
	public static int MaxPacketLengthFromAddress;
	public static int MaxPacketLengthFromClientId;
	public static int MaxPacketLengthFromName;
	public static int MaxPacketLengthFromTrip;
	public static int MaxPacketLengthToAddress;
	public static int MaxPacketLengthToClientId;
	public static int MaxPacketLengthHistory;

	/// <summary>
	/// The public log's text for section and key, or defaultText when it has none.
	/// </summary>
	public static string GetMessage(int section, int key, string defaultText)
	{
		string text = PublicLog == null ? null : PublicLog.BuildText(section, key);
		return IsNullOrEmpty(text) ? defaultText : text;
	}

	public static string GetText(int section, int key, string defaultText)
	{
		return GetMessage(section, key, defaultText);
	}

	/// <summary>
	/// A "section,key" text gives that entry of the public log; any other text comes back as it is.
	/// </summary>
	public static string GetMessage(string key)
	{
		IdPair pair = new IdPair();
		int section;
		if (pair.TryParse(key) && int.TryParse(pair.Name, out section))
		{
			return GetMessage(pair.Id, section, key);
		}
		return key;
	}

	/// <summary>
	/// Appends "section,key,text" to the program's log file beside the log folder.
	/// </summary>
	public static void AppendText(int section, int key, string text)
	{
		string line = section + "," + key + "," + text + Environment.NewLine;
		File.AppendAllText((LogPath ?? Application.StartupPath) + ".log", line);
	}

	public static bool IsNullOrEmpty(string s)
	{
		return string.IsNullOrEmpty(s);
	}

	/// <summary>
	/// The names of the folders under LogPath, sorted; none when it does not exist.
	/// </summary>
	public static List<string> GetLogFolderName()
	{
		List<string> names = new List<string>();
		if (Directory.Exists(LogPath))
		{
			foreach (string dir in Directory.GetDirectories(LogPath))
			{
				names.Add(Path.GetFileName(dir));
			}
		}
		names.Sort(StringComparer.Ordinal);
		return names;
	}
}
