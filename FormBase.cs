using System.Windows.Forms;

/// <summary>
/// The dialogs' base: once a dialog has set its texts, CenterAndAnnounce shows it in front and speaks its title.
/// </summary>
public class FormBase : Form
{
	protected void CenterAndAnnounce()
	{
		CenterToScreen();
		Activate();
		AppSettings.Speech.Say(new System.Collections.Generic.List<Card> { new Card { Text = Text } });
	}
}
