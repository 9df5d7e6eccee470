/// <summary>
/// How a SelectionPanel answers its keys.
/// </summary>
public enum SelectionMode
{
	Idle,
	Reveal,
	Scroll,
	Select,
	Confirm
}

/// <summary>
/// The races, lessons and the network game the race screen offers.
/// </summary>
public enum StageKind
{
	Free1,
	Free2,
	Free3,
	Free4,
	Cup1,
	Cup2,
	Cup3,
	Cup4,
	TutorialIntro,
	TutorialSteer,
	TutorialColors,
	TutorialPass,
	TutorialTiles,
	TutorialPaint,
	TutorialFree,
	Network
}

public sealed partial class StateTracker
{
	/// <summary>
	/// What a detector saw change.
	/// </summary>
	public enum ChangeKind
	{
		None,
		On,
		Off,
		Right,
		Left,
		Other
	}
}

public sealed partial class MenuNode
{
	public enum LayoutMode
	{
		Vertical,
		VerticalNested,
		Horizontal
	}
}

public sealed partial class EditorDialog
{
	public enum DialogMode
	{
		Item,
		Controller
	}
}
