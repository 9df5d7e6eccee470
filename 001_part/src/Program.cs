using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Forms;

/// <summary>
/// Entry point: Startup reads the options and settings, the speech worker starts, then the main
/// window runs.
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
		Thread speech = new Thread(new PollWorker(AppSettings.bwc).Poll);
		speech.IsBackground = true;
		speech.Start();
		Application.Run(new MainWindow());
	}
}

/// <summary>
/// The main window: it hosts the spoken main menu, one entry for each stage, then the options and
/// quit.
/// </summary>
public sealed class MainWindow : Form
{
	public const int OptionsEntry = 100;
	public const int QuitEntry = 101;

	public SelectionPanel Menu = new SelectionPanel();

	public MainWindow()
	{
		this.BackColor = System.Drawing.Color.Black;
		this.ClientSize = new System.Drawing.Size(800, 600);
		this.Menu.Dock = DockStyle.Fill;
		this.Controls.Add(this.Menu);
		this.Menu.AddIndexChanged(new IndexChangedHandler(this.MenuChosen));
		this.Load += new EventHandler(this.MainWindow_Load);
	}

	private void MainWindow_Load(object sender, EventArgs e)
	{
		ShowMenu();
	}

	public void ShowMenu()
	{
		this.Menu.ResetState();
		this.Menu.AddHeaderCards(Line(Text, -1));
		foreach (StageKind kind in Enum.GetValues(typeof(StageKind)))
		{
			this.Menu.AddColumn(Line(kind.ToString(), (int)kind));
		}
		this.Menu.AddColumn(Line("Options", OptionsEntry));
		this.Menu.AddColumn(Line("Quit", QuitEntry));
		this.Menu.BeginScroll();
	}

	private static List<Card> Line(string text, int value)
	{
		return new List<Card> { new Card { Text = text, bie = value } };
	}

	/// <summary>
	/// Escape (-1) leaves the menu as it is.
	/// </summary>
	private void MenuChosen(int value)
	{
		if (value == OptionsEntry)
		{
			new OptionsDialog().ShowDialog(this);
			this.Menu.Focus();
		}
		else if (value == QuitEntry)
		{
			Close();
		}
	}
}
