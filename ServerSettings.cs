/// <summary>
/// The ranking server's base URL: the access-server option (host:port), else this machine.
/// </summary>
internal static class Strings
{
	public static string BaseUrl = "http://" + (string.IsNullOrEmpty(AppState.AccessServer) ? "127.0.0.1:8765" : AppState.AccessServer) + "/";
	public static string MainUrl = BaseUrl;
	public static string BackupUrl = BaseUrl;
}

/// <summary>
/// The culture sent to the server and its folder there.
/// </summary>
internal static class Suffix
{
	public static string Culture = "en";
	public static string CultureFolder = "en/";
}

/// <summary>
/// The server's scripts: submit, record, list, data and query.
/// </summary>
internal static class ServerScripts
{
	public static string SubmitUrl = Strings.BaseUrl + "submit";
	public static string RecordUrl = Strings.BaseUrl + "record";
	public static string ListUrl = Strings.BaseUrl + "list";
	public static string DataUrl = Strings.BaseUrl + "data";
	public static string QueryUrl = Strings.BaseUrl + "query";
}

internal static class ExtraServerUrls
{
	public static string MainUrl = Strings.MainUrl;
	public static string BackupUrl = Strings.BackupUrl;
}

/// <summary>
/// Which ranking board the client reports to: mode, course and reverse.
/// </summary>
internal static class RankingBoard
{
	public static int Mode = 1;
	public static int Course = 1;
	public static int Reverse = 0;
}
