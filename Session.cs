/// <summary>
/// The kind of a course tile, in the order of the level data's tile codes 0 to 8; AppState keeps
/// the default one for the session.
/// </summary>
public enum Session
{
	Bump,
	Spring,
	Sand,
	Water,
	Mud,
	Warp,
	Item,
	Goal,
	Ice
}
