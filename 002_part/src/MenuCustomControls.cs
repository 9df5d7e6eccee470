using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Collections.Generic;

public sealed partial class SelectionPanel : UserControl
{
	/// <summary>
	/// Invoked directly in ProcessKey and the mouse-click handler without a null check, so at least
	/// one handler must be added before those paths run.
	/// </summary>
	private IndexChangedHandler indexChanged;

	public SelectionPanel()
	{
		InitializeComponent();
	}

	public int topMargin = 100;

	/// <summary>
	/// Lock-free add: retries Delegate.Combine until CompareExchange sees the field unchanged, so
	/// concurrent adds and removes never lose a handler.
	/// </summary>
	public void AddIndexChanged(IndexChangedHandler 単一値を引数とする戻り値のないデリゲート)
	{
		IndexChangedHandler 画面選択 = indexChanged;
		IndexChangedHandler 比較用 = default(IndexChangedHandler);
		do
		{
			比較用 = 画面選択;
			IndexChangedHandler 選択画面 = (IndexChangedHandler)System.Delegate.Combine(比較用, 単一値を引数とする戻り値のないデリゲート);
			画面選択 = System.Threading.Interlocked.CompareExchange(
				ref indexChanged, 選択画面, 比較用);
		} while ((object)画面選択 != (object)比較用);
	}

	/// <summary>
	/// Lock-free remove mirroring AddIndexChanged; removing a handler that was never added leaves
	/// the list as it was.
	/// </summary>
	public void RemoveIndexChanged(IndexChangedHandler 単一値を引数とする戻り値のないデリゲート)
	{
		IndexChangedHandler 画面選択 = indexChanged;
		IndexChangedHandler 比較用 = default(IndexChangedHandler);
		do
		{
			比較用 = 画面選択;
			IndexChangedHandler 選択画面 = (IndexChangedHandler)System.Delegate.Remove(比較用, 単一値を引数とする戻り値のないデリゲート);
			画面選択 = System.Threading.Interlocked.CompareExchange(
				ref indexChanged, 選択画面, 比較用);
		} while ((object)画面選択 != (object)比較用);
	}

	private KeyPressHandler keyPressed;

	/// <summary>
	/// Same compare-and-swap loop as AddIndexChanged, for the key handlers raised before any key is
	/// interpreted.
	/// </summary>
	public void AddKeyPressed(KeyPressHandler 単一値を引数とする戻り値のないデリゲート2)
	{
		KeyPressHandler 画面選択 = keyPressed;
		KeyPressHandler 比較用 = default(KeyPressHandler);
		do
		{
			比較用 = 画面選択;
			KeyPressHandler 選択画面 = (KeyPressHandler)System.Delegate.Combine(比較用, 単一値を引数とする戻り値のないデリゲート2);
			画面選択 = System.Threading.Interlocked.CompareExchange(
				ref keyPressed, 選択画面, 比較用);
		} while ((object)画面選択 != (object)比較用);
	}

	public void RemoveKeyPressed(KeyPressHandler 単一値を引数とする戻り値のないデリゲート2)
	{
		KeyPressHandler 画面選択 = keyPressed;
		KeyPressHandler 比較用 = default(KeyPressHandler);
		do
		{
			比較用 = 画面選択;
			KeyPressHandler 選択画面 = (KeyPressHandler)System.Delegate.Remove(比較用, 単一値を引数とする戻り値のないデリゲート2);
			画面選択 = System.Threading.Interlocked.CompareExchange(
				ref keyPressed, 選択画面, 比較用);
		} while ((object)画面選択 != (object)比較用);
	}

