/// <summary>
/// The kind of a course tile; AppState keeps the default one for the session.
/// </summary>
public enum Session
{
}
