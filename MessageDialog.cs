/*
 * A black modal dialog that shows a message either as a plain notice or as a yes/no question. The
 * constructor builds the controls, and on load the label and buttons are placed from the form's
 * height. ShowMessage and Confirm both put the message in the label and title bar, then block in
 * ShowDialog until a button handler sets DialogResult. Only Confirm reads that result.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

public sealed class MessageDialog : FormBase
{
    /// <summary>
    /// Layout follows the form's size; a height of 435 gives a 235-high label and buttons at 255.
    /// </summary>
    private void MessageDialog_Load(object sender, EventArgs e)
    {
        this.MessageLabel.Top = 0;
        this.MessageLabel.Left = 0;
        this.MessageLabel.Width = this.Width;
        this.MessageLabel.Height = this.Height - 200;
        this.YesButton.Top = this.Height - 180;
        this.NoButton.Top = this.Height - 180;
        // These captions replace the StringTable texts that InitializeComponent gave the buttons.
        this.YesButton.Text = AppSettings.GetMessage(11, 2); this.NoButton.Text = AppSettings.GetMessage(11, 3);

        this.CenterAndAnnounce();
    }

    public MessageDialog()
    {
        this.InitializeComponent();
    }


	public void ShowMessage(string message)
	{
	    this.MessageLabel.Text = message;
        this.Text = message;
        // ShowDialog returns only after the dialog closes, for example when YesButton_Click sets
        // DialogResult.
        this.ShowDialog();

	}

	public bool Confirm(string message)
	{
	    this.MessageLabel.Text = message;
         this.Text = message;
         // NoButton starts hidden, so only Confirm offers a second choice.
         this.NoButton.Visible = true;
         this.ShowDialog();
        // Any close other than the Yes button, including No, returns false.
        if (this.DialogResult == System.Windows.Forms.DialogResult.Yes)
        {
            return true;
        }
        return false;
        
	}

	/// <summary>
	/// Setting DialogResult on a modal form closes it and ends ShowDialog.
	/// </summary>
	private void YesButton_Click(object sender, EventArgs e)
	{
        this.DialogResult = System.Windows.Forms.DialogResult.Yes;
	}
	private void NoButton_Click(object sender, EventArgs e)
	{
        this.DialogResult = System.Windows.Forms.DialogResult.No;
        
	}


    protected override void Dispose(Boolean disposing) {
        if (disposing && components != null) {
          components.Dispose();
        }
        base.Dispose(disposing);
      }


	private IContainer components;
	/// <summary>
	/// Its text is set by ShowMessage or Confirm just before the dialog is shown.
	/// </summary>
	private Label MessageLabel;
    private Button YesButton;
    private Button NoButton;

	/// <summary>
	/// The Load handler later overrides the label's bounds, the button tops and the button captions
	/// set here.
	/// </summary>
	private void InitializeComponent()
	{
        this.MessageLabel = new System.Windows.Forms.Label();
        this.YesButton = new System.Windows.Forms.Button();
        this.NoButton = new System.Windows.Forms.Button();
        this.SuspendLayout();
        // MessageLabel
        this.MessageLabel.BackColor = System.Drawing.Color.Black;
        this.MessageLabel.Font = new System.Drawing.Font(StringTable.GetString(96626347), 50F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
        this.MessageLabel.ForeColor = System.Drawing.Color.White;
        this.MessageLabel.Location = new System.Drawing.Point(12, 20);
        this.MessageLabel.Name = StringTable.GetString(96631132);
        this.MessageLabel.Size = new System.Drawing.Size(190, 67);
        this.MessageLabel.TabIndex = 0;
        this.MessageLabel.Text = StringTable.GetString(96631208);
        // YesButton
        this.YesButton.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
        this.YesButton.Font = new System.Drawing.Font(StringTable.GetString(96626347), 30F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
        this.YesButton.ForeColor = System.Drawing.Color.White;
        this.YesButton.Location = new System.Drawing.Point(96, 347);
        this.YesButton.Name = StringTable.GetString(96631271);
        this.YesButton.Size = new System.Drawing.Size(214, 76);
        this.YesButton.TabIndex = 1;
        this.YesButton.Text = StringTable.GetString(96631283);
        this.YesButton.UseVisualStyleBackColor = false;
        this.YesButton.Click += new System.EventHandler(this.YesButton_Click);
        // NoButton
        this.NoButton.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
        this.NoButton.Font = new System.Drawing.Font(StringTable.GetString(96626347), 30F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
        this.NoButton.ForeColor = System.Drawing.Color.White;
        this.NoButton.Location = new System.Drawing.Point(385, 347);
        this.NoButton.Name = StringTable.GetString(96631289);
        this.NoButton.Size = new System.Drawing.Size(214, 76);
        this.NoButton.TabIndex = 2;
        this.NoButton.Text = StringTable.GetString(96631236);
        this.NoButton.UseVisualStyleBackColor = false;
        this.NoButton.Visible = false;
        this.NoButton.Click += new System.EventHandler(this.NoButton_Click);
        this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        this.BackColor = System.Drawing.Color.Black;
        this.ClientSize = new System.Drawing.Size(738, 435);
        this.ControlBox = false;
        this.Controls.Add(this.NoButton);
        this.Controls.Add(this.YesButton);
        this.Controls.Add(this.MessageLabel);
        this.Name = StringTable.GetString(96631245);
        this.Text = StringTable.GetString(96630822);
        this.Load += new System.EventHandler(this.MessageDialog_Load);
        this.ResumeLayout(false);

	}
}
