/*
 * Drives the options, alert and confirm dialogs by setting controls found by name and clicking
 * their buttons through Click, which also closes the form. Each test then checks the result and
 * what was kept.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Xunit;

public class DialogTests
{
	private static void Click(Form form, string name)
	{
		((Button)form.Controls[name]).PerformClick();
		form.Close();
	}

	[Fact]
	public void OptionsOkSavesTheProfileAndCancelDoesNot()
	{
		string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
		Directory.CreateDirectory(dir);
		// Log and config go to a fresh temp folder, since AppState is shared static state.
		AppState.LogPath = Path.Combine(dir, "log");
		AppState.Config = new Config();
		AppState.Config.SetConfig(Path.Combine(dir, "config.xml"));
		AppState.Config.ReadConfigFile();
		// The trip key is set outside the dialog and must survive its save.
		AppState.Config.yourTripKey = "trip";

		OptionsDialog dialog = new OptionsDialog();
		dialog.Show();
		dialog.Controls["textName"].Text = "racer";
		((ComboBox)dialog.Controls["comboUseSound"]).SelectedIndex = 3;
		((ComboBox)dialog.Controls["comboDetailPosition"]).SelectedIndex = 2;
		Click(dialog, "buttonOK");
		Assert.Equal(DialogResult.OK, dialog.DialogResult);
		// A second Config rereads the file, so the checks see what was written rather than what is
		// in memory.
		Config saved = new Config();
		saved.SetConfig(Path.Combine(dir, "config.xml"));
		saved.ReadConfigFile();
		Assert.Equal("racer", saved.yourName);
		Assert.Equal("trip", saved.yourTripKey);
		Assert.Equal("3", saved.yourUserSound);
		Assert.Equal(StringTable.GetString(-1990984104), saved.DetailPosition);
		// The log file is LogPath with .log appended.
		Assert.Contains("5,11,", File.ReadAllText(AppState.LogPath + ".log"));

		// Cancel must leave both the in-memory name and the saved name from the first OK.
		dialog = new OptionsDialog();
		dialog.Show();
		dialog.Controls["textName"].Text = "other";
		Click(dialog, "buttonCancel");
		Assert.Equal(DialogResult.Cancel, dialog.DialogResult);
		Assert.Equal("racer", AppState.Config.yourName);
		saved.ReadConfigFile();
		Assert.Equal("racer", saved.yourName);
	}

	[Fact]
	public void AlertDialogReturnsTheChoiceOfTheButton()
	{
		// With the right button shown, clicking it gives RightResult; by default the left button
		// gives LeftResult.
		AlertDialog dialog = new AlertDialog { LeftResult = DialogChoice.Yes, RightResult = DialogChoice.No, ShowRightButton = true };
		dialog.Show();
		Assert.True(dialog.Controls[StringTable.GetString(-1990989355)].Visible);
		Click(dialog, StringTable.GetString(-1990989355));
		Assert.Equal(DialogChoice.No, dialog.Result);

		dialog = new AlertDialog { LeftResult = DialogChoice.Yes, Result = DialogChoice.None };
		dialog.Show();
		Click(dialog, StringTable.GetString(-1990989319));
		Assert.Equal(DialogChoice.Yes, dialog.Result);
	}

	[Fact]
	public void ConfirmDialogRemembersOnlyOnOk()
	{
		// The checked box counts only when OK closes the dialog.
		ConfirmDialog dialog = new ConfirmDialog();
		dialog.Show();
		((CheckBox)dialog.Controls[StringTable.GetString(-1990989410)]).Checked = true;
		Click(dialog, StringTable.GetString(-1990989355));
		Assert.Equal(DialogResult.Cancel, dialog.DialogResult);
		Assert.False(dialog.RememberChoice);

		dialog = new ConfirmDialog();
		dialog.Show();
		((CheckBox)dialog.Controls[StringTable.GetString(-1990989410)]).Checked = true;
		Click(dialog, StringTable.GetString(-1990989319));
		Assert.Equal(DialogResult.OK, dialog.DialogResult);
		Assert.True(dialog.RememberChoice);
	}
}
