/// <summary>
/// What an AlertDialog button answers.
/// </summary>
public enum DialogChoice
{
	None,
	Yes,
	No
}
