/// <summary>
/// The game's shared settings and outputs: the text catalogue, the locks of the speech worker and
/// the player's profile.
/// </summary>
public static partial class AppSettings
{
	public static readonly object SpeechLock = new object();
	public static readonly object SpeakingLock = new object();

	public static Profile PlayerProfile = new Profile();

	/// <summary>
	/// Music, sound effects and speech.
	/// </summary>
	public static ChoiceAction MusicChannel = new ChoiceAction(ActionKind.Music);
	public static ChoiceAction EffectChannel = new ChoiceAction(ActionKind.Effect);
	public static SpeechEngine Speech = new SpeechEngine();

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
	public string PlayerName = string.Empty;
	public int RecordId;
	public string Car = string.Empty;
	public string Cycle = string.Empty;
	public string Name1 = string.Empty;
	public string CustomerCode = string.Empty;
	public string Name3 = string.Empty;
	public string End = string.Empty;
	public string Name0 = string.Empty;
	public bool MouseEnabled = true;
	public bool Monochrome;
	public int[] ChannelLevels = new int[] { 100, 100, 100, 100, 100, 100, 100, 100, 100, 100 };
}
