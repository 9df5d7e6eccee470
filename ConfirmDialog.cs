/*
 * Asks the user to accept a message with OK or Cancel, plus a checkbox whose state is kept on OK.
 * The label ends with one of two texts, chosen by whether MarkConfirmed ran before the form
 * loaded. Each button sets DialogResult, which closes a form shown with ShowDialog.
 */
using System;
using System.Drawing;
using System.Windows.Forms;


public sealed class ConfirmDialog : Form
{
	private bool TimeUp確認;
	public string Message;
	public bool RememberChoice;

	private System.ComponentModel.IContainer components;
	private CheckBox CheckBox1;
	private CheckBox CheckBox2;
	private Label LabelLabel;
	private Button SimpleButton2;
	private Button SimpleButton1;

	public bool ShowRemember;

	public ConfirmDialog()
	{
		this.ShowRemember = true;

		InitializeComponent();
	}

	private void ConfirmDialog_Load(object sender, EventArgs e)
	{
		if (this.TimeUp確認 == true)
		{
			LabelLabel.Text = this.Message + StringTable.GetString(-1990991679) + AppState.GetText(12, 2, StringTable.GetString(-1990989552));
		}
		else
		{
			LabelLabel.Text = this.Message + StringTable.GetString(-1990991679) + AppState.GetText(12, 1, StringTable.GetString(-1990989513));
		}
		CheckBox2.Text = AppState.GetText(15, 1, StringTable.GetString(-1990989476));
	}

	/// <summary>
	/// Takes effect only if called before the form loads, because only the Load handler reads the
	/// flag.
	/// </summary>
	public void MarkConfirmed()
	{
		this.TimeUp確認 = true;
	}

	private void SimpleButton2_Click(object sender, EventArgs e)
	{
		DialogResult = DialogResult.Cancel;
	}

	private void SimpleButton1_Click(object sender, EventArgs e)
	{
		// RememberChoice is updated only on OK, so Cancel leaves its earlier value.
		this.RememberChoice = CheckBox2.Checked;
		DialogResult = DialogResult.OK;
	}

	protected override void Dispose(bool disposing)
	{
		if (disposing && components != null)
		{
			components.Dispose();
		}
		base.Dispose(disposing);
	}

	private void InitializeComponent()
	{
		this.CheckBox1 = new CheckBox();
		this.CheckBox2 = new CheckBox();
		this.LabelLabel = new Label();
		this.SimpleButton2 = new Button();
		this.SimpleButton1 = new Button();
		this.SuspendLayout();
		// 
		// CheckBox1
		// 
		this.CheckBox1.AutoSize = true;
		this.CheckBox1.Checked = true;
		this.CheckBox1.CheckState = CheckState.Checked;
		this.CheckBox1.Font = new Font(StringTable.GetString(-1990989459), 27.75F, FontStyle.Regular, GraphicsUnit.Point, 128);
		this.CheckBox1.ForeColor = Color.White;
		this.CheckBox1.Location = new Point(65, 85);
		this.CheckBox1.Name = StringTable.GetString(-1990989442);
		this.CheckBox1.Size = new Size(205, 41);
		this.CheckBox1.TabIndex = 0;
		this.CheckBox1.Text = StringTable.GetString(-1990989425);
		this.CheckBox1.UseVisualStyleBackColor = true;
		this.CheckBox1.Visible = false;
		// 
		// CheckBox2
		// 
		this.CheckBox2.AutoSize = true;
		this.CheckBox2.Font = new Font(StringTable.GetString(-1990989459), 27.75F, FontStyle.Regular, GraphicsUnit.Point, 128);
		this.CheckBox2.ForeColor = Color.White;
		this.CheckBox2.Location = new Point(65, 157);
		this.CheckBox2.Name = StringTable.GetString(-1990989410);
		this.CheckBox2.Size = new Size(287, 41);
		this.CheckBox2.TabIndex = 1;
		this.CheckBox2.Text = StringTable.GetString(-1990989398);
		this.CheckBox2.UseVisualStyleBackColor = true;
		// 
		// LabelLabel
		// 
		this.LabelLabel.AutoSize = true;
		this.LabelLabel.Dock = DockStyle.Fill;
		this.LabelLabel.Font = new Font(StringTable.GetString(-1990989459), 27.75F, FontStyle.Regular, GraphicsUnit.Point, 128);
		this.LabelLabel.ForeColor = Color.White;
		this.LabelLabel.Location = new Point(0, 0);
		this.LabelLabel.Name = StringTable.GetString(-1990989389);
		this.LabelLabel.Size = new Size(107, 37);
		this.LabelLabel.TabIndex = 4;
		this.LabelLabel.Text = StringTable.GetString(-1990989370);
		// 
		// SimpleButton2
		// 
		this.SimpleButton2.FlatStyle = FlatStyle.Flat;
		this.SimpleButton2.Font = new Font(StringTable.GetString(-1990989459), 30F, FontStyle.Regular, GraphicsUnit.Point, 128);
		this.SimpleButton2.ForeColor = Color.White;
		this.SimpleButton2.Location = new Point(384, 249);
		this.SimpleButton2.Name = StringTable.GetString(-1990989355);
		this.SimpleButton2.Size = new Size(181, 48);
		this.SimpleButton2.TabIndex = 6;
		this.SimpleButton2.Text = StringTable.GetString(-1990989334);
		this.SimpleButton2.UseVisualStyleBackColor = true;
		this.SimpleButton2.Click += new EventHandler(this.SimpleButton2_Click);
		// 
		// SimpleButton1
		// 
		this.SimpleButton1.FlatStyle = FlatStyle.Flat;
		this.SimpleButton1.Font = new Font(StringTable.GetString(-1990989459), 30F, FontStyle.Regular, GraphicsUnit.Point, 128);
		this.SimpleButton1.ForeColor = Color.White;
		this.SimpleButton1.Location = new Point(53, 249);
		this.SimpleButton1.Name = StringTable.GetString(-1990989319);
		this.SimpleButton1.Size = new Size(181, 48);
		this.SimpleButton1.TabIndex = 5;
		this.SimpleButton1.Text = StringTable.GetString(-1990989326);
		this.SimpleButton1.UseVisualStyleBackColor = true;
		this.SimpleButton1.Click += new EventHandler(this.SimpleButton1_Click);
		// 
		// ConfirmDialog
		// 
		this.AutoScaleDimensions = new SizeF(6F, 12F);
		this.AutoScaleMode = AutoScaleMode.Font;
		this.BackColor = Color.Black;
		this.ClientSize = new Size(611, 335);
		this.Controls.Add(this.SimpleButton2);
		this.Controls.Add(this.SimpleButton1);
		this.Controls.Add(this.CheckBox2);
		this.Controls.Add(this.CheckBox1);
		this.Controls.Add(this.LabelLabel);
		this.Name = StringTable.GetString(-1990989307);
		this.Text = StringTable.GetString(-1990989292);
		this.Load += new EventHandler(this.ConfirmDialog_Load);
		this.ResumeLayout(false);
		this.PerformLayout();
	}
}
