/*
 * Reads startup settings from command-line tokens into the shared AppState, then prepares paths,
 * configuration, the working folder, the room log and network details for the rest of the program.
 * Initialize must run first: it returns false when another copy is running or no port was given,
 * and true once everything is set up. The two GetValue overloads pull the text after a prefix's
 * first slash, and the static folder helpers swallow errors so that startup continues.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Diagnostics;
using System.Windows.Forms;
using System.Collections.Generic;

public sealed class Startup
{
	public Startup()
	{
	}

    /// <summary>
    /// The order matters: the config file name and the room number come from the tokens before
    /// Config reads the file and before the room log path is built from SelectedRoomNo.
    /// </summary>
    public bool Initialize(int nPos , string commandLine )
    {
        // 既に起動している場合は抜け出す
        if (System.Diagnostics.Process.GetProcessesByName(System.Diagnostics.Process.GetCurrentProcess().ProcessName).Length > 1)
        {
            return false;
        }

        string[] args = System.Environment.GetCommandLineArgs();
        // A non-empty commandLine replaces the process arguments and is split on single spaces, so
        // a value cannot itself contain a space.
        if( commandLine != string.Empty )
        {
            args = commandLine.Split(' ');
        }

        // Every token is tested against every prefix, and a token with no matching prefix leaves
        // each setting unchanged. When a prefix repeats, the last matching token wins.
        foreach (string value in args)
        {
            AppState.AcceptFilePost = GetValue(value, StringTable.GetString(-1990998866), AppState.AcceptFilePost);
            AppState.AcceptFilePort = GetValue(value, StringTable.GetString(-1990998878), AppState.AcceptFilePort);
            AppState.Port = GetValue(value, StringTable.GetString(-1990998857), AppState.Port);
            AppState.AdminPort = GetValue(value, StringTable.GetString(-1990998840), AppState.AdminPort);
            AppState.SendFilePort = GetValue(value, StringTable.GetString(-1990998819), AppState.SendFilePort);
            AppState.ConfigFile = GetValue(value, StringTable.GetString(-1990998826), AppState.ConfigFile);
            AppState.UseScriptLogSearch = GetValue(value, StringTable.GetString(-1990998807), AppState.UseScriptLogSearch);
            AppState.SendFilePost = GetValue(value, StringTable.GetString(-1990998813), AppState.SendFilePost);
            AppState.AccessServer = GetValue(value, StringTable.GetString(-1990998796), AppState.AccessServer);
            AppState.SelectedRoomNo = GetValue(value, StringTable.GetString(-1990998770), AppState.SelectedRoomNo);
            AppState.StartupOption1 = GetValue(value, StringTable.GetString(-1990998781), AppState.StartupOption1);
            AppState.StartupOption2 = GetValue(value, StringTable.GetString(-1990998767), AppState.StartupOption2);
            AppState.StartupOption3 = GetValue(value, StringTable.GetString(-1990998747), AppState.StartupOption3);
            AppState.StartupOption4 = GetValue(value, StringTable.GetString(-1990998725), AppState.StartupOption4);
            // These two switches need no value: the key only has to appear anywhere in a token.
            if (value.IndexOf(StringTable.GetString(-1990998711)) > -1)
            {
                AppState.DisablePopupConfirmation = true;
            }
            if (value.IndexOf(StringTable.GetString(-1990998689)) > -1)
            {
                AppState.DisablePopupMenu = true;
            }
        }

        // A port of zero means no port token set a value, so startup stops with a message.
        if (AppState.Port == 0)
        {
            MessageBox.Show("設定が正常ではありません。\n" + "config.xmlを確認してください。 ");
            return false;
        }

        AppState.ExceptionOccurred = false;
        AppState.CurrentPath = Application.StartupPath;
        AppState.LogPath = Application.StartupPath + StringTable.GetString(-1990998657);
        AppState.WorkPath = Application.StartupPath + StringTable.GetString(-1990998669);

        AppState.Config = new Config();
        AppState.Config.SetConfig(AppState.ConfigFile);
        AppState.Config.ReadConfigFile();

        AppState.AppRegistry = new Registry();
        AppState.AppRegistry.Load(AppState.CurrentPath);

        // The work folder is deleted and then recreated, so each run starts with it empty.
        DeleteDirectory(AppState.WorkPath);
        CreateDirectory(AppState.WorkPath);

        AppState.Config.SetMachineID();

        // With one log folder it is chosen without asking. With several the user picks one, and
        // cancelling leaves the room number unset. With none it also stays unset.
        if (AppState.IsNullOrEmpty(AppState.SelectedRoomNo))
        {
            //パブリックルームが選択されていない場合は
            //記録されたRoomNoのうちから適当のものに割り当てる。
            List<string> listRoomNo = AppState.GetLogFolderName();
            if ( listRoomNo.Count == 1)
            {
                AppState.SelectedRoomNo = listRoomNo[0];
            }
            else if(listRoomNo.Count > 0)
            {
                SelectionDialog roomDialog = new SelectionDialog();
                roomDialog.cells.AddRange(listRoomNo);
                roomDialog.ShowDialog();
                if (roomDialog.DialogResult == DialogResult.OK)
                {
                    AppState.SelectedRoomNo = roomDialog.name;
                }
                roomDialog.Dispose();
            }
        }

        AppState.RoomLogPath = AppState.LogPath + StringTable.GetString(-1990990692) + AppState.SelectedRoomNo;

        AppState.PublicLog = new ResultExporter();
        AppState.PublicLog.AppendRecord(AppState.RoomLogPath + StringTable.GetString(-1990998649));

        AppState.ActionList = new Playlist();

        // Registry slot 1 holds a saved key; when it is empty, a built-in string is used instead.
        string tripKey = AppState.AppRegistry.GetValue(1);
        if (tripKey == string.Empty)
        {
            tripKey = StringTable.GetString(-1990998633);
        }
        AppState.TripKeyString = AppState.GetMessage(tripKey);

        AppState.MaxPacketLength = 50005;
        AppState.MaxPacketLengthType = 50006;
        AppState.MaxPacketLengthFromAddress = 50015;
        AppState.MaxPacketLengthFromClientId = 50016;
        AppState.MaxPacketLengthFromName = 50035;
        AppState.MaxPacketLengthFromTrip = 50036;
        AppState.MaxPacketLengthToAddress = 50025;
        AppState.MaxPacketLengthToClientId = 50026;
        AppState.MaxPacketLengthHistory = 51001;

        // Type 1 asks for an IPv4 address outside 192.168, not an IPv6 one.
        AppState.LocalIPAddress = GetLocalIPAddress(1);
        AppState.CurrentSession = new Session();

        if (AppState.UseScriptLogSearch == 1)
        {
            AppState.ActionList.ReadCommandList(AppState.ConfigFile);
        }

        return true;
    }

    /// <summary>
    /// Recursively deletes the folder and ignores any failure, such as the folder not existing. The
    /// returned string is always empty.
    /// </summary>
    public static string DeleteDirectory(string path)
    {
        try
        {
            Directory.Delete(path, true);
        }
        catch
        {
        }
        return string.Empty;
    }

    /// <summary>
    /// Creates the folder, along with any missing parents, and ignores any failure. The returned
    /// string is always empty.
    /// </summary>
    public static string CreateDirectory(string path)
    {
        try
        {
            Directory.CreateDirectory(path);
        }
        catch
        {
        }
        return string.Empty;
    }

    // ポート番号を取得する
    private int GetValue(string token, string prefix, int current)
    {
        // The prefix only has to start the token; the value is whatever follows the first slash,
        // wherever that slash sits.
        if (token.StartsWith(prefix) == false)
        {
            return current;
        }
        int slash = token.IndexOf("/");
        if (slash < 0)
        {
            return current;
        }
        // Only the text after the slash goes to ListHelper.ParseInt, whose result replaces the
        // current value.
        return ListHelper.ParseInt(token.Substring(slash + 1));
    }

    private string GetValue(string token, string prefix, string current)
    {
        if (token.StartsWith(prefix) == false)
        {
            return current;
        }
        int slash = token.IndexOf("/");
        if (slash < 0)
        {
            return current;
        }
        // Because only the first slash splits the token, later slashes stay in the value, and
        // "_slash_" also becomes "/": prefix + "/a_slash_b" yields "a/b".
        return token.Substring(slash + 1).Replace("_slash_", "/");
    }

    /// <summary>
    /// Walks the host's addresses in the order DNS returns them and returns the first match, or an
    /// empty string. Type 1 takes IPv4 addresses not starting with "192.168", type 0 takes IPv6,
    /// and any other type never matches.
    /// </summary>
    private static string GetLocalIPAddress(int nType)
    {
        foreach (IPAddress i in Dns.GetHostAddresses(Dns.GetHostName()))
        {
            if (nType == 1)
            {
                if (i.AddressFamily == AddressFamily.InterNetwork && i.ToString().StartsWith("192.168") == false)
                {
                    return i.ToString();
                }
            }
            if (nType == 0)
            {
                if (i.AddressFamily == AddressFamily.InterNetworkV6)
                {
                    return i.ToString();
                }
            }
        }
        return string.Empty;
    }
}

/// <summary>
/// A plain holder for a position, a size and a title, with public fields and no behaviour.
/// </summary>
internal sealed class PageItem
{
	public int Left;

	public int Top;

	public int Width;

	public int Height;

	public string Title;

	public PageItem()
	{
	}
}