	private System.Drawing.Font fontsize;
	private SolidBrush brush;
	private SolidBrush stockbrush;
	private List<int> cardwidth;
	public int selectedIndex;
	public int lastIndex;
	private string 選択するBGM;
	private int 見れる行数;
	private List<int> columnOffsets;
	/// <summary>
	/// Set on KeyDown and cleared on KeyUp, so the confirm key only acts when its press was seen by
	/// this control.
	/// </summary>
	private bool istaiki;
	public bool isActive;
	public SelectionMode mode;
	public bool inputBlocked;
	private List<Card>[] columns;
	private List<Card> 情報sangyou;
	private int 選択数;
	private int scrollOffset;
	private int firstVisible;
	private System.Drawing.Graphics surface;
	private List<ChoiceItem> choices;
	private List<string> columnLabels;
	private System.ComponentModel.IContainer components;
	private System.Windows.Forms.Timer タイマ1;
	private System.Windows.Forms.Timer タイマ2;
	private System.Windows.Forms.Timer タイマ3;

	private void InitializeComponent()
	{
		this.components = new System.ComponentModel.Container();
		this.タイマ1 = new System.Windows.Forms.Timer(this.components);
		this.タイマ2 = new System.Windows.Forms.Timer(this.components);
		this.タイマ3 = new System.Windows.Forms.Timer(this.components);
		this.SuspendLayout();
		// 
		// タイマ1
		// 
		this.タイマ1.Interval = 200;
		this.タイマ1.Tick += new System.EventHandler(this.タイマ1_Tick);
		// 
		// タイマ2
		// 
		this.タイマ2.Interval = 500;
		this.タイマ2.Tick += new System.EventHandler(this.タイマ2_Tick);
		// 
		// タイマ3
		// 
		this.タイマ3.Interval = 1500;
		this.タイマ3.Tick += new System.EventHandler(this.タイマ3_tick);
		// 
		// SelectionPanel
		// 
		this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
		this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
		this.Name = StringTable.lt(96632281);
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
	/// Collections are created here, not in the constructor, so ResetState and the Add methods must
	/// not run before the Load event.
	/// </summary>
	private void menu_Load(object sender, System.EventArgs e)
	{
		surface = this.CreateGraphics();
		cardwidth = new List<int>();
		columnOffsets = new List<int>();
		columns = new List<Card>[1000];
		情報sangyou = new List<Card>();
		choices = new List<ChoiceItem>();
		columnLabels = new List<string>();

		this.SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer, true);
		InitializeDrawing();
	}


	public void ResetState()
	{
		選択数 = 0;
		cardwidth.Clear();
		columnOffsets.Clear();
		columns = new List<Card>[1000];
		情報sangyou = new List<Card>();
		columnLabels.Clear();
		isActive = false;
		inputBlocked = false;
		mode = SelectionMode.Idle;
		タイマ1.Stop();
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

	public void AddChoice(List<Card> content, string 音ルーレット, string 移動, ChoiceAction wav, int 音説明開始時間)
	{
		ChoiceItem 音ルール = new ChoiceItem();
		音ルール.StartTime = 音説明開始時間;
		音ルール.set効果音 = wav;
		音ルール.State = 0;
		音ルール.PrimaryArgument = 移動;
		音ルール.SecondaryArgument = 音ルーレット;
		this.AddColumn(content);
		choices.Add(音ルール);
	}

	public void AddHeaderCards(List<Card> 利用可能な効果音たち)
	{
		情報sangyou.AddRange(利用可能な効果音たち);
	}

	public void SetSoundName(string BGM)
	{
		this.選択するBGM = BGM;
	}

	/// <summary>
	/// 列を追加する
	/// </summary>
	public void AddColumn(List<Card> 利用可能な効果音たち)
	{
		// No bounds check: the column count must stay below the length of columns.
		columns[選択数] = new List<Card>();
		columns[選択数].AddRange(利用可能な効果音たち);
		選択数++;
	}

	public void AddLabeledColumn(List<Card> 利用可能な効果音たち, string 名前)
	{
		columns[選択数] = new List<Card>();
		columns[選択数].AddRange(利用可能な効果音たち);
		// Labels line up with columns by index only while every column is added through this
		// method; the Confirm-mode label timer reads them by selectedIndex.
		columnLabels.Add(名前);
		選択数++;
	}

	public int ColumnCount()
	{
		return 選択数;

	}

	public List<Card> GetColumn(int 番号)
	{
		if (番号 >= 選択数)
		{
			return null;
		}

		if (番号 < 0)
		{
			return null;
		}

		return columns[番号];
	}

	public string GetColumnText(int 番号)
	{
		if (番号 >= 選択数)
		{
			return string.Empty;
		}

		if (番号 < 0)
		{
			return string.Empty;
		}

		return JoinCardText(columns[番号]);
	}





	private void InitializeDrawing()
	{
		this.BackColor = Color.Black;
		fontsize = new Font(StringTable.lt(96626347), 40);
		brush = new SolidBrush(Color.White);
		stockbrush = new SolidBrush(Color.Yellow);

	}


	private void SelectionPanel_Paint(object sender, PaintEventArgs e)
	{
		if (!this.Visible)
		{
			return;
		}
		e.Graphics.Clear(Color.Black); //背景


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
			this.DrawScrollingColumns(e.Graphics);
		}


	}

