/*
 * Keeps a drawable copy of every racer and target and paints the board, the pieces and a side
 * panel each frame. SyncPiece and SyncSecondaryPiece copy Status and Target data into PieceState
 * objects in Pieces and secondaryPieces. UpdatePieceFromState turns each status into a list of
 * DrawItem overlays, looking images up in the shared Icons list. OnInitialize fills Icons, loading
 * bitmaps on the GDI+ path or meshes and sprites through Host once handleCreated is set. Pieces
 * present when OnInitialize runs get their own models or recoloured bitmaps, and SetBoard must
 * come before OnInitialize on the bitmap path and before any RenderFrame. RenderFrame then draws
 * cells, the secondary layer, the primary layer and the followed view, followed by the panel with
 * labels, background, minimap and progress bar.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Windows.Forms;
internal sealed class BoardView : CardBoardView
{
	private Rectangle viewRect;
	private Rectangle[] viewRects;
	private float cameraX;
	private float cameraY;
	private float cameraZ;
	/// <summary>
	/// Lookup table of loaded images and Host model ids by IconKind. Every lookup returns the first
	/// entry with a matching Kind, and LoadModel always appends, so a later entry for the same kind
	/// is never seen by GetIconImage, GetModelId or FindIconEntry.
	/// </summary>
	public List<BoardView.IconEntry> Icons;
	/// <summary>
	/// Primary pieces, matched by Id and drawn above secondaryPieces. The minimap, FollowSelected
	/// and the per-piece loads in OnInitialize read only this list.
	/// </summary>
	public List<BoardView.PieceState> Pieces;
	public List<BoardView.PieceState> extraPieces;
	/// <summary>
	/// Pieces filled from Target data by SyncSecondaryPiece; layer 1 in DrawLayer, ClearPieces and
	/// RemovePiece refers to this list.
	/// </summary>
	public List<BoardView.PieceState> secondaryPieces;
	/// <summary>
	/// Drawn by DrawLabels at the top of the side panel, the first at 10 px below the top and each
	/// next one 40 px lower.
	/// </summary>
	public List<CardBoardView.TextItem> Labels;
	/// <summary>
	/// Set by SetBackgroundIcon; while null, DrawBackground leaves its quarter of the panel as
	/// filled by DrawPanels.
	/// </summary>
	public Image backgroundImage;
	public int elapsedTime;
	/// <summary>
	/// DrawProgressBar fills progressValue / progressMax of the bar width and draws no fill or
	/// caption while progressMax is 0 or less.
	/// </summary>
	public int progressMax;
	public int progressValue;
	public List<string> Messages;
	private TrackBoard board;
	/// <summary>
	/// Set by MarkDirty and cleared at the end of each RenderFrame that gets past its two early
	/// returns.
	/// </summary>
	private bool needsRedraw;
	/// <summary>
	/// Prefix of every file path built by ResolvePath, so all icons, meshes and sprites are looked
	/// up under it.
	/// </summary>
	public string basePath;
	/// <summary>
	/// Id of the piece FollowSelected centres the view on; if several pieces share it, the last one
	/// in Pieces wins.
	/// </summary>
	public int selectedId;
	/// <summary>
	/// Set by DrawBoardCells and read-and-reset by ConsumeChanged.
	/// </summary>
	public bool isChanged;
	/// <summary>
	/// Centre of the drawing window: only segments and pieces within 5 segments of it are drawn.
	/// FollowSelected updates it from the selected piece.
	/// </summary>
	public int currentSegment;
	/// <summary>
	/// Set only by Freeze. While set, FollowSelected keeps redrawing around the stored
	/// ReferencePoint and ViewAngle and stops updating currentSegment.
	/// </summary>
	private bool isFrozen;
	private Pen bluePen;
	private Pen redPen;
	private Pen greenPen;
	private Pen whitePen;
	private Pen blackPen;
	private Pen purplePen;
	/// <summary>
	/// DrawBoardCells draws the lane-0 edge of segment 0 with this 10 px pen and every other
	/// segment's lane-0 edge with the 3 px grayPen.
	/// </summary>
	private Pen thickRedPen;
	private Pen grayPen;
	/// <summary>
	/// Creates every list up front so the Add, Clear and loop calls elsewhere never meet a null
	/// list. handleCreated starts false, which selects the bitmap branches of OnInitialize and
	/// DrawLayer and makes DrawLegend return at once.
	/// </summary>
	public BoardView()
	{
		this.Messages = new List<string>();
		this.Icons = new List<BoardView.IconEntry>();
		this.Pieces = new List<BoardView.PieceState>();
		this.extraPieces = new List<BoardView.PieceState>();
		this.secondaryPieces = new List<BoardView.PieceState>();
		this.Labels = new List<CardBoardView.TextItem>();
		this.needsRedraw = false;
		this.handleCreated = false;
		this.Host = new RenderHost();
		this.bluePen = new Pen(System.Drawing.Color.Blue, 5f);
		this.redPen = new Pen(System.Drawing.Color.Red, 5f);
		this.greenPen = new Pen(System.Drawing.Color.Green, 5f);
		this.whitePen = new Pen(System.Drawing.Color.White, 3f);
		this.blackPen = new Pen(System.Drawing.Color.Black, 3f);
		this.purplePen = new Pen(System.Drawing.Color.Purple, 3f);
		this.thickRedPen = new Pen(System.Drawing.Color.Red, 10f);
		this.grayPen = new Pen(System.Drawing.Color.LightGray, 3f);
	}
	~BoardView()
	{
	}
	public override void OnHandleReady(Control control)
	{
		base.OnHandleReady(control);
	}
	public void Freeze()
	{
		this.isFrozen = true;
	}
	public void MarkDirty()
	{
		this.needsRedraw = true;
	}
	public void SetBoard(TrackBoard track)
	{
		this.board = track;
	}
	public void ClearLabels()
	{
		this.Labels.Clear();
	}
	/// <summary>
	/// Labels always use FontSize30; DrawLabels spaces them 40 px apart.
	/// </summary>
	public void AddLabel(string text, Brush brush)
	{
		CardBoardView.TextItem item = new CardBoardView.TextItem();
		item.Text = text;
		item.Brush = brush;
		item.Font = this.FontSize30;
		this.Labels.Add(item);
	}
	/// <summary>
	/// Indexes 1 to 10 map to a brush through GetBrush; any other value stores a null brush.
	/// </summary>
	public void AddLabelByColor(string text, int color)
	{
		this.AddLabel(text, this.GetBrush(color));
	}
	/// <summary>
	/// For each route, updates the piece with the same Id in Pieces or appends a new one, through
	/// SyncPiece.
	/// </summary>
	public void SyncPiecesFrom(List<Route> routes)
	{
		for (int i = 0; i < routes.Count; i++)
		{
			this.SyncPiece(routes[i].State);
		}
	}
	/// <summary>
	/// Rebuilds one piece from a status. History is shifted one slot toward the end before slot 0
	/// takes the new position, so with Unit 5 slot 4 gets slot 3's value, slot 3 gets slot 2's,
	/// down to slot 1 getting slot 0's, and the oldest value falls off. Items is rebuilt from
	/// scratch each call: one base icon, then overlays in a fixed order, and DrawLayer paints them
	/// in list order, so later ones land on top.
	/// </summary>
	public void UpdatePieceFromState(BoardView.PieceState piece, Status status)
	{
		for (int i = piece.History.Length - 1; i > 0; i--)
		{
			piece.History[i].CopyFrom(piece.History[i - 1]);
		}
		piece.Id = status.Id;
		piece.ColorIndex = status.ColorIndex;
		piece.Icon = status.Icon;
		piece.History[0].CopyFrom(status.Position);
		piece.History[0].Segment = status.Position.Segment;
		piece.Position.CopyFrom(status.Position);
		piece.Angle = status.Angle;
		piece.AngleOffset = status.AngleOffset;
		// Clearing first means overlays from an earlier status never survive into this one.
		piece.Items.Clear();
		piece.Hidden = status.Hidden;
		// Anchor hides the piece even when status.Hidden is false.
		if (status.HasEffect(CodeValues.Anchor))
		{
			piece.Hidden = true;
		}
		// Heading later decides which bitmap file OnInitialize loads for this piece on the GDI+
		// path.
		piece.Heading = status.Color;
		// Only one base icon is added. IsGhost is checked first and wins over Ghost and Held.
		if (status.IsGhost)
		{
			// Of the base icon variants, only the Ghost effect uses Style 1, which DrawLayer draws
			// as a faded copy plus the image moved 20 px up and left.
			piece.Items.Add(this.CreateDrawItem(this.FadeImage(this.GetIconImage(status.Icon), 100)));
		}
		else
		{
			if (status.HasEffect(CodeValues.Ghost))
			{
				piece.Items.Add(this.CreateDrawItem(this.GetIconImage(status.Icon), null, 1));
			}
			else
			{
				if (status.HasEffect(CodeValues.Held))
				{
					piece.Items.Add(this.CreateDrawItem(this.FadeImage(this.GetIconImage(status.Icon), 255)));
				}
				else
				{
					piece.Items.Add(this.CreateDrawItem(this.GetIconImage(status.Icon)));
				}
			}
		}
		// The overlay badges below are independent checks, so one status can add many of them.
		if (status.BoostCount > 0)
		{
			piece.Items.Add(this.CreateDrawItem(this.GetIconImage((IconKind)34)));
		}
		// PowerLevel 2 and 3 each add a different badge; every other level adds none.
		if (status.PowerLevel == 2)
		{
			piece.Items.Add(this.CreateDrawItem(this.GetIconImage((IconKind)36)));
		}
		if (status.PowerLevel == 3)
		{
			piece.Items.Add(this.CreateDrawItem(this.GetIconImage((IconKind)35)));
		}
		if (status.HasEffect(CodeValues.Blocked))
		{
			piece.Items.Add(this.CreateDrawItem(this.GetIconImage((IconKind)15)));
		}
		if (status.HasEffect(CodeValues.Heavy))
		{
			piece.Items.Add(this.CreateDrawItem(this.GetIconImage((IconKind)14)));
		}
		if (status.HasEffect(CodeValues.Stun))
		{
			piece.Items.Add(this.CreateDrawItem(this.GetIconImage((IconKind)31)));
		}
		// The three health badges add up: Health -25 passes the -10 and -20 tests and adds two
		// badges, and Health -35 adds all three. Health from -10 to 0 adds none.
		if (status.Health < 1)
		{
			if (status.Health < -10)
			{
				piece.Items.Add(this.CreateDrawItem(this.GetIconImage((IconKind)48)));
			}
			if (status.Health < -20)
			{
				piece.Items.Add(this.CreateDrawItem(this.GetIconImage((IconKind)49)));
			}
			if (status.Health < -30)
			{
				piece.Items.Add(this.CreateDrawItem(this.GetIconImage((IconKind)50)));
			}
		}
		if (status.Score < 0)
		{
			piece.Items.Add(this.CreateDrawItem(this.GetIconImage((IconKind)51)));
		}
		if (status.HasEffect(CodeValues.Shield))
		{
			piece.Items.Add(this.CreateDrawItem(this.GetIconImage((IconKind)33)));
		}
		if (status.HasEffect(CodeValues.Steal))
		{
			piece.Items.Add(this.CreateDrawItem(this.GetIconImage((IconKind)32)));
		}
		// Oil, Warp and Guard add pen items, which DrawLayer draws as an ellipse outline around
		// the piece's cell square, not as an image.
		if (status.HasEffect(CodeValues.Oil))
		{
			piece.Items.Add(this.CreateDrawItem(this.MediumBluePen));
		}
		if (status.HasEffect(CodeValues.Warp))
		{
			piece.Items.Add(this.CreateDrawItem(this.MediumRedPen));
		}
		if (status.HasEffect(CodeValues.Magnet))
		{
			piece.Items.Add(this.CreateDrawItem(this.GetIconImage((IconKind)29)));
		}
		if (status.HasEffect(CodeValues.Crash))
		{
			piece.Items.Add(this.CreateDrawItem(this.GetIconImage((IconKind)27)));
		}
		if (status.HasEffect(CodeValues.Pickup))
		{
			piece.Items.Add(this.CreateDrawItem(this.GetIconImage((IconKind)24)));
		}
		if (status.HasEffect(CodeValues.Guard))
		{
			piece.Items.Add(this.CreateDrawItem(this.MediumBlackPen));
		}
	}
	private BoardView.DrawItem CreateDrawItem(Image image)
	{
		return this.CreateDrawItem(image, null, 0);
	}
	private BoardView.DrawItem CreateDrawItem(Pen pen)
	{
		return this.CreateDrawItem(null, pen, 0);
	}
	private BoardView.DrawItem CreateDrawItem(int style)
	{
		return this.CreateDrawItem(null, null, style);
	}
	/// <summary>
	/// Every CreateDrawItem overload ends here; a DrawItem with a Pen is drawn as an outline,
	/// otherwise its Image is drawn.
	/// </summary>
	private BoardView.DrawItem CreateDrawItem(Image image, Pen pen, int style)
	{
		return new BoardView.DrawItem
		{
			Image = image,
			Pen = pen,
			Style = style
		};
	}
	/// <summary>
	/// Searches Pieces first, then secondaryPieces, by status.Id, so an id found in both lists
	/// returns the primary piece. Returns null when neither list has it.
	/// </summary>
	public BoardView.PieceState FindPieceState(BoardView.PieceState piece, Status status)
	{
		for (int i = 0; i < this.Pieces.Count; i++)
		{
			if (this.Pieces[i].Id == status.Id)
			{
				return this.Pieces[i];
			}
		}
		for (int i = 0; i < this.secondaryPieces.Count; i++)
		{
			if (this.secondaryPieces[i].Id == status.Id)
			{
				return this.secondaryPieces[i];
			}
		}
		return null;
	}
	/// <summary>
	/// Same loop as SyncPiecesFrom: each route's State updates or adds one piece.
	/// </summary>
	public void SyncPieces(List<Route> routes)
	{
		for (int i = 0; i < routes.Count; i++)
		{
			this.SyncPiece(routes[i].State);
		}
	}
	/// <summary>
	/// Updates the first piece with a matching Id in place or appends a new one, so ids in Pieces
	/// stay unique as long as this method is what fills the list.
	/// </summary>
	public void SyncPiece(Status status)
	{
		for (int i = 0; i < this.Pieces.Count; i++)
		{
			BoardView.PieceState piece = this.Pieces[i];
			if (status.Id == piece.Id)
			{
				this.UpdatePieceFromState(piece, status);
				return;
			}
		}
		BoardView.PieceState newPiece = new BoardView.PieceState();
		this.UpdatePieceFromState(newPiece, status);
		this.Pieces.Add(newPiece);
	}
	/// <summary>
	/// Lighter update for targets: it sets Speed, leaves Hidden as it was, does not shift History,
	/// and builds a single base icon item with no overlays.
	/// </summary>
	public void ApplyPieceData(BoardView.PieceState piece, Target target)
	{
		piece.Id = target.Id;
		piece.Icon = target.Icon;
		piece.Items.Clear();
		piece.Items.Add(this.CreateDrawItem(this.GetIconImage(target.Icon)));
		piece.Position.CopyFrom(target.Position);
		piece.Angle = target.Angle;
		piece.Speed = target.Speed;
		piece.AngleOffset = target.AngleOffset;
	}
	/// <summary>
	/// Same update-or-append rule as SyncPiece, applied to secondaryPieces.
	/// </summary>
	public void SyncSecondaryPiece(Target target)
	{
		for (int i = 0; i < this.secondaryPieces.Count; i++)
		{
			BoardView.PieceState piece = this.secondaryPieces[i];
			if (target.Id == piece.Id)
			{
				this.ApplyPieceData(piece, target);
				return;
			}
		}
		BoardView.PieceState newPiece = new BoardView.PieceState();
		this.ApplyPieceData(newPiece, target);
		this.secondaryPieces.Add(newPiece);
	}
	/// <summary>
	/// Layer 1 clears secondaryPieces; any other value clears Pieces.
	/// </summary>
	public void ClearPieces(int layer)
	{
		List<BoardView.PieceState> list = this.Pieces;
		if (layer == 1)
		{
			list = this.secondaryPieces;
		}
		list.Clear();
	}
	/// <summary>
	/// Removes only the first piece with the given id from the chosen list; an id that is not there
	/// changes nothing.
	/// </summary>
	public void RemovePiece(int layer, int id)
	{
		List<BoardView.PieceState> list = this.Pieces;
		if (layer == 1)
		{
			list = this.secondaryPieces;
		}
		for (int i = 0; i < list.Count; i++)
		{
			BoardView.PieceState piece = list[i];
			if (id == piece.Id)
			{
				list.RemoveAt(i);
				return;
			}
		}
	}
	/// <summary>
	/// Loads every image or model the views need. With handleCreated it sets the camera, loads a
	/// mesh per current piece and a few meshes, sprites and bitmaps, then returns before CellRadius
	/// is set. Otherwise it loads a recoloured bitmap per piece and the bitmap set, then sets
	/// CellRadius. Per-piece loads are keyed by the piece's Icon, so two pieces sharing an Icon
	/// share one entry and the later load replaces the earlier image.
	/// </summary>
	public override void OnInitialize()
	{
		new Route();
		if (this.handleCreated)
		{
			this.Host.SetCamera(0f, 5f, -10f, 0f, 0f, 0f);
			this.cameraY = 1f;
			this.cameraZ = -1f;
			for (int i = 0; i < this.Pieces.Count; i++)
			{
				// Model names are 1-based: the first piece gets number 1 appended, the second gets
				// 2.
				int number = i + 1;
				IconKind icon = this.Pieces[i].Icon;
				this.LoadModel(icon, StringTable.GetString(96625756) + number.ToString(), IconSource.Mesh);
			}
			this.LoadModel((IconKind)11, StringTable.GetString(96625834), IconSource.Mesh);
			this.LoadModel((IconKind)12, StringTable.GetString(96625840), IconSource.Mesh);
			this.LoadModel((IconKind)13, StringTable.GetString(96625794), IconSource.Sprite);
			this.LoadIcon((IconKind)16, StringTable.GetString(96625810));
			this.LoadIcon((IconKind)17, StringTable.GetString(96625302));
			this.LoadIcon((IconKind)18, StringTable.GetString(96625376));
			this.LoadIcon((IconKind)19, StringTable.GetString(96625820));
			this.LoadIcon((IconKind)20, StringTable.GetString(96625902));
			this.LoadModel((IconKind)37, StringTable.GetString(96625912), IconSource.Sprite);
			this.LoadModel((IconKind)38, StringTable.GetString(96625866), IconSource.Sprite);
			this.LoadModel((IconKind)39, StringTable.GetString(96625876), IconSource.Sprite);
			return;
		}
		for (int i = 0; i < this.Pieces.Count; i++)
		{
			IconKind icon = this.Pieces[i].Icon;
			string name = StringTable.GetString(96625922);
			// The Heading checks are separate ifs; a heading not listed keeps the default file
			// name.
			if (this.Pieces[i].Heading == Direction.White)
			{
				name = StringTable.GetString(96626470);
			}
			if (this.Pieces[i].Heading == Direction.Silver)
			{
				name = StringTable.GetString(96626486);
			}
			if (this.Pieces[i].Heading == Direction.Red)
			{
				name = StringTable.GetString(96625938);
			}
			if (this.Pieces[i].Heading == Direction.Purple)
			{
				name = StringTable.GetString(96625948);
			}
			if (this.Pieces[i].Heading == Direction.Black)
			{
				name = StringTable.GetString(96625994);
			}
			if (this.Pieces[i].Heading == Direction.Blue)
			{
				name = StringTable.GetString(96626043);
			}
			// Replaces Color.Blue in the bitmap with the piece's colour. GetColor returns Blue for
			// index 1 and for any unknown index, so those pieces keep the image's own colours.
			this.LoadIconRecolored(icon, name, System.Drawing.Color.Blue, this.GetColor(this.Pieces[i].ColorIndex));
		}
		this.LoadIcon((IconKind)11, StringTable.GetString(96625834));
		this.LoadIcon((IconKind)14, StringTable.GetString(96624671));
		this.LoadIcon((IconKind)15, StringTable.GetString(96624692));
		this.LoadIcon((IconKind)12, StringTable.GetString(96625840));
		this.LoadIcon((IconKind)13, StringTable.GetString(96625794));
		this.LoadIcon((IconKind)27, StringTable.GetString(96626432));
		this.LoadIcon((IconKind)28, StringTable.GetString(96624641));
		this.LoadIcon((IconKind)30, StringTable.GetString(96624852));
		this.LoadIcon((IconKind)29, StringTable.GetString(96626451));
		this.LoadIcon((IconKind)34, StringTable.GetString(96625076));
		this.LoadIcon((IconKind)31, StringTable.GetString(96624735));
		this.LoadIcon((IconKind)32, StringTable.GetString(96624892));
		this.LoadIcon((IconKind)33, StringTable.GetString(96626460));
		this.LoadIcon((IconKind)24, StringTable.GetString(96626536));
		this.LoadIcon((IconKind)16, StringTable.GetString(96625810));
		this.LoadIcon((IconKind)17, StringTable.GetString(96625302));
		this.LoadIcon((IconKind)18, StringTable.GetString(96625376));
		this.LoadIcon((IconKind)19, StringTable.GetString(96625820));
		this.LoadIcon((IconKind)20, StringTable.GetString(96625902));
		this.LoadIcon((IconKind)21, StringTable.GetString(96626112));
		this.LoadIcon((IconKind)23, StringTable.GetString(96625461));
		this.LoadIcon((IconKind)22, StringTable.GetString(96625411));
		this.LoadIcon((IconKind)25, StringTable.GetString(96626551));
		this.LoadIcon((IconKind)26, StringTable.GetString(96626497));
		this.LoadIcon((IconKind)37, StringTable.GetString(96626512));
		this.LoadIcon((IconKind)38, StringTable.GetString(96625912));
		this.LoadIcon((IconKind)39, StringTable.GetString(96625866));
		this.LoadIcon((IconKind)45, StringTable.GetString(96626085));
		this.LoadIcon((IconKind)46, StringTable.GetString(96626097));
		this.LoadIcon((IconKind)47, StringTable.GetString(96626594));
		this.LoadIcon((IconKind)48, StringTable.GetString(96626607));
		this.LoadIcon((IconKind)49, StringTable.GetString(96626617));
		this.LoadIcon((IconKind)50, StringTable.GetString(96626571));
		this.LoadIcon((IconKind)51, StringTable.GetString(96626581));
		this.LoadIcon((IconKind)35, StringTable.GetString(96626657));
		this.LoadIcon((IconKind)36, StringTable.GetString(96626669));
		// Needs board set through SetBoard and ScaledMain laid out; both are read here.
		int cellWidth = this.board.GetCellWidth(this.ScaledMain);
		// CellRadius is global and set only while it is 0, so the first board's cell width decides
		// it. With cellWidth 21 and Unit 5: 20 * 5 / 2 = 50.
		if (AppSettings.CellRadius == 0)
		{
			AppSettings.CellRadius = (cellWidth - 1) * Dimensions.Unit / 2;
		}
	}
	/// <summary>
	/// Joins basePath, a fixed separator string and the name. Returns string.Empty when no file
	/// exists there, and every loader checks for that and skips the load.
	/// </summary>
	private string ResolvePath(string name)
	{
		string path = this.basePath + StringTable.GetString(96626681) + name;
		if (!File.Exists(path))
		{
			path = string.Empty;
		}
		return path;
	}
	/// <summary>
	/// Read-and-reset: a second call returns false until DrawBoardCells sets the flag again.
	/// </summary>
	public bool ConsumeChanged()
	{
		bool result = this.isChanged;
		this.isChanged = false;
		return result;
	}
	private void LoadIcon(IconKind kind, string name)
	{
		Rectangle bounds = new Rectangle(0, 0, 0, 0);
		this.LoadIcon(kind, name, bounds);
	}
	private void LoadIconRecolored(IconKind kind, string name, System.Drawing.Color oldColor, System.Drawing.Color newColor)
	{
		Rectangle bounds = new Rectangle(0, 0, 0, 0);
		this.LoadIconRecolored(kind, name, bounds, oldColor, newColor);
	}
	/// <summary>
	/// A missing file returns before the lookup, so an existing entry for this kind keeps its old
	/// image. An existing entry is reused, so reloading replaces the image in place and no
	/// duplicate is added.
	/// </summary>
	private void LoadIcon(IconKind kind, string name, Rectangle bounds)
	{
		string path = this.ResolvePath(StringTable.GetString(96626625) + name + StringTable.GetString(96626642));
		if (path == string.Empty)
		{
			return;
		}
		BoardView.IconEntry entry = this.FindIconEntry(kind);
		if (entry == null)
		{
			entry = new BoardView.IconEntry();
			this.Icons.Add(entry);
		}
		entry.Kind = kind;
		entry.Source = IconSource.Bitmap;
		entry.Image = this.LoadImage(path, bounds, 0);
	}
	/// <summary>
	/// Same rule as LoadIcon: the entry is reused if present and left untouched when the file is
	/// missing; only the loading call differs.
	/// </summary>
	private void LoadIconRecolored(IconKind kind, string name, Rectangle bounds, System.Drawing.Color oldColor, System.Drawing.Color newColor)
	{
		BoardView.IconEntry entry = this.FindIconEntry(kind);
		string path = this.ResolvePath(StringTable.GetString(96626625) + name + StringTable.GetString(96626642));
		if (path == string.Empty)
		{
			return;
		}
		if (entry == null)
		{
			entry = new BoardView.IconEntry();
			this.Icons.Add(entry);
		}
		entry.Kind = kind;
		entry.Source = IconSource.Bitmap;
		entry.Image = this.LoadImageRecolored(path, bounds, 0, oldColor, newColor);
	}
	/// <summary>
	/// The IconKind value is passed on as the slot number.
	/// </summary>
	public void SetIconBounds(IconKind kind, Rectangle bounds)
	{
		this.SetSlotBounds((int)kind, bounds);
	}
	public void ClearPictures()
	{
		this.ResetSlots();
	}
	/// <summary>
	/// Always appends a new entry, even when the file is missing, in which case ModelId keeps the
	/// int default 0. Mesh and sprite names differ only in the suffix string; Image stays null for
	/// these entries.
	/// </summary>
	private void LoadModel(IconKind kind, string name, int source)
	{
		BoardView.IconEntry entry = new BoardView.IconEntry();
		entry.Kind = kind;
		entry.Source = source;
		if (source == IconSource.Mesh)
		{
			string path = this.ResolvePath(StringTable.GetString(96626649) + name + StringTable.GetString(96626217));
			if (path != string.Empty)
			{
				entry.ModelId = this.Host.LoadMesh(path);
			}
		}
		if (source == IconSource.Sprite)
		{
			string path = this.ResolvePath(StringTable.GetString(96626649) + name + StringTable.GetString(96626642));
			if (path != string.Empty)
			{
				entry.ModelId = this.Host.LoadSprite(path);
			}
		}
		this.Icons.Add(entry);
	}
	/// <summary>
	/// Returns null when no entry exists for the kind or when the first entry for it came from
	/// LoadModel; a null Image is stored in DrawItems without error here.
	/// </summary>
	private Image GetIconImage(IconKind kind)
	{
		for (int i = 0; i < this.Icons.Count; i++)
		{
			if (this.Icons[i].Kind == kind)
			{
				return this.Icons[i].Image;
			}
		}
		return null;
	}
	private BoardView.IconEntry FindIconEntry(IconKind kind)
	{
		for (int i = 0; i < this.Icons.Count; i++)
		{
			if (this.Icons[i].Kind == kind)
			{
				return this.Icons[i];
			}
		}
		return null;
	}
	/// <summary>
	/// Returns -1 only when no entry exists for the kind; an entry whose file was missing returns
	/// 0.
	/// </summary>
	private int GetModelId(IconKind kind)
	{
		for (int i = 0; i < this.Icons.Count; i++)
		{
			if (this.Icons[i].Kind == kind)
			{
				return this.Icons[i].ModelId;
			}
		}
		return -1;
	}
	/// <summary>
	/// Draws a full frame. The scene is redrawn only when ClearBackground succeeds. Cells go first,
	/// then secondary pieces, then Pieces on top. The side panel, text boxes and menus are drawn every time.
	/// </summary>
	public override bool RenderFrame()
	{
		// Returns false and draws nothing while layout has not finished; needsRedraw is left as it
		// is.
		if (!this.LayoutDone)
		{
			return false;
		}
		if (!base.RenderFrame())
		{
			return false;
		}
		if (this.ClearBackground())
		{
			this.DrawBoardCells(this.ZeroOriginRect(this.MainRegion));
			this.DrawSecondLayer(this.ZeroOriginRect(this.MainRegion));
			this.DrawFirstLayer(this.ZeroOriginRect(this.MainRegion));
			// FollowSelected runs after both piece layers are in SceneBuffer and sets
			// currentSegment, which the next frame's cell and layer passes use.
			this.FollowSelected(this.ZeroOriginRect(this.MainRegion));
		}
		this.DrawPanels(this.ScaledSide);
		this.DrawTextLines();
		this.DrawMainText();
		this.DrawFlashText();
		this.DrawCardSelection();
		this.DrawFirstSelection();
		this.PresentFrame();
		this.PresentHud();
		this.needsRedraw = false;
		return true;
	}
	/// <summary>
	/// The bounds argument is not read. A null or empty Messages list leaves the current text lines
	/// as they were.
	/// </summary>
	public void ShowMessages(Rectangle bounds)
	{
		if (this.Messages == null)
		{
			return;
		}
		if (this.Messages.Count == 0)
		{
			return;
		}
		this.SetTextLines(this.Messages);
	}
	/// <summary>
	/// Runs only on the Host path. EndScene and Present are called only when BeginScene succeeds.
	/// </summary>
	public void DrawLegend()
	{
		if (!this.handleCreated)
		{
			return;
		}
		if (this.Host.BeginScene(255, 255, 255))
		{
			this.Host.RenderModel(-1);
			this.Host.DrawText(StringTable.GetString(96626230), 0, 0, 10, System.Drawing.Color.Green.ToArgb());
			this.Host.DrawText(StringTable.GetString(96626182), 0, 50, 20, System.Drawing.Color.Purple.ToArgb());
			this.Host.DrawText(StringTable.GetString(96626188), 0, 100, 30, System.Drawing.Color.Aqua.ToArgb());
			this.Host.EndScene();
			this.Host.Present();
		}
	}
	public void DrawFirstLayer(Rectangle bounds)
	{
		this.DrawLayer(0, bounds);
	}
	public void DrawSecondLayer(Rectangle bounds)
	{
		this.DrawLayer(1, bounds);
	}
	/// <summary>
	/// Draws one piece list: layer 1 is secondaryPieces and any other value is Pieces. Only pieces
	/// within 5 segments of currentSegment are drawn. currentSegment is set by FollowSelected after the
	/// layers are drawn, so this window follows the previous frame's selected segment.
	/// </summary>
	public void DrawLayer(int layer, Rectangle bounds)
	{
		// Index of the oldest History slot; with Unit 5 it is 4, so a model's height comes from
		// the position four updates back.
		int lastIndex = Dimensions.Unit - 1;
		List<BoardView.PieceState> list = this.Pieces;
		if (layer == 1)
		{
			list = this.secondaryPieces;
		}
		for (int i = 0; i < list.Count; i++)
		{
			BoardView.PieceState piece = list[i];
			if (!piece.Hidden)
			{
				// The piece's segment is normalised before the span test and the cell lookup, so a
				// Segment past the end of the board still finds its cell.
				int segmentIndex = this.board.NormalizeIndex(piece.Position.Segment);
				if (this.board.GetShortestSpan(this.currentSegment, segmentIndex) <= 5)
				{
					System.Drawing.Point centre = this.board.GetCellCentre(segmentIndex, piece.Position.Across, piece.Position.Along);
					// A centre with either coordinate 0 is skipped. FollowSelected, by contrast,
					// gives up only when both coordinates are 0.
					if (centre.X != 0 && centre.Y != 0)
					{
						Cell cell = this.board.GetSegment(segmentIndex).Cells[piece.Position.Across, piece.Position.Along];
						// Square of side 2 * CellRadius around the cell centre: with CellRadius 50
						// and centre (300, 200) it is (250, 150, 100, 100).
						Rectangle rectangle = new Rectangle(centre.X - AppSettings.CellRadius, centre.Y - AppSettings.CellRadius, AppSettings.CellRadius * 2, AppSettings.CellRadius * 2);
						int angle = cell.Angle + piece.Angle + piece.AngleOffset;
						// Degrees to radians, 57.2958 degrees per radian: 90 gives about 1.5708.
						double radians = angle / 57.29577951308232;
						if (this.IsHandleCreated())
						{
							// The Host path uses pi minus the angle: 0 degrees becomes pi, and 90
							// degrees becomes about 1.5708.
							radians = -radians + System.Math.PI;
							int modelId = this.GetModelId(piece.Icon);
							// Board pixels are divided by WorldScale; the height comes from the
							// oldest History slot.
							this.Host.SetModelPosition(modelId, centre.X / this.WorldScale, piece.History[lastIndex].Layer / this.WorldScale, centre.Y / this.WorldScale);
							this.Host.SetModelRotation(modelId, (float)radians);
							this.Host.RenderModel(modelId);
						}
						else
						{
							System.Drawing.Point[] corners = null;
							// Corners are computed only for a non-zero angle; at angle 0 the plain
							// rectangle is used. The three points are the square's top-left,
							// top-right and bottom-left corners turned about its centre: with cos
							// 1 and sin 0 they come out as (left, top), (right, top) and (left,
							// bottom).
							if (angle != 0)
							{
								// Width / 2 is integer division before the float conversion, so an
								// odd width loses half a pixel.
								float halfWidth = rectangle.Width / 2;
								float halfHeight = rectangle.Height / 2;
								float centreX = rectangle.Left + rectangle.Width / 2;
								float centreY = rectangle.Top + rectangle.Height / 2;
								float cos = (float)System.Math.Cos(radians);
								float sin = (float)System.Math.Sin(radians);
								corners = new System.Drawing.Point[]
								{
									new System.Drawing.Point((int)(-cos * halfWidth + sin * halfHeight + centreX), (int)(-sin * halfWidth - cos * halfHeight + centreY)),
									new System.Drawing.Point((int)(cos * halfWidth + sin * halfHeight + centreX), (int)(sin * halfWidth - cos * halfHeight + centreY)),
									new System.Drawing.Point((int)(-cos * halfWidth - sin * halfHeight + centreX), (int)(-sin * halfWidth + cos * halfHeight + centreY))
								};
							}
							// Items are drawn in list order, so the base icon is at the bottom.
							// Pen items draw an unrotated ellipse even when the piece is turned.
							foreach (BoardView.DrawItem current in piece.Items)
							{
								if (current.Pen != null)
								{
									this.SceneBuffer.Graphics.DrawEllipse(current.Pen, rectangle);
								}
								else
								{
									Image image = current.Image;
									if (angle == 0)
									{
										if (current.Style == 1)
										{
											Image shadow = this.FadeImage(image, -255);
											this.DrawPicture(shadow, rectangle);
											// The 20 px shift is applied to rectangle itself, so
											// every item after a Style 1 item in this piece's list
											// is drawn at the shifted place too.
											rectangle.Offset(-20, -20);
										}
										this.DrawPicture(image, rectangle);
									}
									else
									{
										if (current.Style == 1)
										{
											Image shadow = this.FadeImage(image, -255);
											this.DrawPictureWarped(shadow, corners);
											for (int j = 0; j < corners.Length; j++)
											{
												// Same as the unrotated case: the shifted corners
												// stay shifted for the piece's remaining items.
												corners[j].Offset(-20, -20);
											}
										}
										this.DrawPictureWarped(image, corners);
									}
								}
							}
						}
					}
				}
			}
		}
	}
	/// <summary>
	/// Finds the selected piece (the last match in Pieces), turns ViewAngle toward its heading and
	/// sets ReferencePoint to its cell centre before drawing the rotated scene. With no match, a
	/// negative segment or a (0, 0) centre it returns without calling DrawRotatedScene. While
	/// frozen, it skips all of this and draws with the stored values.
	/// </summary>
	public void FollowSelected(Rectangle bounds)
	{
		BoardView.PieceState selected = null;
		if (!this.isFrozen)
		{
			for (int i = 0; i < this.Pieces.Count; i++)
			{
				if (this.Pieces[i].Id == this.selectedId)
				{
					selected = this.Pieces[i];
				}
			}
			if (selected == null)
			{
				return;
			}
			if (selected.Position.Segment < 0)
			{
				return;
			}
			System.Drawing.Point centre = this.board.GetCellCentre(selected.Position.Segment, selected.Position.Across, selected.Position.Along);
			if (centre.X == 0 && centre.Y == 0)
			{
				return;
			}
			Cell cell = this.board.GetSegment(selected.Position.Segment).Cells[selected.Position.Across, selected.Position.Along];
			this.currentSegment = selected.Position.Segment;
			int targetAngle = cell.Angle + selected.Angle;
			// The view angle moves up to 2 degrees per frame toward the target instead of jumping.
			// Turning from 0 to 90 takes 45 frames.
			if (targetAngle > this.ViewAngle)
			{
				this.ViewAngle += System.Math.Min(2, targetAngle - this.ViewAngle);
			}
			else
			{
				if (targetAngle < this.ViewAngle)
				{
					this.ViewAngle -= System.Math.Min(2, this.ViewAngle - targetAngle);
				}
			}
			this.ReferencePoint.X = centre.X;
			this.ReferencePoint.Y = centre.Y;
		}
		this.DrawRotatedScene(bounds, this.ReferencePoint.X, this.ReferencePoint.Y, this.ViewAngle, 1f);
	}
	/// <summary>
	/// Fills the cell polygons of every segment within 5 of currentSegment into SceneBuffer.
	/// Segment indexes go through WrapIndex; for board Kind 0 the loop stops as soon as wrapping
	/// returns an index smaller than i. For any segment outside the window, if the segment 5 ahead
	/// of currentSegment is not LaidOut, isChanged is set for ConsumeChanged to report.
	/// </summary>
	public void DrawBoardCells(Rectangle bounds)
	{
		int yOffset = 0;
		this.board.RenderTrack(bounds);
		for (int i = 0; i < this.board.Segments.Count; i++)
		{
			int segmentIndex = this.board.WrapIndex(i);
			if (this.board.Kind == 0 && segmentIndex < i)
			{
				break;
			}
			if (!this.board.IsWithinRadius(segmentIndex, this.currentSegment, 5))
			{
				if (!this.board.GetSegmentWrapped(this.currentSegment + 5).LaidOut)
				{
					this.isChanged = true;
				}
			}
			else
			{
				ItemRecord segment = this.board.Segments[segmentIndex];
				int rowCount = this.board.GetRowCount(segmentIndex);
				Session surface = segment.Info.Tile;
				for (int row = 0; row < rowCount; row++)
				{
					// Lanes run from Dimensions.Large - 1 down to 0, so lane 0 is drawn last in
					// each row and its edge line lands over its neighbours.
					for (int lane = Dimensions.Large - 1; lane > -1; lane--)
					{
						CellState state = segment.Cells[row, lane].State;
						if (state != CellState.Blocked)
						{
							int count = segment.Cells[row, lane].Corners.Length;
							System.Drawing.Point[] polygon = new System.Drawing.Point[count];
							for (int p = 0; p < count; p++)
							{
								polygon[p] = default(System.Drawing.Point);
								polygon[p].X = segment.Cells[row, lane].Corners[p].X;
								polygon[p].Y = segment.Cells[row, lane].Corners[p].Y + yOffset;
							}
							// A Hazard cell is gray whatever the segment surface; other cells take
							// their colour from the segment's tile. Blocked cells are not drawn at
							// all.
							if (state == CellState.Hazard)
							{
								this.SceneBuffer.Graphics.FillPolygon(Brushes.Gray, polygon);
							}
							else
							{
								if (surface == Session.Ice)
								{
									this.SceneBuffer.Graphics.FillPolygon(Brushes.Aqua, polygon);
								}
								else
								{
									if (surface == Session.Sand)
									{
										this.SceneBuffer.Graphics.FillPolygon(Brushes.Brown, polygon);
									}
									else
									{
										if (surface == Session.Spring)
										{
											this.SceneBuffer.Graphics.FillPolygon(Brushes.LightBlue, polygon);
										}
										else
										{
											if (surface == Session.Water)
											{
												this.SceneBuffer.Graphics.FillPolygon(Brushes.Blue, polygon);
											}
											else
											{
												if (surface == Session.Item)
												{
													this.SceneBuffer.Graphics.FillPolygon(Brushes.YellowGreen, polygon);
												}
												else
												{
													if (surface == Session.Mud)
													{
														this.SceneBuffer.Graphics.FillPolygon(Brushes.DarkViolet, polygon);
													}
													else
													{
														if (surface == Session.Warp)
														{
															this.SceneBuffer.Graphics.FillPolygon(Brushes.Magenta, polygon);
														}
														else
														{
															if (surface == Session.Bump)
															{
																this.SceneBuffer.Graphics.FillPolygon(Brushes.LightGray, polygon);
															}
															else
															{
																if (surface == Session.Goal)
																{
																	// Goal cells form a checkerboard by the parity of
																	// row + lane: row 0 lane 0 is red, row 0 lane 1 is
																	// white.
																	if ((row + lane) % 2 == 0)
																	{
																		this.SceneBuffer.Graphics.FillPolygon(Brushes.Red, polygon);
																	}
																	else
																	{
																		this.SceneBuffer.Graphics.FillPolygon(Brushes.White, polygon);
																	}
																}
																else
																{
																	this.SceneBuffer.Graphics.FillPolygon(Brushes.Snow, polygon);
																}
															}
														}
													}
												}
											}
										}
									}
								}
							}
							// Marker 1 repaints the whole cell yellow over its surface colour.
							if (segment.Cells[row, lane].Marker == 1)
							{
								this.SceneBuffer.Graphics.FillPolygon(Brushes.Yellow, polygon);
							}
							// Lane 0 gets a line from corner 0 to corner 1.
							if (lane == 0)
							{
								Pen pen = this.grayPen;
								if (segmentIndex == 0)
								{
									pen = this.thickRedPen;
								}
								this.SceneBuffer.Graphics.DrawLine(pen, this.ToPointF(polygon[0]), this.ToPointF(polygon[1]));
							}
						}
					}
				}
			}
		}
	}
	/// <summary>
	/// Splits the side panel into quarters. With height 400: labels from the top, background at 100
	/// to 200, minimap at 200 to 380 and progress bar at 380 to 400. Labels are not clipped and can
	/// run into the background quarter.
	/// </summary>
	public void DrawPanels(Rectangle bounds)
	{
		int quarter = bounds.Height / 4;
		int top = bounds.Top;
		this.HudBuffer.Graphics.FillRectangle(this.FillBrush, bounds);
		this.DrawLabels(bounds);
		Rectangle backgroundBounds = new Rectangle(bounds.Left, top + quarter, bounds.Width, quarter);
		this.DrawBackground(backgroundBounds);
		Rectangle minimapBounds = new Rectangle(bounds.Left, top + quarter * 2, bounds.Width, quarter * 2 - 20);
		this.DrawMinimap(minimapBounds);
		Rectangle progressBounds = new Rectangle(bounds.Left, top + quarter * 4 - 20, bounds.Width, 20);
		this.DrawProgressBar(progressBounds);
	}
	public void DrawLabels(Rectangle bounds)
	{
		int y = bounds.Top + 10;
		for (int i = 0; i < this.Labels.Count; i++)
		{
			CardBoardView.TextItem item = this.Labels[i];
			Brush brush = item.Brush;
			// White brushes are drawn as gray here; other brushes are used as given.
			if (brush == Brushes.White)
			{
				brush = Brushes.Gray;
			}
			this.HudBuffer.Graphics.DrawString(item.Text, item.Font, brush, bounds.Left + 5, y);
			y += 40;
		}
	}
	/// <summary>
	/// Clears the background first, so a kind with no entry leaves no background. Otherwise it
	/// takes the first matching entry's Image, which is null for LoadModel entries.
	/// </summary>
	public void SetBackgroundIcon(IconKind kind)
	{
		this.backgroundImage = null;
		for (int i = 0; i < this.Icons.Count; i++)
		{
			if (kind == this.Icons[i].Kind)
			{
				this.backgroundImage = this.Icons[i].Image;
				return;
			}
		}
	}
	public void DrawBackground(Rectangle bounds)
	{
		if (this.backgroundImage == null)
		{
			return;
		}
		this.HudBuffer.Graphics.DrawImage(this.backgroundImage, bounds);
	}
	/// <summary>
	/// Draws the course outline from the segment grid positions, scaled by one factor for both axes
	/// so the shape is not stretched, with a dot per visible primary piece. Example: bounds 200 x
	/// 60 and X 0..3, Y 0..1 give scaleX 200 / 4 = 50 and scaleY 60 / 2 = 30, so both use 30. Every
	/// point is moved 10 px in from the bounds' top-left.
	/// </summary>
	public void DrawMinimap(Rectangle bounds)
	{
		int minX = 999999;
		int maxX = 0;
		int minY = 999999;
		int maxY = 0;
		int scaleX = 0;
		int scaleY = 0;
		int[] pieceX = new int[this.Pieces.Count];
		int[] pieceY = new int[this.Pieces.Count];
		this.HudBuffer.Graphics.FillRectangle(this.AltFillBrush, bounds);
		for (int i = 0; i < this.board.GetSegmentInfos().Count; i++)
		{
			SegmentInfo info = this.board.GetSegmentInfos()[i];
			if (minX > info.X)
			{
				minX = info.X;
			}
			if (maxX < info.X)
			{
				maxX = info.X;
			}
			if (minY > info.Y)
			{
				minY = info.Y;
			}
			if (maxY < info.Y)
			{
				maxY = info.Y;
			}
		}
		// The +1 gives the last grid cell its own span and keeps a one-cell-wide course from
		// dividing by zero. For X 0..3 in a 200 px width, the span is 4, giving 50 px per
		// cell.
		maxX++;
		maxY++;
		scaleX = bounds.Width / (maxX - minX);
		scaleY = bounds.Height / (maxY - minY);
		if (scaleX < scaleY)
		{
			scaleY = scaleX;
		}
		else
		{
			scaleX = scaleY;
		}
		System.Drawing.Point[] points = null;
		// With laps, one extra point is reserved so the outline can close back at the first
		// segment.
		if (this.board.Settings.LapCount == 0)
		{
			points = new System.Drawing.Point[this.board.GetSegmentInfos().Count];
		}
		else
		{
			points = new System.Drawing.Point[this.board.GetSegmentInfos().Count + 1];
		}
		for (int j = 0; j < this.board.GetSegmentInfos().Count; j++)
		{
			SegmentInfo info = this.board.GetSegmentInfos()[j];
			int offsetX = (info.X - minX) * scaleX;
			int offsetY = (info.Y - minY) * scaleY;
			// Same offset as offsetX and offsetY, plus the bounds origin and the 10 px inset.
			points[j].X = bounds.Left + (info.X - minX) * scaleX + 10;
			points[j].Y = bounds.Top + (info.Y - minY) * scaleY + 10;
			for (int k = 0; k < this.Pieces.Count; k++)
			{
				// Matches the raw Position.Segment against the minimap index, so a segment number
				// outside the list gets no match.
				if (j == this.Pieces[k].Position.Segment)
				{
					// Piece k is offset by k*2 px so racers on the same segment do not cover each
					// other. A piece whose segment matches no minimap entry keeps offset 0,0.
					pieceX[k] = offsetX + k * 2;
					pieceY[k] = offsetY + k * 2;
				}
			}
		}
		// Lapped courses are drawn as a closed polygon; courses without laps as a line through the
		// segments in order.
		if (this.board.Settings.LapCount > 0)
		{
			int last = this.board.GetSegmentInfos().Count;
			points[last].X = points[0].X;
			points[last].Y = points[0].Y;
			this.HudBuffer.Graphics.DrawPolygon(this.ThinPlumPen, points);
		}
		else
		{
			for (int l = 0; l < points.Length - 1; l++)
			{
				this.HudBuffer.Graphics.DrawLine(this.ThinPlumPen, points[l], points[l + 1]);
			}
		}
		// 2 x 2 px red box at the first segment's point.
		Rectangle startBox = new Rectangle(points[0].X, points[0].Y, 2, 2);
		this.HudBuffer.Graphics.DrawRectangle(this.MediumRedPen, startBox);
		for (int m = 0; m < this.Pieces.Count; m++)
		{
			BoardView.PieceState piece = this.Pieces[m];
			if (!piece.Hidden)
			{
				Brush brush = this.GetBrush(piece.ColorIndex);
				// 10 px dot centred on the piece's point: +10 is the shared inset and -5 is half
				// the dot size.
				this.HudBuffer.Graphics.FillEllipse(brush, bounds.Left + pieceX[m] + 10 - 5, bounds.Top + pieceY[m] + 10 - 5, 10, 10);
			}
		}
	}
	/// <summary>
	/// Outer bar is inset 2 px on each side. The fill starts 4 px in plus 10 px more, leaving room
	/// for the caption at the left. With width 200, value 50 and max 100 the fill is 200 * 50 / 100
	/// - 8 - 10 = 82 px wide. The multiplication happens before the integer division.
	/// </summary>
	public void DrawProgressBar(Rectangle bounds)
	{
		int marginX = 2;
		int marginY = 2;
		Rectangle bar = new Rectangle(marginX + bounds.X, marginY + bounds.Y, bounds.Width - marginX * 2, bounds.Height - marginY * 2);
		this.HudBuffer.Graphics.FillRectangle(this.MarkerBrushA, bar);
		if (this.progressMax > 0)
		{
			bar = new Rectangle(marginX * 2 + bounds.X + 10, marginY * 2 + bounds.Y, bounds.Width * this.progressValue / this.progressMax - marginX * 4 - 10, bounds.Height - marginY * 4);
			this.HudBuffer.Graphics.DrawString(StringTable.GetString(96626203), this.FontSize10, this.MarkerBrushB, bounds.Left + 2f, (float)(marginY * 2) + bounds.Y);
			this.HudBuffer.Graphics.FillRectangle(this.MarkerBrushB, bar);
		}
	}
	public void AddMessage(string message)
	{
		this.Messages.Add(message);
	}
	public void ClearMessages()
	{
		this.Messages.Clear();
	}
	/// <summary>
	/// Whether two cars' squares on the board overlap.
	/// </summary>
	public bool Overlaps(Rectangle first, Rectangle second)
	{
		return first.IntersectsWith(second);
	}
	/// <summary>
	/// Kinds with no entry give id -1, which is passed to Host.IsColliding as it is.
	/// </summary>
	public bool AreIconsColliding(IconKind first, IconKind second)
	{
		int firstId = this.GetModelId(first);
		int secondId = this.GetModelId(second);
		return this.Host.IsColliding(firstId, secondId);
	}
	/// <summary>
	/// Indexes 1 to 10 map to brushes; any other value returns null. GetColor and GetPen use the
	/// same numbering.
	/// </summary>
	public Brush GetBrush(int color)
	{
		Brush result = null;
		if (color == 1)
		{
			result = Brushes.Blue;
		}
		if (color == 2)
		{
			result = Brushes.Red;
		}
		if (color == 3)
		{
			result = Brushes.Yellow;
		}
		if (color == 4)
		{
			result = Brushes.Green;
		}
		if (color == 5)
		{
			result = Brushes.Purple;
		}
		if (color == 6)
		{
			result = Brushes.Orange;
		}
		if (color == 7)
		{
			result = Brushes.SkyBlue;
		}
		if (color == 8)
		{
			result = Brushes.Pink;
		}
		if (color == 9)
		{
			result = Brushes.Black;
		}
		if (color == 10)
		{
			result = Brushes.White;
		}
		return result;
	}
	public System.Drawing.Color GetColor(int color)
	{
		// Unlike GetBrush and GetPen, an unknown index returns Blue here, never a null-like value.
		System.Drawing.Color result = System.Drawing.Color.Blue;
		if (color == 1)
		{
			result = System.Drawing.Color.Blue;
		}
		if (color == 2)
		{
			result = System.Drawing.Color.Red;
		}
		if (color == 3)
		{
			result = System.Drawing.Color.Yellow;
		}
		if (color == 4)
		{
			result = System.Drawing.Color.Green;
		}
		if (color == 5)
		{
			result = System.Drawing.Color.Purple;
		}
		if (color == 6)
		{
			result = System.Drawing.Color.Orange;
		}
		if (color == 7)
		{
			result = System.Drawing.Color.SkyBlue;
		}
		if (color == 8)
		{
			result = System.Drawing.Color.Pink;
		}
		if (color == 9)
		{
			result = System.Drawing.Color.Black;
		}
		if (color == 10)
		{
			result = System.Drawing.Color.White;
		}
		return result;
	}
	public Pen GetPen(int color)
	{
		Pen result = null;
		if (color == 1)
		{
			result = Pens.Blue;
		}
		if (color == 2)
		{
			result = Pens.Red;
		}
		if (color == 3)
		{
			result = Pens.Yellow;
		}
		if (color == 4)
		{
			result = Pens.Green;
		}
		if (color == 5)
		{
			result = Pens.Purple;
		}
		if (color == 6)
		{
			result = Pens.Orange;
		}
		if (color == 7)
		{
			result = Pens.SkyBlue;
		}
		if (color == 8)
		{
			result = Pens.Pink;
		}
		if (color == 9)
		{
			result = Pens.Black;
		}
		if (color == 10)
		{
			result = Pens.White;
		}
		return result;
	}
	public void ShowIcon(int slot, IconKind kind)
	{
		this.ShowIcon(slot, kind, 0);
	}
	/// <summary>
	/// Chooses a rectangle within ScaledMain by slot code and shows the icon there for the given
	/// seconds. With ScaledMain at (0, 0, 1000, 600): Idle gives (100, 60, 800, 480), Running gives
	/// (0, 0, 500, 300), Cancelled gives (250, 150, 500, 300) and Pending gives (333, 200, 334,
	/// 200). If codes share a value the later block wins; a slot matching none passes
	/// Rectangle.Empty. The image comes from GetIconImage and can be null.
	/// </summary>
	public void ShowIcon(int slot, IconKind kind, int seconds)
	{
		Rectangle rect = Rectangle.Empty;
		int tenthWidth = this.ScaledMain.Width / 10;
		int thirdWidth = this.ScaledMain.Width / 3;
		int halfWidth = this.ScaledMain.Width / 2;
		int tenthHeight = this.ScaledMain.Height / 10;
		int thirdHeight = this.ScaledMain.Height / 3;
		int halfHeight = this.ScaledMain.Height / 2;
		if (slot == StatusCodes.Idle)
		{
			rect = new Rectangle(this.ScaledMain.Left + tenthWidth, this.ScaledMain.Top + tenthHeight, this.ScaledMain.Width - tenthWidth * 2, this.ScaledMain.Height - tenthHeight * 2);
		}
		if (slot == StatusCodes.Running)
		{
			rect = new Rectangle(this.ScaledMain.Left, this.ScaledMain.Top, this.ScaledMain.Width - halfWidth, this.ScaledMain.Height - halfHeight);
		}
		if (slot == StatusCodes.Paused)
		{
			rect = new Rectangle(this.ScaledMain.Left, this.ScaledMain.Top + halfHeight, this.ScaledMain.Width - halfWidth, this.ScaledMain.Height - halfHeight);
		}
		if (slot == StatusCodes.Stopped)
		{
			rect = new Rectangle(this.ScaledMain.Left + halfWidth, this.ScaledMain.Top, this.ScaledMain.Width - halfWidth, this.ScaledMain.Height - halfHeight);
		}
		if (slot == StatusCodes.Failed)
		{
			rect = new Rectangle(this.ScaledMain.Left + halfWidth, this.ScaledMain.Top + halfHeight, this.ScaledMain.Width - halfWidth, this.ScaledMain.Height - halfHeight);
		}
		if (slot == StatusCodes.Cancelled)
		{
			rect = new Rectangle(this.ScaledMain.Left + halfWidth / 2, this.ScaledMain.Top + halfHeight / 2, this.ScaledMain.Width - halfWidth, this.ScaledMain.Height - halfHeight);
		}
		if (slot == StatusCodes.Pending)
		{
			rect = new Rectangle(this.ScaledMain.Left + thirdWidth, this.ScaledMain.Top + thirdHeight, this.ScaledMain.Width - thirdWidth * 2, this.ScaledMain.Height - thirdHeight * 2);
		}
		if (slot == StatusCodes.Queued)
		{
			rect = new Rectangle(this.ScaledMain.Left, this.ScaledMain.Top, this.ScaledMain.Width - thirdWidth, this.ScaledMain.Height - thirdHeight);
		}
		if (slot == StatusCodes.Retrying)
		{
			rect = new Rectangle(this.ScaledMain.Left, this.ScaledMain.Top + thirdHeight, this.ScaledMain.Width - thirdWidth, this.ScaledMain.Height - thirdHeight);
		}
		if (slot == StatusCodes.Waiting)
		{
			rect = new Rectangle(this.ScaledMain.Left + thirdWidth, this.ScaledMain.Top, this.ScaledMain.Width - thirdWidth, this.ScaledMain.Height - thirdHeight);
		}
		if (slot == StatusCodes.Blocked)
		{
			rect = new Rectangle(this.ScaledMain.Left + thirdWidth, this.ScaledMain.Top + thirdHeight, this.ScaledMain.Width - thirdWidth, this.ScaledMain.Height - thirdHeight);
		}
		if (slot == StatusCodes.Skipped)
		{
			rect = new Rectangle(this.ScaledMain.Left + thirdWidth / 2, this.ScaledMain.Top + thirdHeight / 2, this.ScaledMain.Width - thirdWidth, this.ScaledMain.Height - thirdHeight);
		}
		this.ShowImageOverlay(slot, this.GetIconImage(kind), rect, seconds);
	}
	public void ShowIconInRect(int slot, IconKind kind, Rectangle bounds)
	{
		this.ShowImageOverlay(slot, this.GetIconImage(kind), bounds, 0);
	}
	public void ShowIconInRect(int slot, IconKind kind, Rectangle bounds, int seconds)
	{
		this.ShowImageOverlay(slot, this.GetIconImage(kind), bounds, seconds);
	}
	public void ShowText(int slot, string text)
	{
		this.ShowText(slot, text, 0);
	}
	/// <summary>
	/// Archived text is red at size 30 near the centre. Exported text is blue at size 20 at the top
	/// left, and Imported text is blue at size 20 one tenth of the height above the bottom. Any
	/// other slot gets red text at (0, 0) with size 0.
	/// </summary>
	public void ShowText(int slot, string text, int seconds)
	{
		int color = 2;
		int left = 0;
		int top = 0;
		int size = 0;
		if (slot == StatusCodes.Archived)
		{
			// text.Length / 2 is integer division: a 7-character text gives 3 * 30 = 90 px left of
			// the centre.
			left = this.ScaledMain.Left + this.ScaledMain.Width / 2 - text.Length / 2 * 30;
			top = this.ScaledMain.Top + this.ScaledMain.Height / 2 - 30;
			size = 30;
		}
		if (slot == StatusCodes.Exported)
		{
			color = 1;
			left = this.ScaledMain.Left + 10;
			top = this.ScaledMain.Top + 10;
			size = 20;
		}
		if (slot == StatusCodes.Imported)
		{
			color = 1;
			left = this.ScaledMain.Left + 10;
			top = this.ScaledMain.Bottom - this.ScaledMain.Height / 10;
			size = 20;
		}
		this.ShowTextAtPoint(slot, text, color, left, top, size, seconds);
	}
	/// <summary>
	/// Same as the seven-argument form with seconds 0; the colour index goes through GetBrush, so
	/// unknown indexes give a null brush.
	/// </summary>
	public void ShowTextAtPoint(int slot, string text, int color, int left, int top, int size)
	{
		this.ShowTextOverlay(slot, text, this.GetBrush(color), left, top, size, 0);
	}
	public void ShowTextAtPoint(int slot, string text, int color, int left, int top, int size, int seconds)
	{
		this.ShowTextOverlay(slot, text, this.GetBrush(color), left, top, size, seconds);
	}
	/// <summary>
	/// Source records whether the entry holds a bitmap in Image or a Host model id in ModelId;
	/// LoadIcon fills Image and LoadModel fills ModelId.
	/// </summary>
	public sealed class IconEntry
	{
		public IconKind Kind;
		public Image Image;
		public int Source;
		public int ModelId;
	}
	/// <summary>
	/// History holds Dimensions.Unit positions, newest first; every slot is created here so
	/// CopyFrom in UpdatePieceFromState always has a Location to write into.
	/// </summary>
	public sealed class PieceState
	{
		public int Id;
		public int ColorIndex;
		public IconKind Icon;
		public bool Hidden;
		public Direction Heading;
		public List<BoardView.DrawItem> Items;
		public Location Position;
		public Location[] History;
		public int Angle;
		public int Speed;
		public int AngleOffset;
		public PieceState()
		{
			this.Position = new Location();
			this.History = new Location[Dimensions.Unit];
			for (int i = 0; i < Dimensions.Unit; i++)
			{
				this.History[i] = new Location();
			}
			this.Items = new List<BoardView.DrawItem>();
		}
	}
	/// <summary>
	/// A non-null Pen makes DrawLayer draw an outline and ignore Image; Style 1 adds the faded
	/// shadow copy and the 20 px shift.
	/// </summary>
	public sealed class DrawItem
	{
		public Image Image;
		public Pen Pen;
		public int Style;
	}
}
