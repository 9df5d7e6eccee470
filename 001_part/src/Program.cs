using System;
using System.Windows.Forms;

/// <summary>
/// Entry point: Startup reads the options and settings, then the main window runs.
/// </summary>
public static class Program
{
	[STAThread]
	public static void Main()
	{
		if (new Startup().Initialize(0, string.Empty) == false)
		{
			return;
		}
		Application.Run(new MainWindow());
	}
}

/// <summary>
/// The main window; it hosts the program's screens.
/// </summary>
public sealed class MainWindow : Form
{
	public MainWindow()
	{
		this.BackColor = System.Drawing.Color.Black;
		this.ClientSize = new System.Drawing.Size(800, 600);
		this.KeyPreview = true;
	}
}