	public string JoinCardText(List<Card> contentlist)
	{
		return CardFormatter.bxl(contentlist);
	}



	public void DrawSelectionPage(System.Drawing.Graphics graphic)
	{
		int x = 10;

		int y = 50;

		graphic.DrawString(JoinCardText(情報sangyou), fontsize, stockbrush, 10, y); //タイトル
		y += 10;
		columnOffsets.Clear();
		columnOffsets.Add(0);
		見れる行数 = 0;

		// Each row sits 70 pixels below the previous one; when the next row would fall within 140
		// pixels of the bottom, drawing wraps to a new column 400 pixels to the right.
		for (int 番号 = 0; 番号 < 選択数; 番号++)
		{

			y += 70;

			if (番号 == selectedIndex)
			{
				graphic.DrawString(JoinCardText(columns[番号]), fontsize, stockbrush, x, y);
			}
			else
			{
				graphic.DrawString(JoinCardText(columns[番号]), fontsize, brush, x, y);
			}
			if (y + 140 > this.Height)
			{
				// Records the index at which the first wrap happened; the mouse handler uses it to
				// turn a column number back into a row index.
				if (見れる行数 == 0)
				{
					見れる行数 = 番号;
				}
				y = 0;
				x += 400;
				columnOffsets.Add(x);
			}
		}
	}


