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
		Thread speech = new Thread(new PollWorker(AppSettings.Speech).Poll);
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

	/// <summary>
	/// The screen shown in place of the menu, and the game loop that runs it.
	/// </summary>
	public GameScreenBase Screen;
	private System.Windows.Forms.Timer loop = new System.Windows.Forms.Timer();

	public MainWindow()
	{
		this.BackColor = System.Drawing.Color.Black;
		this.ClientSize = new System.Drawing.Size(800, 800);
		this.Menu.Dock = DockStyle.Fill;
		this.Controls.Add(this.Menu);
		this.Menu.AddIndexChanged(new IndexChangedHandler(this.MenuChosen));
		this.Load += new EventHandler(this.MainWindow_Load);
		this.loop.Interval = 50;
		this.loop.Tick += new EventHandler(this.Loop_Tick);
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
			this.Menu.AddEntry(Line(kind.ToString(), (int)kind));
		}
		this.Menu.AddEntry(Line("Options", OptionsEntry));
		this.Menu.AddEntry(Line("Quit", QuitEntry));
		this.Menu.Start();
	}

	private static List<Card> Line(string text, int value)
	{
		return new List<Card> { new Card { Text = text, Value = value } };
	}

	/// <summary>
	/// Shows the screen in place of the menu; the game loop starts with StartLoop.
	/// </summary>
	public void ShowScreen(GameScreenBase screen)
	{
		this.Screen = screen;
		screen.Dock = DockStyle.Fill;
		screen.RoundEnded += new Action<int>(this.Screen_RoundEnded);
		this.Menu.Visible = false;
		this.Controls.Add(screen);
		screen.OnInitialize();
		screen.OnActivate();
		screen.Focus();
	}

	public void StartLoop()
	{
		this.loop.Start();
	}

	/// <summary>
	/// Each tick the screen runs its due events, then its frame; a paused screen only its events.
	/// </summary>
	private void Loop_Tick(object sender, EventArgs e)
	{
		GameScreenBase screen = this.Screen;
		if (screen == null)
		{
			return;
		}
		screen.ProcessEvents();
		if (screen == this.Screen && !screen.IsPaused())
		{
			screen.OnTick();
		}
	}

	/// <summary>
	/// The round is over: the screen closes, its sounds and music stop, and the menu comes back.
	/// </summary>
	private void Screen_RoundEnded(int result)
	{
		GameScreenBase screen = this.Screen;
		this.loop.Stop();
		this.Screen = null;
		screen.OnDeactivate();
		screen.OnClose();
		AppSettings.SoundPlayer.StopAll();
		AppSettings.MusicChannel.StopAll();
		this.Controls.Remove(screen);
		screen.Dispose();
		this.Menu.Visible = true;
		ShowMenu();
		this.Menu.Focus();
	}

	/// <summary>
	/// While a screen is shown, every key pressed goes to it (not those with Alt).
	/// </summary>
	protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
	{
		if (this.Screen != null && msg.Msg == 0x100)
		{
			this.Screen.OnKeyDown(keyData & Keys.KeyCode);
			return true;
		}
		return base.ProcessCmdKey(ref msg, keyData);
	}

	/// <summary>
	/// The game loop ends with the window.
	/// </summary>
	protected override void OnFormClosed(FormClosedEventArgs e)
	{
		this.loop.Stop();
		base.OnFormClosed(e);
	}

	protected override void OnSizeChanged(EventArgs e)
	{
		base.OnSizeChanged(e);
		if (this.Screen != null)
		{
			this.Screen.OnResized();
		}
	}

	/// <summary>
	/// A free or cup race, run by the item rule, in place of the menu: its start menu comes first.
	/// A lesson runs by the tutorial rule and starts with its first step.
	/// </summary>
	public BattleControl StartRace(StageKind stage)
	{
		BattleControl race = new BattleControl();
		race.StageMode = stage;
		race.RaceRule = stage >= StageKind.TutorialIntro ? RuleKind.Tutorial : RuleKind.ItemHunt;
		ShowScreen(race);
		race.Initialize();
		race.StartRace(0);
		StartLoop();
		return race;
	}

	/// <summary>
	/// A network race of two instances on this machine, by the item rule on the Free2 course: the
	/// first to choose it on the port option hosts and drives car 1, the one that joins drives
	/// car 2. Each shows its start menu; the countdown starts once both have confirmed it.
	/// </summary>
	public BattleControl StartNetworkRace()
	{
		BattleControl race = new BattleControl();
		race.StageMode = StageKind.Network;
		race.RaceRule = RuleKind.ItemHunt;
		ShowScreen(race);
		race.Initialize();
		int seat = race.Connect(AppState.Port);
		race.NetworkRoster.Add(new TripleInt { ClientId = 0, ColorIndex = 1, VehicleId = 1 });
		race.NetworkRoster.Add(new TripleInt { ClientId = 1, ColorIndex = 2, VehicleId = 2 });
		CourseCatalog.Current.Select(999, 1);
		CourseCatalog.Current.SetRule(race.RaceRule);
		race.StartRace(seat);
		StartLoop();
		return race;
	}

	/// <summary>
	/// Escape (-1) leaves the menu as it is.
	/// </summary>
	private void MenuChosen(int value)
	{
		if (value >= (int)StageKind.Free1 && value <= (int)StageKind.TutorialFree)
		{
			StartRace((StageKind)value);
		}
		else if (value == (int)StageKind.Network)
		{
			StartNetworkRace();
		}
		else if (value == OptionsEntry)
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
