using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

public class FoundationTests
{
	/// <summary>
	/// Runs a modal call while a timer clicks the named button of the dialog it opens.
	/// </summary>
	private static void ClickWhenShown(Form dialog, string button, Action show)
	{
		// Clicks only once the dialog is visible, and stops the timer first so that only one click
		// is sent.
		System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 100 };
		timer.Tick += (s, e) => { if (dialog.Visible) { timer.Stop(); ((Button)dialog.Controls[button]).PerformClick(); } };
		timer.Start();
		show();
		timer.Stop();
	}

	[Fact]
	public void MainMenuHandsTheChosenEntryOnAndQuits()
	{
		// Mouse handling is off while the window is shown, and is turned on only for the single
		// forced move.
		AppSettings.PlayerProfile.MouseEnabled = false;
		MainWindow window = new MainWindow();
		List<int> chosen = new List<int>();
		window.Menu.AddIndexChanged(value => chosen.Add(value));
		window.Show();
		// There is one entry per StageKind value, plus two more.
		Assert.Equal(Enum.GetValues(typeof(StageKind)).Length + 2, window.Menu.EntryCount());
		// The pointer on the second column's second-to-last row, inside the window, is on Options.
		window.Menu.Refresh();
		AppSettings.PlayerProfile.MouseEnabled = true;
		// OnMouseMove is protected, so reflection calls it with the pointer at 500, 600.
		typeof(Control).GetMethod("OnMouseMove", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(window.Menu, new object[] { new MouseEventArgs(MouseButtons.None, 0, 500, 600, 0) });
		AppSettings.PlayerProfile.MouseEnabled = false;
		Assert.Equal(MainWindow.OptionsEntry, window.Menu.GetSelectedValue());
		// Escape reports -1 and keeps the window open.
		TestSupport.Press(window.Menu, Keys.Down);
		TestSupport.Press(window.Menu, Keys.Down);
		TestSupport.Press(window.Menu, Keys.Escape);
		Assert.Equal(new[] { -1 }, chosen);
		Assert.True(window.Visible);
		// End then Enter picks QuitEntry, which disposes the window.
		TestSupport.Press(window.Menu, Keys.End);
		TestSupport.Press(window.Menu, Keys.Enter);
		Assert.Equal(MainWindow.QuitEntry, chosen[1]);
		Assert.True(window.IsDisposed);

		window = new MainWindow();
		window.Show();
		// Two Downs then Enter open a BattleControl for Free3 and hide the menu.
		TestSupport.Press(window.Menu, Keys.Down);
		TestSupport.Press(window.Menu, Keys.Down);
		TestSupport.Press(window.Menu, Keys.Enter);
		Assert.Equal(StageKind.Free3, ((BattleControl)window.Screen).StageMode);
		Assert.False(window.Menu.Visible);
		window.Close();
	}

	[Fact]
	public void MenuClampsAtItsEndsAndStepsLevelsInSelectMode()
	{
		Form form = new Form();
		SelectionPanel panel = new SelectionPanel();
		form.Controls.Add(panel);
		form.Show();
		panel.AddIndexChanged(value => { });
		panel.SetSelectMode();
		panel.AddChoice(new List<Card> { new Card { Text = "a", Value = 0 } }, "s", "p", new ChoiceAction(ActionKind.Effect), 0);
		panel.AddChoice(new List<Card> { new Card { Text = "b", Value = 1 } }, "s", "p", new ChoiceAction(ActionKind.Effect), 0);
		// Up at index 0 stays at 0; PageDown goes to the last entry.
		TestSupport.Press(panel, Keys.Up);
		Assert.Equal(0, panel.GetSelectedIndex());
		TestSupport.Press(panel, Keys.PageDown);
		Assert.Equal(1, panel.GetSelectedIndex());
		// Right from 98 stops at 100; Left then takes 5 off.
		AppSettings.PlayerProfile.ChannelLevels[1] = 98;
		TestSupport.Press(panel, Keys.Right);
		Assert.Equal(100, AppSettings.PlayerProfile.ChannelLevels[1]);
		TestSupport.Press(panel, Keys.Left);
		Assert.Equal(95, AppSettings.PlayerProfile.ChannelLevels[1]);
		// A choice with no action: moving off row 1 still plays the move sound.
		panel.AddChoice(new List<Card> { new Card { Text = "c", Value = 2 } }, "s", "p", null, 0);
		string log = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "sound.log");
		// The log is deleted first so only this key press is checked; the Exists guard covers the
		// case where nothing is written.
		File.Delete(log);
		TestSupport.Press(panel, Keys.Up);
		Assert.Contains(StringTable.GetString(96632303), File.Exists(log) ? File.ReadAllText(log) : string.Empty);
		form.Close();
	}

	[Fact]
	public void MenuPlaysTheLabelsOfItsOwnPageAfterAReset()
	{
		Form form = new Form();
		SelectionPanel panel = new SelectionPanel();
		form.Controls.Add(panel);
		form.Show();
		panel.AddIndexChanged(value => { });
		panel.AddLabeledEntry(new List<Card> { new Card { Text = "a0", Value = 0 } }, "la0");
		panel.AddLabeledEntry(new List<Card> { new Card { Text = "a1", Value = 1 } }, "la1");
		// ResetState starts a new page; the Down must then play the new label lb1.
		panel.ResetState();
		panel.SetConfirmMode();
		panel.AddLabeledEntry(new List<Card> { new Card { Text = "b0", Value = 0 } }, "lb0");
		panel.AddLabeledEntry(new List<Card> { new Card { Text = "b1", Value = 1 } }, "lb1");
		string log = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "sound.log");
		File.Delete(log);
		TestSupport.Press(panel, Keys.Down);
		// Pumps messages for two seconds so that anything driven by the message loop can run; the
		// spaces around lb1 match the name in a play line.
		for (DateTime end = DateTime.Now.AddSeconds(2); DateTime.Now < end; Thread.Sleep(20))
		{
			Application.DoEvents();
		}
		Assert.Contains(" lb1 ", File.ReadAllText(log));
		form.Close();
	}

	[Fact]
	public void MenuTreeKeepsASelectionWhenItsSelectedLastEntryGoes()
	{
		MenuNode root = new MenuNode();
		root.AddEntry(1, new List<Card> { new Card { Text = "a" } });
		root.AddEntry(2, new List<Card> { new Card { Text = "b" } });
		// Selects the last entry, then removes it; after SetBounds the selection falls back to
		// index 0, entry a.
		root.MoveSelection(1, -1);
		Assert.True(root.RemoveEntryByKey(2));
		root.SetBounds(new System.Drawing.Rectangle(0, 0, 300, 210));
		Assert.Equal(0, root.GetSelectedIndex());
		Assert.Equal("a", CardFormatter.ToText(root.GetSelectedCards()));
		Assert.NotNull(root.GetSelectedChild());
	}

	[Fact]
	public void MessageAndEditorDialogsReturnTheirButtons()
	{
		MessageDialog message = new MessageDialog();
		bool answer = false;
		// One button makes Confirm return true and the other false; ShowMessage hides the second
		// button.
		ClickWhenShown(message, StringTable.GetString(96631271), () => answer = message.Confirm("sure?"));
		Assert.True(answer);
		message = new MessageDialog();
		ClickWhenShown(message, StringTable.GetString(96631289), () => answer = message.Confirm("sure?"));
		Assert.False(answer);
		message = new MessageDialog();
		ClickWhenShown(message, StringTable.GetString(96631271), () => message.ShowMessage("note"));
		Assert.False(message.Controls[StringTable.GetString(96631289)].Visible);

		EditorDialog editor = new EditorDialog { ResultText = "old" };
		editor.Show();
		editor.Controls["textBox3"].Text = "new";
		((Button)editor.Controls["button3"]).PerformClick();
		Assert.Equal("old", editor.ResultText);
		// In Controller mode, button3 is hidden and button6 shows the text of message 11, 2;
		// clicking it commits the new text with OK.
		editor = new EditorDialog { ResultText = "old", Mode = EditorDialog.DialogMode.Controller };
		editor.Show();
		Assert.False(editor.Controls["button3"].Visible);
		Assert.Equal(AppSettings.GetMessage(11, 2), editor.Controls["button6"].Text);
		editor.Controls["textBox3"].Text = "new";
		((Button)editor.Controls["button6"]).PerformClick();
		Assert.Equal(DialogResult.OK, editor.DialogResult);
		Assert.Equal("new", editor.ResultText);
		editor.Close();
	}

	[Fact]
	public void SpeechWorkerSpeaksQueuedLinesInOrderAndTakesOverTheVoice()
	{
		string log = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "speech.log");
		File.Delete(log);
		SpeechEngine source = new SpeechEngine();
		// A worker thread polls the engine; each Say waits up to 100 times 20 ms for PendingText
		// to empty.
		Thread worker = new Thread(new PollWorker(source).Poll);
		worker.Start();
		foreach (string line in new[] { "one", "two" })
		{
			source.Say(new List<Card> { new Card { Text = line } });
			for (int i = 0; i < 100 && source.PendingText != string.Empty; i++)
			{
				Thread.Sleep(20);
			}
		}
		// The voice changes under SpeechLock, and the worker must apply it before the third line.
		lock (AppSettings.SpeechLock)
		{
			source.VoiceList.Add("list");
			source.SelectVoice("voiceB");
		}
		Thread.Sleep(300);
		source.Say(new List<Card> { new Card { Text = "three" } });
		Thread.Sleep(400);
		lock (AppSettings.SpeechLock)
		{
			// Exit is also requested under the lock; the worker must stop within two seconds.
			source.ExitRequested = true;
		}
		Assert.True(worker.Join(2000));
		string[] lines = File.ReadAllLines(log);
		Assert.Equal(new[] { "speak [,0] one", "speak [,0] two", "voice voiceB", "speak [voiceB,0] three" }, lines);
	}

	[Fact]
	public void TextCatalogueAndHelpersGiveTheirResults()
	{
		Assert.Equal("OK", AppSettings.GetMessage(11, 2));
		// An unknown message gives the empty string.
		Assert.Equal(string.Empty, AppSettings.GetMessage(99, 9));
		ResolverService resolver = new ResolverService();
		Assert.True(resolver.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "texts")));
		Assert.Equal("Cancel", resolver.Resolve(11, 3));

		List<Page> pages = new List<Page> { new Page { SortKey = 105, VehicleIndex = 0 }, new Page { SortKey = 310, VehicleIndex = 1 }, new Page { SortKey = 207, VehicleIndex = 2 } };
		ListSorter sorter = new ListSorter();
		// Sorting is done in place on the same list: keys 310, 207 and 105 give indices 1, 2, 0,
		// and ascending gives 0, 2, 1.
		Assert.Same(pages, sorter.SortDescending(pages));
		Assert.Equal(new[] { 1, 2, 0 }, pages.ConvertAll(p => p.VehicleIndex));
		sorter.SortAscending(pages);
		Assert.Equal(new[] { 0, 2, 1 }, pages.ConvertAll(p => p.VehicleIndex));

		StructBytes bytes = new StructBytes();
		// Four ints, one of them negative, round-trip through bytes; ParseInt gives 0 for text
		// that is not a number.
		StructBytes.Margins margins = bytes.FromBytes(bytes.ToBytes(1, -2, 3, 400));
		Assert.Equal(new[] { 1, -2, 3, 400 }, new[] { margins.Left, margins.Top, margins.Right, margins.Bottom });
		Assert.Equal(new[] { 7, -1 }, KeyMap.ToInts(KeyMap.ToBytes(new[] { 7, -1 })));
		Assert.Equal(0, KeyMap.ParseInt("x"));

		Location a = new Location { Segment = 2, Across = 7, Along = 3 };
		Location b = new Location();
		b.CopyFrom(a);
		Assert.True(a.EqualsPosition(b));
		// The index is Segment times Dimensions.Large plus Along; row 7 is lane 1, and IsNear
		// holds for cells 3 and 5 of one segment but not across segments 2 and 3.
		Assert.Equal(2 * Dimensions.Large + 3, a.GetIndex());
		Assert.Equal(1, a.GetLane());
		b.Along = 5;
		Assert.True(a.IsNear(b));
		b.Segment = 3;
		Assert.False(a.IsNear(b));
	}

	[Fact]
	public void StateTrackerReportsEachChangeOnce()
	{
		StateTracker tracker = new StateTracker { Source = new Status() };
		// DetectBlockedChange reports On once InSlipstream turns true, then None.
		Assert.Equal(StateTracker.ChangeKind.None, tracker.DetectBlockedChange());
		tracker.Source.InSlipstream = true;
		Assert.Equal(StateTracker.ChangeKind.On, tracker.DetectBlockedChange());
		Assert.Equal(StateTracker.ChangeKind.None, tracker.DetectBlockedChange());
		tracker.Source.WallContact = 2;
		// Wall contact 2 gives Right, 1 gives Off, and 2 again gives None.
		Assert.Equal(StateTracker.ChangeKind.Right, tracker.DetectWallSideChange());
		tracker.Source.WallContact = 1;
		Assert.Equal(StateTracker.ChangeKind.Off, tracker.DetectWallSideChange());
		tracker.Source.WallContact = 2;
		Assert.Equal(StateTracker.ChangeKind.None, tracker.DetectWallSideChange());
		ItemRecord record = new ItemRecord { Info = new SegmentInfo { Index = 4, Turn = InputKind.Left } };
		// A left turn on segment 4 is reported once.
		Assert.Equal(StateTracker.ChangeKind.Left, tracker.DetectTurn(record, true));
		Assert.Equal(StateTracker.ChangeKind.None, tracker.DetectTurn(record, true));
		tracker.Source.StepsWithoutSteering = 11;
		tracker.Source.StepsWithSteering = 2;
		int tier = 0;
		// 11 steps without steering and 2 with steering give tier 2, which is reported once.
		Assert.True(tracker.DetectSteeringTier(ref tier));
		Assert.Equal(2, tier);
		Assert.False(tracker.DetectSteeringTier(ref tier));
		tracker.SetPendingAction(new PendingAction());
		// A pending action can be taken only once.
		Assert.NotNull(tracker.TakePendingAction());
		Assert.Null(tracker.TakePendingAction());
		// The tick count past int.MaxValue since the last sound: time is up, and then not again at once.
		tracker.LastTickMs = unchecked(Environment.TickCount + int.MinValue);
		Assert.True(tracker.ThrottleElapsed());
		Assert.False(tracker.ThrottleElapsed());
	}
}