	public void DrawScrollingColumns(System.Drawing.Graphics graphic)
	{
		int x = 10;
		int y = 0;
		for (int 番号 = 0; 番号 < 選択数; 番号++)
		{
			// Rows are 100 pixels apart and shifted up by scrollOffset; row 3 with offset 250 is
			// drawn at y = 50.
			y = 番号 * 100 - scrollOffset;
			if (y >= -100)
			{
				List<Card> 需要のある音たち = columns[番号];
				if (需要のある音たち.Count == 0)
				{
					continue;
				}

				graphic.DrawString(JoinCardText(需要のある音たち), fontsize, stockbrush, x, y);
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
			タイマ3.Stop();
			if (keyPressed != null)
			{
				keyPressed(e);
			}

			if (e.KeyCode == Keys.Escape)
			{
				Announce(2);
				indexChanged(-1);
				return;
			}



			// The confirm key is handled before the bounds clamping below, and Escape before that,
			// so both work even when inputBlocked is set.
			if (KeyMap.IsEnter(e.KeyCode)) // 決定キー
			{
				if (!istaiki)
				{
					return;
				}
				istaiki = false;
				if (mode == SelectionMode.Idle)
				{
					Announce(1);
					indexChanged(GetSelectedValue());
				}
				else if (mode == SelectionMode.Select)
				{


					// Every choice's action gets brk before the selected one runs, so only that
					// one stays active.
					for (int indi = 0; indi < choices.Count; indi++)
					{
						ChoiceAction ちゃんす = choices[indi].set効果音;
						if (ちゃんす != null)
						{
							ちゃんす.brk();
						}
					}

					ChoiceAction 当選チャレンジ = null;

					if (selectedIndex < choices.Count)
					{
						当選チャレンジ = choices[selectedIndex].set効果音;
					}

					if (当選チャレンジ == null)
					{
						// 100 is reported when the selected row has no action attached.
						indexChanged(100);
						return;
					}
					if (当選チャレンジ.bqv == ActionKind.bpr)
					{
						当選チャレンジ.brc(choices[selectedIndex].PrimaryArgument);
					}
					else if (当選チャレンジ.bqv == ActionKind.bps)
					{
						当選チャレンジ.cpz(choices[selectedIndex].SecondaryArgument);
					}
				}
				else
				{
					indexChanged(-1);
				}
				return;
			}




			istaiki = false;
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

			ChoiceAction 簡易サウンド = null;





			// Clamping to 選択数 - 1 leaves -1 when no columns exist, and GetSelectedValue would then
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
				if (前回 != selectedIndex)
				{
					// As in the confirm path, a choice added without an action is skipped.
					for (int indi = 0; indi < choices.Count; indi++)
					{
						if (choices[indi].set効果音 != null)
						{
							choices[indi].set効果音.brk();
						}
					}
				}

				if (selectedIndex < choices.Count)
				{
					簡易サウンド = choices[selectedIndex].set効果音;
				}
				if (簡易サウンド != null)
				{
					// The stored level is stepped by 5 and kept within 0 to 100; from 98, one step
					// up gives 100, not 103.
					int 当選配列 = AppSettings.bvj.aet[selectedIndex];
					int インデックスだよ = 当選配列;
					if (KeyMap.IsLeft(e.KeyCode) == true)
					{
						インデックスだよ -= 5;
					}
					if (KeyMap.IsRight(e.KeyCode) == true)
					{
						インデックスだよ += 5;
					}

					if (インデックスだよ < 0)
					{
						インデックスだよ = 0;
					}

					if (インデックスだよ > 100)
					{
						インデックスだよ = 100;
					}

					// Saved and sent to the action only on an actual change, so pressing at a
					// limit does nothing.
					if (当選配列 != インデックスだよ)
					{
						AppSettings.bvj.aet[selectedIndex] = インデックスだよ;
						簡易サウンド.brc(インデックスだよ);
					}

				}
			}


			if (mode == SelectionMode.Confirm)
			{
				AppSettings.bwb.brd();
			}

			if (mode == SelectionMode.Idle || mode == SelectionMode.Select || mode == SelectionMode.Confirm)
			{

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
		if (!AppSettings.bvj.aeg)
		{
			return;
		}

		try
		{
			if (e.Y < topMargin)
			{
				return;
			}

			// Rows start at topMargin and are 70 pixels tall; the first boundary above the cursor
			// picks row i - 1.
			for (int i = 0; i < 選択数 + 1; i++)
			{
				if (topMargin + i * 70 > e.Y)
				{
					selectedIndex = i - 1;
					if (columnOffsets.Count <= 0)
					{
						break;
					}

					int bunnrui = 0;
					for (int hairetu = 0; hairetu < columnOffsets.Count; hairetu++)
					{
						if (e.X > columnOffsets[hairetu])
						{
							bunnrui = hairetu;
						}
					}
					// Adds one block of 見れる行数 + 1 rows per column to the left of the cursor; with
					// 見れる行数 = 4 and the cursor in the second column, row 2 becomes index 7.
					selectedIndex = selectedIndex + 見れる行数 * bunnrui + bunnrui;
					break;
				}
			}


			this.Refresh();

		}
		catch { }
	}

	private void SelectionPanel_MouseClick(object sender, MouseEventArgs e)
	{
		if (!AppSettings.bvj.aeg)
		{
			return;
		}

		try
		{
			AppSettings.bwc.brj();
			Announce(1);
			indexChanged(GetSelectedValue());
		}
		catch
		{
		}
	}

	public void BeginScroll()
	{
		タイマ2.Start();
		lastIndex = -1;

		if (mode == SelectionMode.Scroll)
		{
			// Starts half a panel height below zero so the first rows scroll in from the middle.
			scrollOffset = -this.Height / 2;
			タイマ1.Start();
		}
	}

	private void Announce(int 読み上げ)
	{
		if (読み上げ == 0)
		{
			PlaySound(StringTable.lt(96632303));
			if (selectedIndex > -1)
			{
				AppSettings.bwc.brj();
				// Index -1 is skipped, but no upper bound is checked before columns is read.
				AppSettings.bwc.cqf(columns[selectedIndex]);
				if (mode == SelectionMode.Confirm)
				{
					タイマ3.Start();
				}
			}
		}
		if (読み上げ == 1)
		{
			PlaySound(StringTable.lt(96632317));
		}
		if (読み上げ == 2)
		{
			PlaySound(StringTable.lt(96632271));
		}
	}



	public int PlaySound(string 音声)
	{
		int 結果 = AppSettings.bwb.brc(音声);
		return 結果;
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


	public int GetSelectedValue()
	{
		// Uses only the first card of the selected column; returns the first field, in this order,
		// that is 0 or greater, else -1.
		Card content = columns[selectedIndex][0];
		if (content.bie >= 0)
		{
			return content.bie;
		}


		if (content.bid >= 0)
		{
			return content.bid;
		}

		if (content.bic >= 0)
		{
			return content.bic;
		}


		if (content.bib >= 0)
		{
			return content.bib;
		}


		if (content.bia >= 0)
		{
			return content.bia;
		}


		if (content.bhz >= 0)
		{
			return content.bhz;
		}

		return -1;
	}

	private void SelectionPanel_KeyDown(object sender, KeyEventArgs e)
	{
		MarkKeyPending(sender, e);
	}

	public void MarkKeyPending(object sender, KeyEventArgs e)
	{
		istaiki = true;
	}


	private void タイマ1_Tick(object sender, System.EventArgs e)
	{
		scrollOffset += 2;
		this.Refresh();
		// Every 50 pixels of scroll (25 ticks of 2 pixels), the current row is passed to bwc.cqf
		// and the selection moves on.
		if (scrollOffset % 50 == 0 && selectedIndex < columns.Length && columns[selectedIndex] != null)
		{
			List<Card> content = new List<Card>();
			content.AddRange(columns[selectedIndex]);
			AppSettings.bwc.cqf(content);
			selectedIndex++;
		}
	}

	private void タイマ2_Tick(object sender, System.EventArgs e)
	{
		// One-shot: the 500 ms delay runs once per BeginScroll before the panel is shown and
		// focused.
		タイマ2.Stop();
		selectedIndex = 0;
		if (選択するBGM != string.Empty && 選択するBGM != null)
		{
			AppSettings.bwa.brd(選択するBGM);
		}

		List<Card> content = new List<Card>();
		content.AddRange(情報sangyou);
		if (columns.Length > selectedIndex && columns[selectedIndex] != null)
		{
			content.AddRange(columns[selectedIndex]);
		}

		AppSettings.bwc.cqf(content);

		if (mode == SelectionMode.Confirm)
		{
			タイマ3.Start();
		}

		this.Visible = true;
		this.Focus();
	}

	/// <summary>
	/// Left empty so the background is not erased before Paint, which clears to black itself.
	/// </summary>
	protected override void OnPaintBackground(PaintEventArgs pevent)
	{
	}


	public void RefreshSelection()
	{
		if (selectedIndex > -1)
		{
			AppSettings.bwc.brj();
			if (columns[selectedIndex] != null)
			{
				AppSettings.bwc.cqf(columns[selectedIndex]);
			}
		}
	}

	private void タイマ3_tick(object sender, System.EventArgs e)
	{
		タイマ3.Stop();

		if (selectedIndex >= columnLabels.Count)
		{
			return;
		}
		if (selectedIndex < 0)
		{
			return;
		}
		// Plays the label of the selected column, so only columns added with a label get one.
		AppSettings.bwb.brc(columnLabels[selectedIndex]);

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
				fontsize.Dispose();
				brush.Dispose();
				stockbrush.Dispose();
			}
		}
		base.Dispose(disposing);
	}




	private struct ChoiceItem
	{
		public int StartTime;
		public ChoiceAction set効果音;
		public int State;
		public string PrimaryArgument;
		public string SecondaryArgument;
	}
}


public sealed class ResultRecord
{
	public string Label;
	public long Timestamp;
}
