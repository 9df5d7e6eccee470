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
        this.Label1.Top = 0;
        this.Label1.Left = 0;
        this.Label1.Width = this.Width;
        this.Label1.Height = this.Height - 200;
        this.Button1.Top = this.Height - 180;
        this.Button2.Top = this.Height - 180;
        this.Button1.Text = AppSettings.GetMessage(11, 2); this.Button2.Text = AppSettings.GetMessage(11, 3);

        this.xm();
    }

    public MessageDialog()
    {
        this.InitializeComponent();
    }


	public void ShowMessage(string message)
	{
	    this.Label1.Text = message;
        this.Text = message;
        this.ShowDialog();

	}

	public bool Confirm(string message)
	{
	    this.Label1.Text = message;
         this.Text = message;
         // Button2 starts hidden, so only Confirm offers a second choice.
         this.Button2.Visible = true;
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
	private void Button1_Click(object sender, EventArgs e)
	{
        this.DialogResult = System.Windows.Forms.DialogResult.Yes;
	}
	private void Button2_Click(object sender, EventArgs e)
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
	private Label Label1;
    private Button Button1;
    private Button Button2;

	private void InitializeComponent()
	{
        this.Label1 = new System.Windows.Forms.Label();
        this.Button1 = new System.Windows.Forms.Button();
        this.Button2 = new System.Windows.Forms.Button();
        this.SuspendLayout();
        // label1
        this.Label1.BackColor = System.Drawing.Color.Black;
        this.Label1.Font = new System.Drawing.Font(StringTable.GetString(96626347), 50F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
        this.Label1.ForeColor = System.Drawing.Color.White;
        this.Label1.Location = new System.Drawing.Point(12, 20);
        this.Label1.Name = StringTable.GetString(96631132);
        this.Label1.Size = new System.Drawing.Size(190, 67);
        this.Label1.TabIndex = 0;
        this.Label1.Text = StringTable.GetString(96631208);
        // button1
        this.Button1.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
        this.Button1.Font = new System.Drawing.Font(StringTable.GetString(96626347), 30F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
        this.Button1.ForeColor = System.Drawing.Color.White;
        this.Button1.Location = new System.Drawing.Point(96, 347);
        this.Button1.Name = StringTable.GetString(96631271);
        this.Button1.Size = new System.Drawing.Size(214, 76);
        this.Button1.TabIndex = 1;
        this.Button1.Text = StringTable.GetString(96631283);
        this.Button1.UseVisualStyleBackColor = false;
        this.Button1.Click += new System.EventHandler(this.Button1_Click);
        // button2
        this.Button2.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
        this.Button2.Font = new System.Drawing.Font(StringTable.GetString(96626347), 30F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
        this.Button2.ForeColor = System.Drawing.Color.White;
        this.Button2.Location = new System.Drawing.Point(385, 347);
        this.Button2.Name = StringTable.GetString(96631289);
        this.Button2.Size = new System.Drawing.Size(214, 76);
        this.Button2.TabIndex = 2;
        this.Button2.Text = StringTable.GetString(96631236);
        this.Button2.UseVisualStyleBackColor = false;
        this.Button2.Visible = false;
        this.Button2.Click += new System.EventHandler(this.Button2_Click);
        this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        this.BackColor = System.Drawing.Color.Black;
        this.ClientSize = new System.Drawing.Size(738, 435);
        this.ControlBox = false;
        this.Controls.Add(this.Button2);
        this.Controls.Add(this.Button1);
        this.Controls.Add(this.Label1);
        this.Name = StringTable.GetString(96631245);
        this.Text = StringTable.GetString(96630822);
        this.Load += new System.EventHandler(this.MessageDialog_Load);
        this.ResumeLayout(false);

	}
}
