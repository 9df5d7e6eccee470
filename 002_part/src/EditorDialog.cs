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
    /// <summary>
    /// Runs on Load, so Mode and ResultText must be set before the dialog is shown. In Controller
    /// mode the cancel button is hidden, leaving only confirm.
    /// </summary>
    private void ItemSelecting(object seneder, EventArgs e)
    {
		if (Mode == EditorDialog.DialogMode.Item) {
			this.Text = AppSettings.GetMessage(11, 1);
			button6.Text = AppSettings.GetMessage(11, 2);
			button3.Text = AppSettings.GetMessage(11, 3);
		}
		if (Mode == EditorDialog.DialogMode.Controller) {
			this.Text = AppSettings.GetMessage(30, 0);
			button6.Text = AppSettings.GetMessage(11, 2);
			button3.Visible = false;
		}
        textBox3.Text = ResultText;
        xm();
    }

	/**
	 * 決定ボタンを押すと解散する
	 */
	private void SendQuit(object sender, EventArgs e)
	{
		// Copies the text back only on confirm; closing through cancel leaves ResultText as it was
		// given.
		ResultText	= textBox3.Text;
		this.DialogResult = DialogResult.OK;
	}

    private void OnQuitCansel(object sender, EventArgs e)
    {
        this.Close();
    }
}
