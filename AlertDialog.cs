/*
 * Shows a message on a black dialog and records which of up to two buttons closed it. Callers set
 * MessageText, both result choices and ShowRightButton before showing; the Load handler copies
 * them onto the controls and starts a one-second timer that keeps re-activating the form on top,
 * and each click copies its choice into Result before closing.
 */
using System;
using System.Drawing;
using System.Windows.Forms;


public sealed class AlertDialog : Form
{
	public string MessageText;
	public DialogChoice LeftResult;
	public DialogChoice RightResult;
	public DialogChoice Result;
	public bool ShowRightButton;

	private System.ComponentModel.IContainer components;
	private Button SimpleButton2;
	private Button SimpleButton1;
	private Label LabelLabel;
	private Timer Timer1;

	public AlertDialog()
	{
		InitializeComponent();
	}

	/// <summary>
	/// Runs when the form first loads, so fields changed after that are not reflected.
	/// </summary>
	private void AlertDialog_Load(object sender, EventArgs e)
	{
		LabelLabel.Text = this.MessageText;
		Timer1.Start();
		if (this.ShowRightButton == true)
		{
			SimpleButton2.Visible = true;
			SimpleButton1.Text = StringTable.GetString(-1990984769);
			SimpleButton2.Text = StringTable.GetString(-1990984783);
		}
	}

	private void SimpleButton1_Click(object sender, EventArgs e)
	{
		this.Result = this.LeftResult;
		Close();
	}

	private void SimpleButton2_Click(object sender, EventArgs e)
	{
		this.Result = this.RightResult;
		Close();
	}

	private void Timer1_Tick(object sender, EventArgs e)
	{
		Activate();
		TopMost = true;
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
		this.components = new System.ComponentModel.Container();
		this.SimpleButton2 = new Button();
		this.SimpleButton1 = new Button();
		this.LabelLabel = new Label();
		this.Timer1 = new Timer(this.components);
		this.SuspendLayout();
		// 
		// SimpleButton2
		// 
		this.SimpleButton2.FlatStyle = FlatStyle.Flat;
		this.SimpleButton2.Font = new Font(StringTable.GetString(-1990989459), 30F, FontStyle.Regular, GraphicsUnit.Point, 128);
		this.SimpleButton2.ForeColor = Color.White;
		this.SimpleButton2.Location = new Point(461, 338);
		this.SimpleButton2.Name = StringTable.GetString(-1990989355);
		this.SimpleButton2.Size = new Size(181, 48);
		this.SimpleButton2.TabIndex = 8;
		this.SimpleButton2.Text = StringTable.GetString(-1990989334);
		this.SimpleButton2.UseVisualStyleBackColor = true;
		this.SimpleButton2.Visible = false;
		this.SimpleButton2.Click += new EventHandler(this.SimpleButton2_Click);
		// 
		// SimpleButton1
		// 
		this.SimpleButton1.FlatStyle = FlatStyle.Flat;
		this.SimpleButton1.Font = new Font(StringTable.GetString(-1990989459), 30F, FontStyle.Regular, GraphicsUnit.Point, 128);
		this.SimpleButton1.ForeColor = Color.White;
		this.SimpleButton1.Location = new Point(130, 338);
		this.SimpleButton1.Name = StringTable.GetString(-1990989319);
		this.SimpleButton1.Size = new Size(181, 48);
		this.SimpleButton1.TabIndex = 7;
		this.SimpleButton1.Text = StringTable.GetString(-1990989326);
		this.SimpleButton1.UseVisualStyleBackColor = true;
		this.SimpleButton1.Click += new EventHandler(this.SimpleButton1_Click);
		// 
		// LabelLabel
		// 
		this.LabelLabel.AutoSize = true;
		this.LabelLabel.Dock = DockStyle.Top;
		this.LabelLabel.Font = new Font(StringTable.GetString(-1990989459), 27.75F, FontStyle.Regular, GraphicsUnit.Point, 128);
		this.LabelLabel.ForeColor = Color.White;
		this.LabelLabel.Location = new Point(0, 0);
		this.LabelLabel.Name = StringTable.GetString(-1990984760);
		this.LabelLabel.Size = new Size(107, 37);
		this.LabelLabel.TabIndex = 9;
		this.LabelLabel.Text = StringTable.GetString(-1990989370);
		// 
		// Timer1
		// 
		this.Timer1.Interval = 1000;
		this.Timer1.Tick += new EventHandler(this.Timer1_Tick);
		// 
		// AlertDialog
		// 
		this.AutoScaleDimensions = new SizeF(6F, 12F);
		this.AutoScaleMode = AutoScaleMode.Font;
		this.BackColor = Color.Black;
		this.ClientSize = new Size(800, 450);
		this.Controls.Add(this.LabelLabel);
		this.Controls.Add(this.SimpleButton2);
		this.Controls.Add(this.SimpleButton1);
		this.ForeColor = Color.White;
		this.Name = StringTable.GetString(-1990984737);
		this.Text = StringTable.GetString(-1990984737);
		this.Load += new EventHandler(this.AlertDialog_Load);
		this.ResumeLayout(false);
		this.PerformLayout();
	}
}
