/// <summary>
/// The game's shared settings and outputs: the text catalogue, the locks of the speech worker and
/// the player's profile.
/// </summary>
public static partial class AppSettings
{
	public static readonly object bwr = new object();
	public static readonly object bws = new object();

	public static Profile bvj = new Profile();

	/// <summary>
	/// Music, sound effects and speech.
	/// </summary>
	public static ChoiceAction bwa = new ChoiceAction(ActionKind.bps);
	public static ChoiceAction bwb = new ChoiceAction(ActionKind.bpr);
	public static SpeechEngine bwc = new SpeechEngine();

	private static TextGroup messages = new TextGroup("texts");

	/// <summary>
	/// The catalogue text of group and index; loaded from the file beside the exe on first use.
	/// </summary>
	public static string GetMessage(int group, int index)
	{
		return messages.Text(group, index);
	}
}

/// <summary>
/// The player's profile: the ranking fields sent to the server, the input and display choices and
/// the level of each sound channel.
/// </summary>
public sealed class Profile
{
	public string adv = string.Empty;
	public int adx;
	public string ady = string.Empty;
	public string adz = string.Empty;
	public string aea = string.Empty;
	public string aeb = string.Empty;
	public string aec = string.Empty;
	public string aed = string.Empty;
	public string aee = string.Empty;
	public bool aeg = true;
	public bool aeh;
	public int[] aet = new int[] { 100, 100, 100, 100, 100, 100, 100, 100, 100, 100 };
}
