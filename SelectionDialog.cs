/*
 * Shows a list of strings on a black form and lets the user pick one. The caller fills cells
 * before the form loads; Load copies them into the list box and selects the first. Enter or a
 * double click stores the pick in name and closes with OK, while Escape closes with Cancel.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

/// <summary>
/// Lists cells; Enter or a double click puts the chosen one in name and closes with OK, Escape
/// with Cancel.
/// </summary>
public sealed class SelectionDialog : Form
{
	/// <summary>
	/// Read once, when the form loads, so later changes are not shown.
	/// </summary>
	public List<string> cells = new List<string>();
	public string name;

	private ListBox listBox = new ListBox();

	public SelectionDialog()
	{
		this.BackColor = Color.Black;
		this.ClientSize = new Size(400, 300);
		this.listBox.Dock = DockStyle.Fill;
		this.listBox.BackColor = Color.Black;
		this.listBox.ForeColor = Color.White;
		this.listBox.KeyDown += new KeyEventHandler(this.ListBox_KeyDown);
		this.listBox.DoubleClick += new EventHandler(this.ListBox_DoubleClick);
		this.Controls.Add(this.listBox);
		this.Load += new EventHandler(this.SelectionDialog_Load);
	}

	private void SelectionDialog_Load(object sender, EventArgs e)
	{
		this.listBox.Items.AddRange(this.cells.ToArray());
		if (this.listBox.Items.Count > 0)
		{
			this.listBox.SelectedIndex = 0;
		}
	}

	private void ListBox_KeyDown(object sender, KeyEventArgs e)
	{
		if (e.KeyCode == Keys.Enter)
		{
			Choose();
		}
		else if (e.KeyCode == Keys.Escape)
		{
			DialogResult = DialogResult.Cancel;
		}
	}

	private void ListBox_DoubleClick(object sender, EventArgs e)
	{
		Choose();
	}

	private void Choose()
	{
		// With an empty list nothing is selected, so Enter and double click leave the dialog open
		// and name unchanged.
		if (this.listBox.SelectedIndex >= 0)
		{
			this.name = (string)this.listBox.SelectedItem;
			DialogResult = DialogResult.OK;
		}
	}
}
