/// <summary>
/// The ranking server's base URL: the access-server option (host:port), else this machine.
/// </summary>
internal static class Strings
{
	public static string ays = "http://" + (string.IsNullOrEmpty(AppState.AccessServer) ? "127.0.0.1:8765" : AppState.AccessServer) + "/";
	public static string ayo = ays;
	public static string ayp = ays;
}

/// <summary>
/// The culture sent to the server and its folder there.
/// </summary>
internal static class Suffix
{
	public static string vu = "en";
	public static string vv = "en/";
}

/// <summary>
/// The server's scripts: submit, record, list, data and query.
/// </summary>
internal static class cl
{
	public static string ahd = Strings.ays + "submit";
	public static string ahe = Strings.ays + "record";
	public static string ahf = Strings.ays + "list";
	public static string ahg = Strings.ays + "data";
	public static string ahh = Strings.ays + "query";
}

internal static class fu
{
	public static string bls = Strings.ayo;
	public static string blt = Strings.ayp;
}

/// <summary>
/// Which ranking board the client reports to: mode, course and reverse.
/// </summary>
internal static class gw
{
	public static int buj = 1;
	public static int buk = 1;
	public static int bul = 0;
}
