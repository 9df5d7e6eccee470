/*
 * Shows a multiline text box whose captions depend on Mode, which must be set before the form
 * loads; the box starts with ResultText, and confirming copies the edited text back and sets an OK
 * result.
 */
using System;
using System.Windows.Forms;

public sealed partial class EditorDialog : FormBase
{
	public EditorDialog.DialogMode Mode;
	public string ResultText	= string.Empty;
	public string Caption	= string.Empty;

    public EditorDialog()
    {
        InitializeComponent();
		Mode		= EditorDialog.DialogMode.Item;
    }
    private void EditorDialog_Load(object sender, EventArgs e)
    {
		if (Mode == EditorDialog.DialogMode.Item) {
			this.Text = AppSettings.GetMessage(11, 1);
			confirmButton.Text = AppSettings.GetMessage(11, 2);
			discardButton.Text = AppSettings.GetMessage(11, 3);
		}
		// Controller mode hides the discard button, so confirm is the only button left.
		if (Mode == EditorDialog.DialogMode.Controller) {
			this.Text = AppSettings.GetMessage(30, 0);
			confirmButton.Text = AppSettings.GetMessage(11, 2);
			discardButton.Visible = false;
		}
        textBox.Text = ResultText;
        CenterAndAnnounce();
    }

	/**
	 * 決定ボタンを押すと解散する
	 */
	private void SendQuit(object sender, EventArgs e)
	{
		ResultText	= textBox.Text;
		this.DialogResult = DialogResult.OK;
	}

    /// <summary>
    /// Closes without touching ResultText, so the caller keeps the text it passed in.
    /// </summary>
    private void OnQuitCansel(object sender, EventArgs e)
    {
        this.Close();
    }
}
