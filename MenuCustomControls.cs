/*
 * Draws a header and a list of card entries on black, moves a selected index by keys and mouse,
 * speaks entries through AppSettings.Speech with sound cues, and reports results to indexChanged
 * subscribers. Load builds the lists the entry methods use; callers then add entries and set a
 * mode, and Start waits 500 ms before speaking the first entry and showing the panel. KeyDown arms
 * keyPending for Enter and KeyUp runs ProcessKey, while Scroll mode drifts rows upward and speaks
 * them in turn.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Collections.Generic;

public sealed partial class SelectionPanel : UserControl
{
	/// <summary>
	/// Receives -1 on Escape and on Enter outside Idle and Select, 100 when Enter in Select finds
	/// no action, and GetSelectedValue on Enter in Idle or on a click.
	/// </summary>
	private IndexChangedHandler indexChanged;

	public SelectionPanel()
	{
		InitializeComponent();
	}

	public int topMargin = 100;

	/// <summary>
	/// Retries the compare-exchange until no other thread has swapped the delegate in between, so
	/// concurrent subscriptions are not lost; the three methods below use the same loop.
	/// </summary>
	public void AddIndexChanged(IndexChangedHandler handler)
	{
		IndexChangedHandler current = indexChanged;
		IndexChangedHandler expected = default(IndexChangedHandler);
		do
		{
			expected = current;
			IndexChangedHandler updated = (IndexChangedHandler)System.Delegate.Combine(expected, handler);
			current = System.Threading.Interlocked.CompareExchange(
				ref indexChanged, updated, expected);
		} while ((object)current != (object)expected);
	}

	public void RemoveIndexChanged(IndexChangedHandler handler)
	{
		IndexChangedHandler current = indexChanged;
		IndexChangedHandler expected = default(IndexChangedHandler);
		do
		{
			expected = current;
			IndexChangedHandler updated = (IndexChangedHandler)System.Delegate.Remove(expected, handler);
			current = System.Threading.Interlocked.CompareExchange(
				ref indexChanged, updated, expected);
		} while ((object)current != (object)expected);
	}

	private KeyPressHandler keyPressed;

	public void AddKeyPressed(KeyPressHandler handler)
	{
		KeyPressHandler current = keyPressed;
		KeyPressHandler expected = default(KeyPressHandler);
		do
		{
			expected = current;
			KeyPressHandler updated = (KeyPressHandler)System.Delegate.Combine(expected, handler);
			current = System.Threading.Interlocked.CompareExchange(
				ref keyPressed, updated, expected);
		} while ((object)current != (object)expected);
	}

	public void RemoveKeyPressed(KeyPressHandler handler)
	{
		KeyPressHandler current = keyPressed;
		KeyPressHandler expected = default(KeyPressHandler);
		do
		{
			expected = current;
			KeyPressHandler updated = (KeyPressHandler)System.Delegate.Remove(expected, handler);
			current = System.Threading.Interlocked.CompareExchange(
				ref keyPressed, updated, expected);
		} while ((object)current != (object)expected);
	}

	private System.Drawing.Font textFont;
	private SolidBrush textBrush;
	private SolidBrush highlightBrush;
	private List<int> cardwidth;
	public int selectedIndex;
	/// <summary>
	/// Index last announced; Start sets -1 so the first navigation key afterwards announces even if
	/// the selection stays at 0.
	/// </summary>
	public int lastIndex;
	private string 選択するBGM;
	private int firstWrapIndex;
	private List<int> columnOffsets;
	private bool keyPending;
	public bool isActive;
	public SelectionMode mode;
	public bool inputBlocked;
	/// <summary>
	/// Fixed at 1000 slots; slots from 選択数 up stay null, which the timers and RepeatSelection test
	/// for.
	/// </summary>
	private List<Card>[] entries;
	private List<Card> headerCards;
	private int 選択数;
	private int scrollOffset;
	private int firstVisible;
	private System.Drawing.Graphics surface;
	/// <summary>
	/// Lines up with entries by position when entries come from AddChoice; ProcessKey reads
	/// choices[selectedIndex].
	/// </summary>
	private List<ChoiceItem> choices;
	private List<string> entryLabels;
	private System.ComponentModel.IContainer components;
	/// <summary>
	/// Scroll ticks every 200 ms, start fires once 500 ms after Start, and label fires 1500 ms
	/// after a Confirm-mode announcement.
	/// </summary>
	private System.Windows.Forms.Timer scrollTimer;
	private System.Windows.Forms.Timer startTimer;
	private System.Windows.Forms.Timer labelTimer;

	private void InitializeComponent()
	{
		this.components = new System.ComponentModel.Container();
		this.scrollTimer = new System.Windows.Forms.Timer(this.components);
		this.startTimer = new System.Windows.Forms.Timer(this.components);
		this.labelTimer = new System.Windows.Forms.Timer(this.components);
		this.SuspendLayout();
		// 
		// scrollTimer
		// 
		this.scrollTimer.Interval = 200;
		this.scrollTimer.Tick += new System.EventHandler(this.ScrollTimer_Tick);
		// 
		// startTimer
		// 
		this.startTimer.Interval = 500;
		this.startTimer.Tick += new System.EventHandler(this.StartTimer_Tick);
		// 
		// labelTimer
		// 
		this.labelTimer.Interval = 1500;
		this.labelTimer.Tick += new System.EventHandler(this.LabelTimer_Tick);
		// 
		// SelectionPanel
		// 
		this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
		this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
		this.Name = StringTable.Lookup(96632281);
		this.Size = new System.Drawing.Size(388, 385);
		this.Load += new System.EventHandler(this.menu_Load);
		this.Paint += new System.Windows.Forms.PaintEventHandler(this.SelectionPanel_Paint);
		this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.SelectionPanel_MouseMove);
		this.KeyUp += new System.Windows.Forms.KeyEventHandler(this.SelectionPanel_KeyUp);
		this.MouseClick += new System.Windows.Forms.MouseEventHandler(this.SelectionPanel_MouseClick);
		this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.SelectionPanel_KeyDown);
		this.ResumeLayout(false);

	}

	/// <summary>
	/// The lists are created here, so AddEntry, AddChoice, AddHeaderCards and ResetState throw if
	/// called before the control has loaded.
	/// </summary>
	private void menu_Load(object sender, System.EventArgs e)
	{
		surface = this.CreateGraphics();
		cardwidth = new List<int>();
		columnOffsets = new List<int>();
		entries = new List<Card>[1000];
		headerCards = new List<Card>();
		choices = new List<ChoiceItem>();
		entryLabels = new List<string>();

		this.SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer, true);
		InitializeDrawing();
	}


	/// <summary>
	/// Entries get a fresh 1000-slot array and header cards and labels are emptied, but choices,
	/// selectedIndex and lastIndex are kept.
	/// </summary>
	public void ResetState()
	{
		選択数 = 0;
		cardwidth.Clear();
		columnOffsets.Clear();
		entries = new List<Card>[1000];
		headerCards = new List<Card>();
		entryLabels.Clear();
		isActive = false;
		inputBlocked = false;
		mode = SelectionMode.Idle;
		scrollTimer.Stop();
		選択するBGM = string.Empty;
	}

	public void SetIdleMode()
	{
		mode = SelectionMode.Idle;
	}

	public void SetRevealMode()
	{
		mode = SelectionMode.Reveal;
	}

	public void SetScrollMode()
	{
		mode = SelectionMode.Scroll;
	}

	/// <summary>
	/// Clearing choices here means it has to be called before AddChoice; the entries those choices
	/// added are kept.
	/// </summary>
	public void SetSelectMode()
	{
		ClearChoices();
		mode = SelectionMode.Select;
	}

	public void SetConfirmMode()
	{
		mode = SelectionMode.Confirm;
	}

	public void ClearChoices()
	{
		choices.Clear();
	}

	/// <summary>
	/// Adding entry and choice together keeps choice i aligned with entry i unless another entry is
	/// added in between; on Enter the channel's Kind picks effectName or musicName.
	/// </summary>
	public void AddChoice(List<Card> content, string musicName, string effectName, ChoiceAction channel, int startTime)
	{
		ChoiceItem choice = new ChoiceItem();
		choice.StartTime = startTime;
		choice.Channel = channel;
		choice.State = 0;
		choice.EffectName = effectName;
		choice.MusicName = musicName;
		this.AddEntry(content);
		choices.Add(choice);
	}

	public void AddHeaderCards(List<Card> cards)
	{
		headerCards.AddRange(cards);
	}

	public void SetSoundName(string BGM)
	{
		this.選択するBGM = BGM;
	}

	/// <summary>
	/// 項目を追加する
	/// </summary>
	public void AddEntry(List<Card> cards)
	{
		// No bounds check: the entry count must stay below the length of entries.
		entries[選択数] = new List<Card>();
		entries[選択数].AddRange(cards);
		選択数++;
	}

	public void AddLabeledEntry(List<Card> cards, string 名前)
	{
		entries[選択数] = new List<Card>();
		entries[選択数].AddRange(cards);
		// Labels line up with entries by index only while every entry is added through this
		// method; the Confirm-mode label timer reads them by selectedIndex.
		entryLabels.Add(名前);
		選択数++;
	}

	public int EntryCount()
	{
		return 選択数;

	}

	public List<Card> GetEntry(int 番号)
	{
		if (番号 >= 選択数)
		{
			return null;
		}

		if (番号 < 0)
		{
			return null;
		}

		return entries[番号];
	}

	public string GetEntryText(int 番号)
	{
		if (番号 >= 選択数)
		{
			return string.Empty;
		}

		if (番号 < 0)
		{
			return string.Empty;
		}

		return JoinCardText(entries[番号]);
	}





	private void InitializeDrawing()
	{
		this.BackColor = Color.Black;
		textFont = new Font(StringTable.Lookup(96626347), 40);
		textBrush = new SolidBrush(Color.White);
		highlightBrush = new SolidBrush(Color.Yellow);

	}


	private void SelectionPanel_Paint(object sender, PaintEventArgs e)
	{
		if (!this.Visible)
		{
			return;
		}
		e.Graphics.Clear(Color.Black); //背景


		// Idle, Reveal, Select and Confirm all draw the same page; only Scroll switches to the
		// moving layout.
		if (mode == SelectionMode.Idle)
		{
			this.DrawSelectionPage(e.Graphics);
		}

		if (mode == SelectionMode.Reveal)
		{
			this.DrawSelectionPage(e.Graphics);
		}

		if (mode == SelectionMode.Select)
		{
			this.DrawSelectionPage(e.Graphics);
		}

		if (mode == SelectionMode.Confirm)
		{
			this.DrawSelectionPage(e.Graphics);
		}

		if (mode == SelectionMode.Scroll)
		{
			this.DrawScrollingEntries(e.Graphics);
		}


	}

	public string JoinCardText(List<Card> contentlist)
	{
		return CardFormatter.ToText(contentlist);
	}



	/// <summary>
	/// columnOffsets and firstWrapIndex are rebuilt on every paint and read by
	/// SelectionPanel_MouseMove, so mouse hits follow the last drawn layout.
	/// </summary>
	public void DrawSelectionPage(System.Drawing.Graphics graphic)
	{
		int x = 10;

		int y = 50;

		graphic.DrawString(JoinCardText(headerCards), textFont, highlightBrush, 10, y); //タイトル
		y += 10;
		columnOffsets.Clear();
		columnOffsets.Add(0);
		firstWrapIndex = 0;

		// Each row sits 70 pixels below the previous one; when the row just drawn lies within 140
		// pixels of the bottom, drawing wraps to a new column 400 pixels to the right.
		for (int 番号 = 0; 番号 < 選択数; 番号++)
		{

			y += 70;

			if (番号 == selectedIndex)
			{
				graphic.DrawString(JoinCardText(entries[番号]), textFont, highlightBrush, x, y);
			}
			else
			{
				graphic.DrawString(JoinCardText(entries[番号]), textFont, textBrush, x, y);
			}
			// At a height of 385, rows land at y 130, 200 and 270; 270 + 140 exceeds 385, so
			// firstWrapIndex becomes 2 and entry 3 is drawn at x 410, y 70.
			if (y + 140 > this.Height)
			{
				if (firstWrapIndex == 0)
				{
					firstWrapIndex = 番号;
				}
				y = 0;
				x += 400;
				columnOffsets.Add(x);
			}
		}
	}


	/// <summary>
	/// Rows more than 100 pixels above the top are skipped and empty entries are not drawn; slots
	/// beyond 選択数 are never read.
	/// </summary>
	public void DrawScrollingEntries(System.Drawing.Graphics graphic)
	{
		int x = 10;
		int y = 0;
		for (int 番号 = 0; 番号 < 選択数; 番号++)
		{
			y = 番号 * 100 - scrollOffset;
			if (y >= -100)
			{
				List<Card> cards = entries[番号];
				if (cards.Count == 0)
				{
					continue;
				}

				graphic.DrawString(JoinCardText(cards), textFont, highlightBrush, x, y);
				if (番号 < firstVisible)
				{
					firstVisible = 番号;
				}
			}
		}
	}

	private void SelectionPanel_KeyUp(object sender, KeyEventArgs e)
	{
		ProcessKey(sender, e);
	}

	public void ProcessKey(object sender, KeyEventArgs e)
	{
		try
		{
			if (!this.Visible)
			{
				return;
			}
			// Stopping the label timer lets any key cancel a label still waiting from the previous
			// announcement.
			labelTimer.Stop();
			if (keyPressed != null)
			{
				keyPressed(e);
			}

			// Escape is examined before keyPending and inputBlocked, so it works while input is
			// blocked and leaves keyPending set.
			if (e.KeyCode == Keys.Escape)
			{
				Announce(2);
				indexChanged(-1);
				return;
			}



			if (KeyMap.IsEnter(e.KeyCode)) // 決定キー
			{
				// A release not preceded by a KeyDown since the last handled key is dropped;
				// clearing the flag makes one press confirm once.
				if (!keyPending)
				{
					return;
				}
				keyPending = false;
				if (mode == SelectionMode.Idle)
				{
					Announce(1);
					indexChanged(GetSelectedValue());
				}
				else if (mode == SelectionMode.Select)
				{


					// Every choice's action gets Stop before the selected one runs, so only that
					// one stays active.
					for (int i = 0; i < choices.Count; i++)
					{
						ChoiceAction channel = choices[i].Channel;
						if (channel != null)
						{
							channel.Stop();
						}
					}

					ChoiceAction chosenChannel = null;

					// choices can be shorter than entries, so a selection past the last choice has
					// no action and reports 100.
					if (selectedIndex < choices.Count)
					{
						chosenChannel = choices[selectedIndex].Channel;
					}

					if (chosenChannel == null)
					{
						indexChanged(100);
						return;
					}
					// A Kind other than Effect or Music plays nothing and reports nothing.
					if (chosenChannel.Kind == ActionKind.Effect)
					{
						chosenChannel.Play(choices[selectedIndex].EffectName);
					}
					else if (chosenChannel.Kind == ActionKind.Music)
					{
						chosenChannel.PlayMusic(choices[selectedIndex].MusicName);
					}
				}
				else
				{
					indexChanged(-1);
				}
				return;
			}




			keyPending = false;
			if (inputBlocked)
			{
				return;
			}

			int 前回 = selectedIndex;

			if (KeyMap.IsUp(e.KeyCode))
			{
				selectedIndex--;
			}
			if (KeyMap.IsDown(e.KeyCode))
			{
				selectedIndex++;
			}


			// With 8 entries and entry 6 selected, PageDown gives 11, which the clamp below turns
			// into 7.
			if (KeyMap.IsPageUp(e.KeyCode))
			{
				selectedIndex -= 5;
			}
			if (KeyMap.IsPageDown(e.KeyCode))
			{
				selectedIndex += 5;
			}

			if (KeyMap.IsHome(e.KeyCode))
			{
				selectedIndex = 0;
			}
			if (KeyMap.IsEnd(e.KeyCode))
			{
				selectedIndex = 選択数 - 1;
			}

			ChoiceAction selectedChannel = null;





			// Clamping to 選択数 - 1 leaves -1 when no entries exist, and GetSelectedValue would then
			// index out of range.
			if (selectedIndex < 0)
			{
				selectedIndex = 0;
			}
			if (selectedIndex >= 選択数)
			{
				selectedIndex = 選択数 - 1;
			}


			// 音量変化
			if (mode == SelectionMode.Select)
			{
				// Moving to another entry stops the choices' actions, so nothing from the previous
				// selection keeps playing until Enter starts one.
				if (前回 != selectedIndex)
				{
					// As in the confirm path, a choice added without an action is skipped.
					for (int i = 0; i < choices.Count; i++)
					{
						if (choices[i].Channel != null)
						{
							choices[i].Channel.Stop();
						}
					}
				}

				if (selectedIndex < choices.Count)
				{
					selectedChannel = choices[selectedIndex].Channel;
				}
				if (selectedChannel != null)
				{
					// Levels are kept per entry position and applied only when Left or Right
					// changes them; 98 with Right gives 103, clamped to 100.
					int oldLevel = AppSettings.PlayerProfile.ChannelLevels[selectedIndex];
					int newLevel = oldLevel;
					if (KeyMap.IsLeft(e.KeyCode) == true)
					{
						newLevel -= 5;
					}
					if (KeyMap.IsRight(e.KeyCode) == true)
					{
						newLevel += 5;
					}

					if (newLevel < 0)
					{
						newLevel = 0;
					}

					if (newLevel > 100)
					{
						newLevel = 100;
					}

					if (oldLevel != newLevel)
					{
						AppSettings.PlayerProfile.ChannelLevels[selectedIndex] = newLevel;
						selectedChannel.SetLevel(newLevel);
					}

				}
			}


			if (mode == SelectionMode.Confirm)
			{
				AppSettings.EffectChannel.StopAll();
			}

			// Outside these three modes the index still moves, but nothing is announced and
			// lastIndex is left alone.
			if (mode == SelectionMode.Idle || mode == SelectionMode.Select || mode == SelectionMode.Confirm)
			{

				// In Idle or Confirm with no entries the clamp above leaves -1; here it becomes 0
				// and cue 2 plays instead of speech.
				if (selectedIndex < 0)
				{
					selectedIndex = 0;
					this.Announce(2);
					this.Refresh();
					return;
				}

				if (selectedIndex >= 選択数)
				{
					selectedIndex = 選択数 - 1;
					Announce(2);
					this.Refresh();
					return;
				}

				// A key that cannot move past an edge leaves the index equal to lastIndex, so
				// nothing is spoken again.
				if (lastIndex != selectedIndex)
				{
					Announce(0);
				}

				lastIndex = selectedIndex;
			}
			this.Refresh();
		}
		catch
		{
		}
	}

	private void SelectionPanel_MouseMove(object sender, MouseEventArgs e)
	{
		if (!AppSettings.PlayerProfile.MouseEnabled)
		{
			return;
		}

		try
		{
			if (e.Y < topMargin)
			{
				return;
			}

			// Rows start at topMargin and are 70 pixels tall; the first boundary below the cursor
			// picks row i - 1.
			for (int i = 0; i < 選択数 + 1; i++)
			{
				if (topMargin + i * 70 > e.Y)
				{
					selectedIndex = i - 1;
					// Before the first paint columnOffsets is empty and the row alone decides;
					// otherwise the column is the last offset left of the pointer.
					if (columnOffsets.Count <= 0)
					{
						break;
					}

					int column = 0;
					for (int offsetIndex = 0; offsetIndex < columnOffsets.Count; offsetIndex++)
					{
						if (e.X > columnOffsets[offsetIndex])
						{
							column = offsetIndex;
						}
					}
					// Adds one block of firstWrapIndex + 1 rows per column to the left of the cursor; with
					// firstWrapIndex = 4 and the cursor in the second column, row 2 becomes index 7.
					selectedIndex = selectedIndex + firstWrapIndex * column + column;
					break;
				}
			}


			this.Refresh();

		}
		catch { }
	}

	/// <summary>
	/// Reports whatever the last mouse move or key selected; the click's own position is not used.
	/// </summary>
	private void SelectionPanel_MouseClick(object sender, MouseEventArgs e)
	{
		if (!AppSettings.PlayerProfile.MouseEnabled)
		{
			return;
		}

		try
		{
			AppSettings.Speech.RequestStop();
			Announce(1);
			indexChanged(GetSelectedValue());
		}
		catch
		{
		}
	}

	/// <summary>
	/// In Scroll mode entry 0 starts half a panel down: at a height of 385, scrollOffset is -192
	/// and entry 0 is drawn at y 192.
	/// </summary>
	public void Start()
	{
		startTimer.Start();
		lastIndex = -1;

		if (mode == SelectionMode.Scroll)
		{
			scrollOffset = -this.Height / 2;
			scrollTimer.Start();
		}
	}

	/// <summary>
	/// Cue 0 marks a move, stops speech, says the selected entry and in Confirm mode starts the
	/// label timer; cue 1 precedes a reported choice; cue 2 marks Escape or an empty list.
	/// </summary>
	private void Announce(int cue)
	{
		if (cue == 0)
		{
			PlaySound(StringTable.Lookup(96632303));
			if (selectedIndex > -1)
			{
				AppSettings.Speech.RequestStop();
				// Index -1 is skipped, but no upper bound is checked before entries is read.
				AppSettings.Speech.Say(entries[selectedIndex]);
				if (mode == SelectionMode.Confirm)
				{
					labelTimer.Start();
				}
			}
		}
		if (cue == 1)
		{
			PlaySound(StringTable.Lookup(96632317));
		}
		if (cue == 2)
		{
			PlaySound(StringTable.Lookup(96632271));
		}
	}



	public int PlaySound(string 音声)
	{
		return AppSettings.EffectChannel.Play(音声);
	}

	public int GetSelectedIndex()
	{
		return selectedIndex;
	}

	public int SelectIndex(int 選択肢)
	{
		selectedIndex = 選択肢;
		return GetSelectedValue();
	}


	/// <summary>
	/// Throws when selectedIndex does not name a filled, non-empty entry; ProcessKey and the click
	/// handler swallow that, while SelectIndex passes it on.
	/// </summary>
	public int GetSelectedValue()
	{
		// Uses only the first card of the selected entry; returns the first field, in this order,
		// that is 0 or greater, else -1.
		Card content = entries[selectedIndex][0];
		// A first card with Value -1 and Value2 3 yields 3; all six fields below 0 yield -1.
		if (content.Value >= 0)
		{
			return content.Value;
		}


		if (content.Value2 >= 0)
		{
			return content.Value2;
		}

		if (content.Value3 >= 0)
		{
			return content.Value3;
		}


		if (content.Value4 >= 0)
		{
			return content.Value4;
		}


		if (content.Value5 >= 0)
		{
			return content.Value5;
		}


		if (content.Value6 >= 0)
		{
			return content.Value6;
		}

		return -1;
	}

	private void SelectionPanel_KeyDown(object sender, KeyEventArgs e)
	{
		MarkKeyPending(sender, e);
	}

	public void MarkKeyPending(object sender, KeyEventArgs e)
	{
		keyPending = true;
	}


	/// <summary>
	/// At 2 pixels per 200 ms tick, the -192 start of a 385-pixel panel reaches -150 after 21 ticks
	/// and speaks entry 0; the null test stops once selectedIndex passes the last entry.
	/// </summary>
	private void ScrollTimer_Tick(object sender, System.EventArgs e)
	{
		scrollOffset += 2;
		this.Refresh();
		// Every 50 pixels of scroll (25 ticks of 2 pixels), the current row is passed to Speech.Say
		// and the selection moves on.
		if (scrollOffset % 50 == 0 && selectedIndex < entries.Length && entries[selectedIndex] != null)
		{
			List<Card> content = new List<Card>();
			content.AddRange(entries[selectedIndex]);
			AppSettings.Speech.Say(content);
			selectedIndex++;
		}
	}

	private void StartTimer_Tick(object sender, System.EventArgs e)
	{
		// One-shot: the 500 ms delay runs once per Start before the panel is shown and
		// focused.
		startTimer.Stop();
		selectedIndex = 0;
		if (選択するBGM != string.Empty && 選択するBGM != null)
		{
			AppSettings.MusicChannel.PlayLoop(選択するBGM);
		}

		// Header and first entry are spoken in one Say call; an unfilled first slot leaves the
		// header alone.
		List<Card> content = new List<Card>();
		content.AddRange(headerCards);
		if (entries.Length > selectedIndex && entries[selectedIndex] != null)
		{
			content.AddRange(entries[selectedIndex]);
		}

		AppSettings.Speech.Say(content);

		if (mode == SelectionMode.Confirm)
		{
			labelTimer.Start();
		}

		this.Visible = true;
		this.Focus();
	}

	/// <summary>
	/// Left empty because SelectionPanel_Paint clears to black itself, so no base background is
	/// painted under it.
	/// </summary>
	protected override void OnPaintBackground(PaintEventArgs pevent)
	{
	}


	public void RepeatSelection()
	{
		if (selectedIndex > -1)
		{
			AppSettings.Speech.RequestStop();
			if (entries[selectedIndex] != null)
			{
				AppSettings.Speech.Say(entries[selectedIndex]);
			}
		}
	}

	private void LabelTimer_Tick(object sender, System.EventArgs e)
	{
		labelTimer.Stop();

		if (selectedIndex >= entryLabels.Count)
		{
			return;
		}
		if (selectedIndex < 0)
		{
			return;
		}
		// Plays the label of the selected entry, so only entries added with a label get one.
		AppSettings.EffectChannel.Play(entryLabels[selectedIndex]);

	}

	protected override void Dispose(bool disposing)
	{
		if (disposing)
		{
			if (components != null)
			{
				components.Dispose();
			}
			// Made on Load, so a panel never loaded has none to release.
			if (surface != null)
			{
				surface.Dispose();
				textFont.Dispose();
				textBrush.Dispose();
				highlightBrush.Dispose();
			}
		}
		base.Dispose(disposing);
	}




	/// <summary>
	/// A struct, so choices[i] yields a copy; writes to that copy would not reach the list.
	/// </summary>
	private struct ChoiceItem
	{
		public int StartTime;
		public ChoiceAction Channel;
		public int State;
		public string EffectName;
		public string MusicName;
	}
}


public sealed class ResultRecord
{
	public string Label;
	public long Timestamp;
}
