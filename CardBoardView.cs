/*
 * Holds the drawing state for a card game's screen and draws it with System.Drawing. Scene content
 * goes to SceneBuffer, which sits on ScreenPanel, or to RenderHost once a window handle is
 * attached. The HUD goes to HudBuffer, which holds the bottom text, the timed top text, the text
 * lines and the card menus. InitializeLayout must run first, because it sets the regions,
 * allocates both buffers and sets LayoutDone, which most draw methods check. Menu screens are kept
 * in an array indexed by 選択画面 value, and a stack of those indexes decides which screen input
 * methods act on. Timed overlays are turned into text and image item lists on each scene frame.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Runtime.Remoting;

class CardBoardView {
	/// <summary>
	/// Pens come in three widths: Thin is 5, Medium is 10 and Thick is 20. They are created in the
	/// constructor and disposed in the finalizer.
	/// </summary>
	public Pen ThinPlumPen = null;
	public Pen ThinWhitePen = null;
	public Pen ThinBluePen = null;
	public Pen ThinRedPen = null;
	public Pen ThinYellowPen = null;
	public Pen ThinBlackPen = null;
	public Pen MediumPlumPen = null;
	public Pen MediumWhitePen = null;
	public Pen MediumBluePen = null;
	public Pen MediumRedPen = null;
	public Pen MediumYellowPen = null;
	public Pen MediumBlackPen = null;
	public Pen ThickPlumPen = null;
	public Pen ThickWhitePen = null;
	public Pen ThickBluePen = null;
	public Pen ThickRedPen = null;
	public Pen ThickYellowPen = null;
	public Pen ThickBlackPen = null;

	//フォント
	public BufferedGraphicsContext BufferContext = null;
	public Font FontSize50 = null;
	public Font FontSize200 = null;
	public Font FontSize20 = null;
	public Font FontSize10 = null;
	public Font FontSize30 = null;
	public Font FontSize100 = null;
	/// <summary>
	/// Cache of fonts of any size, filled by GetFont. The first free slot takes the next new size,
	/// and once all 20 slots are full, uncached sizes get a fresh font each call.
	/// </summary>
	public Font[] FontCache = new Font[20];

	//塗りつぶしよう
	public SolidBrush TextBrush = null;
	public SolidBrush SecondaryBrush = null;
	public SolidBrush TertiaryBrush = null;
	public SolidBrush HighlightBrush = null;
	public SolidBrush LightBrush = null;

	public Color BackgroundColor;

	#region 文字処理
	public Brush FillBrush;
	public Brush AltFillBrush;
	public Brush ThirdFillBrush;
	public Brush FourthFillBrush;
	public Brush MarkerBrushA;
	public Brush MarkerBrushB;
	#endregion

	public bool LayoutDone = false;
	/// <summary>
	/// Card image slots keyed by SlotEntry.Id. Entries are read, changed and written back by index,
	/// which is what keeps a changed Bounds in the list.
	/// </summary>
	private List<SlotEntry> slots = null;
	/// <summary>
	/// Picked ids without duplicates; AddPickedId skips ids already present.
	/// </summary>
	private List<int> pickedIds = null;
	private string mainText;
	private string flashText;
	/// <summary>
	/// TickCount in milliseconds after which the flash text stops being drawn; 0 means no flash
	/// text has been set.
	/// </summary>
	private int flashExpire;
	private string statusText;
	/// <summary>
	/// May be the very list passed to SetTextLines, so clearing it here also clears the caller's
	/// list.
	/// </summary>
	private List<string> textLines;
	public bool PaintPaused = false;

	public Control ScreenPanel = null;
	/// <summary>
	/// Regions measured at layout time. The Scaled* rectangles below are these multiplied by ScaleX
	/// and ScaleY in ApplyLayout.
	/// </summary>
	public Rectangle BottomRegion;
	public Rectangle TopRegion;
	public Rectangle MainRegion;
	public Rectangle SideRegion;
	public Rectangle CenterArea;
	public Rectangle CardRegion;
	public Rectangle TextLinesRegion;
	public Rectangle ScaledBottom;
	public Rectangle ScaledTop;
	public Rectangle ScaledMain;
	public Rectangle ScaledSide;
	public Rectangle ScaledCenter;
	public Rectangle ScaledCards;
	public Rectangle ScaledTextLines;

	#region 選択画面
	public BufferedGraphics HudBuffer;
	public BufferedGraphics SceneBuffer;
	/// <summary>
	/// One menu per 選択画面 value, created lazily by EnsureScreen and set back to null by
	/// ReleaseScreen.
	/// </summary>
	private MenuScreen[] screens;
	/// <summary>
	/// Stack of screen indexes; the last element is the current screen for all selection methods.
	/// PushScreen never puts the same index twice in a row on top.
	/// </summary>
	private List<int> screenStack;
	private int screenCount;
	public bool handleCreated;

	#endregion
	public RenderHost Host;

	//個別変数部
	public Size LayoutSize;
	public float ScaleX;
	public float ScaleY;
	/// <summary>
	/// Divides pixel positions into world units for the 3D camera in DrawRotatedScene.
	/// </summary>
	public float WorldScale = 20f;

	#region 動的パラメータ

	public int ViewAngle;
	//共通
	public Point ReferencePoint;
	public List<TextItem> TextItems = new List<TextItem>();//文字描画パラメータ
	public List<ImageItem> ImageItems = new List<ImageItem>();//画像描画パラメータ
	/// <summary>
	/// Overlay slots indexed by caller-chosen numbers from 0 to 99; an index outside this range
	/// throws.
	/// </summary>
	public TimedOverlay[] TimedOverlays = new TimedOverlay[100];//動的描画用変数
	#endregion

	public CardBoardView() {
		#region blush
		// A monochrome profile draws text in white and fills in black, with red kept for
		// highlights. Otherwise a coloured palette is used.
		if(AppSettings.PlayerProfile.Monochrome) {
			TextBrush = new SolidBrush(Color.White);
			SecondaryBrush = new SolidBrush(Color.White);
			TertiaryBrush = new SolidBrush(Color.White);
			HighlightBrush = new SolidBrush(Color.Red);
			LightBrush = new SolidBrush(Color.White);

			// These fill brushes are the shared system Brushes, so the finalizer does not dispose
			// them.
			FillBrush = Brushes.Black;
			AltFillBrush = Brushes.Black;
			ThirdFillBrush = Brushes.Black;
			FourthFillBrush = Brushes.Black;
			MarkerBrushA = Brushes.White;
			MarkerBrushB = Brushes.White;

		} else {
			TextBrush = new SolidBrush(Color.Green);
			SecondaryBrush = new SolidBrush(Color.Orange);
			TertiaryBrush = new SolidBrush(Color.Blue);
			HighlightBrush = new SolidBrush(Color.Red);
			LightBrush = new SolidBrush(Color.White);

			FillBrush = Brushes.LightYellow;
			AltFillBrush = Brushes.BlanchedAlmond;
			ThirdFillBrush = Brushes.Yellow;
			FourthFillBrush = Brushes.Green;
			MarkerBrushA = Brushes.Red;
			MarkerBrushB = Brushes.Blue;
		}
		#endregion
		#region フォント定義
		ThinPlumPen = new Pen(System.Drawing.Color.Plum,5f);
		ThinWhitePen = new Pen(System.Drawing.Color.White,5f);
		ThinBluePen = new Pen(System.Drawing.Color.Blue,5f);
		ThinRedPen = new Pen(System.Drawing.Color.Red,5f);
		ThinYellowPen = new Pen(System.Drawing.Color.Yellow,5f);
		ThinBlackPen = new Pen(System.Drawing.Color.Black,5f);

		MediumPlumPen = new Pen(System.Drawing.Color.Plum, 10);
		MediumWhitePen = new Pen(System.Drawing.Color.White, 10);
		MediumBluePen = new Pen(System.Drawing.Color.Blue, 10);
		MediumRedPen = new Pen(System.Drawing.Color.Red, 10);
		MediumYellowPen = new Pen(System.Drawing.Color.Yellow, 10);
		MediumBlackPen = new Pen(System.Drawing.Color.Black, 10);

		ThickPlumPen = new Pen(System.Drawing.Color.Plum, 20);
		ThickWhitePen = new Pen(System.Drawing.Color.White, 20);
		ThickBluePen = new Pen(System.Drawing.Color.Blue, 20);
		ThickRedPen = new Pen(System.Drawing.Color.Red, 20);
		ThickYellowPen = new Pen(System.Drawing.Color.Yellow, 20);
		ThickBlackPen = new Pen(System.Drawing.Color.Black, 20);

		//フォントサイズを変える際は、必ずGetFontも変更すること。
		FontSize10 = new Font("ＭＳ　ゴシック", 10);
		FontSize20 = new Font("ＭＳ　ゴシック", 20);
		FontSize30 = new Font("ＭＳ　ゴシック", 30);
		FontSize50 = new Font("ＭＳ　ゴシック", 50);
		FontSize100 = new Font("ＭＳ　ゴシック", 100);
		FontSize200 = new Font("ＭＳ　ゴシック", 200);
		#endregion
		mainText = string.Empty;
		flashText = string.Empty;
		statusText = string.Empty;
		//リストを作成
		textLines = new List<string>();
		slots = new List<SlotEntry>();
		pickedIds = new List<int>();
		//色定義
		BackgroundColor = Color.GreenYellow;
		BackgroundColor = Color.Black;
		PaintPaused = false;

		//選択画面用。
		screenCount = Enum.GetNames(typeof(選択画面)).Length;
		// Sized by the number of 選択画面 names, so each enum value cast to int must be smaller than
		// that count to index this array.
		screens = new MenuScreen[screenCount];
		screenStack = new List<int>();
	}
	/// <summary>
	/// Releases pens, fonts, the SolidBrushes, both buffers and every cached font, then drops all
	/// overlays. It relies on the constructor having created every field it disposes.
	/// </summary>
	~CardBoardView() {
		MediumPlumPen.Dispose();
		MediumWhitePen.Dispose();
		MediumBluePen.Dispose();
		MediumRedPen.Dispose();
		MediumYellowPen.Dispose();
		MediumBlackPen.Dispose();
		ThickPlumPen.Dispose();
		ThickWhitePen.Dispose();
		ThickBluePen.Dispose();
		ThickRedPen.Dispose();
		ThickYellowPen.Dispose();
		ThickBlackPen.Dispose();

		ThinPlumPen.Dispose();
		ThinWhitePen.Dispose();
		ThinBluePen.Dispose();
		ThinRedPen.Dispose();
		ThinYellowPen.Dispose();
		ThinBlackPen.Dispose();

		FontSize10.Dispose();
		FontSize20.Dispose();
		FontSize30.Dispose();
		FontSize50.Dispose();
		FontSize100.Dispose();
		FontSize200.Dispose();
		TextBrush.Dispose();
		SecondaryBrush.Dispose();
		TertiaryBrush.Dispose();
		HighlightBrush.Dispose();
		LightBrush.Dispose();

		if(HudBuffer != null) {
			HudBuffer.Dispose();
		}
		if(SceneBuffer != null) {
			SceneBuffer.Dispose();
		}

		for(int i = 0; i < FontCache.Length; i++) {
			if(FontCache[i] != null) {
				FontCache[i].Dispose();
			}
		}
		ClearOverlay(-1);
	}

	virtual public void OnInitialize() {

	}
	/// <summary>
	/// Once this has run, IsHandleCreated returns true, so ClearBackground, DrawRotatedScene and
	/// PresentFrame switch from SceneBuffer to Host.
	/// </summary>
	virtual public void OnHandleReady(Control control) {
		handleCreated = true;
		Host.Attach(control.Handle);
	}
	#region 文字描画のインターフェース
	/// <summary>
	/// Both registration methods size the image to ScaledCards, so they must run after layout has
	/// set it, or the image is left at its file size.
	/// </summary>
	public int RegisterSlot(int slot, string path, int fade) {
		return UpsertSlot(slot, path, ScaledCards, fade);
	}
	public int RegisterDefaultSlot(int slot, string path, int fade) {
		return UpsertSlot(slot, path, ScaledCards, fade);
	}
	/// <summary>
	/// When an entry with this id already exists, only its Bounds is replaced, the image is not
	/// reloaded, and its index is returned. Otherwise the image is loaded, appended, and the new
	/// count is returned, which is one past the new entry's index.
	/// </summary>
	public int UpsertSlot(int slot, string path, Rectangle bounds, int fade //描画サイズ
		) {
		int i = 0;
		//選択される要素をサーチ
		for(i = 0; i < slots.Count; i++) {
			SlotEntry entry = slots[i];
			if(entry.Id == slot) {
				entry.Bounds = bounds;
				slots[i] = entry;
				return i;
			}
		}
		{
			//要素を追加
			SlotEntry entry = new SlotEntry();
			entry.Id = slot;
			// LoadImage returns null on a read failure, so an entry may hold no image.
			entry.Image = LoadImage(path, bounds, fade);

			entry.Bounds = bounds;
			slots.Add(entry);
			return slots.Count;
		}
	}
	/// <summary>
	/// Loads a file, greys it on a monochrome profile, brightens it by fade, then resizes it when
	/// bounds has a positive width. Each step builds a new image and disposes the one before it.
	/// Any exception is swallowed, and the image is returned as it stood, which is null if the file
	/// could not be read.
	/// </summary>
	public Image LoadImage(string path, Rectangle bounds, int fade //描画サイズ
		) {
		#region 変数
		Image image = null;//イメージ
		#endregion
		try {
			if(AppSettings.PlayerProfile.Monochrome) {
				image = ToGrayscale(path);
			} else {
				image = Image.FromFile(path);
			}
			//順序がおかしくなると、うまくいかない。
			if(fade != 0) {
				//フェード処理
				Image plain = image;
				image = ApplyFade(plain, fade);
				plain.Dispose();
			}
			if(bounds.Width > 0) {
				//拡大 or 縮小する
				Image unsized = image;
				// ResizeImage hands back the same instance when the size already matches, so the
				// old image is disposed only when a new one was made.
				image = ResizeImage(image, bounds);
				if(image != unsized) {
					unsized.Dispose();
				}
			}
		} catch {
			//うまくいかないとき、停止
		}
		return image;
	}
	/// <summary>
	/// Resizing happens inside LoadImage before the colour swap, and fade is applied last, to the
	/// recoloured image. Returns null if loading failed.
	/// </summary>
	public Image LoadImageRecolored(string path, Rectangle bounds, int fade, System.Drawing.Color oldColor, System.Drawing.Color newColor) {
		#region 変数
		Image image = null;//イメージ
		#endregion

		//順序がおかしくなると、うまくいかない。
		//ビットマッピング
		image = LoadImage(path, bounds, 0);
		if(image == null) {
			return null;
		}

		image = ReplaceColor(image, oldColor, newColor);//カラー変更
		if(fade != 0) {
			//フェード処理
			image = ApplyFade(image, fade);
		}
		return image;
	}
	/// <summary>
	/// Returns the input unchanged when the size matches. Otherwise it draws into a new bitmap with
	/// bicubic interpolation, and the caller owns both images.
	/// </summary>
	public static Image ResizeImage(Image img, Rectangle bounds) {
		if(img.Width == bounds.Width && img.Height == bounds.Height) {
			return img;
		}
		Bitmap bmp = null;
		Graphics g = null;
		// A zero-sized Bitmap throws, so each side is at least 1 pixel, while DrawImage still uses
		// the requested size.
		bmp = new Bitmap(Math.Max(bounds.Width, 1), Math.Max(bounds.Height, 1));
		g = Graphics.FromImage(bmp);
		g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
		g.DrawImage(img, 0, 0, bounds.Width, bounds.Height);
		g.Dispose();
		return bmp;
	}

	/// <summary>
	/// Maps exact matches of oldColor to newColor on a copy. Equal colours return the same instance
	/// with no copy made.
	/// </summary>
	public static Image ReplaceColor(Image img, Color oldColor, Color newColor) {
		if(oldColor == newColor) {
			return img;
		}
		Bitmap bmp = null;
		Graphics g = null;
		bmp = new Bitmap(img.Width, img.Height);
		g = Graphics.FromImage(bmp);
		//色の一致判定を指定する
		System.Drawing.Imaging.ColorMap[] colorMap = { new System.Drawing.Imaging.ColorMap(),
													new System.Drawing.Imaging.ColorMap() };
		//画素の色
		colorMap[0].OldColor = oldColor;
		colorMap[0].NewColor = newColor;
		System.Drawing.Imaging.ImageAttributes attributes = new System.Drawing.Imaging.ImageAttributes();
		attributes.SetRemapTable(colorMap);
		// The plain draw comes first and the remapped draw replaces it on the same bitmap, so a
		// (semi-)transparent newColor is not blended over oldColor.
		g.DrawImage(img, 0, 0);
		g.CompositingMode = System.Drawing.Drawing2D.CompositingMode.SourceCopy;
		g.DrawImage(img,
				new Rectangle(0, 0, img.Width, img.Height),
				0, 0, img.Width, img.Height,
				GraphicsUnit.Pixel, attributes);
		g.Dispose();
		return bmp;
	}

	/// <summary>
	/// Adds fade/255 to each of R, G and B and leaves alpha alone, so the image brightens towards
	/// white. For example, fade 255 gives +1.0 and pure white, while fade 51 gives +0.2. A negative
	/// fade darkens instead.
	/// </summary>
	public static Image ApplyFade(Image img , int fade ){
        Bitmap result = null;
        Graphics g = null;
        float offset = 0;
        result= new Bitmap( img.Width , img.Height  );
        g = Graphics.FromImage(  result);
        offset = fade /255f  ;
         System.Drawing.Imaging.ImageAttributes attributes = default( System.Drawing.Imaging.ImageAttributes) ;
		System.Drawing.Imaging.ColorMatrix matrix =new System.Drawing.Imaging.ColorMatrix(
															new float[][] {
														new float[] {1, 0, 0, 0, 0},
														new float[] {0, 1, 0, 0, 0},
														new float[] {0, 0, 1, 0, 0},
														new float[] {0, 0, 0, 1, 0},
														new float[] {offset, offset, offset, 0, 1}});
		attributes = new System.Drawing.Imaging.ImageAttributes();
        attributes.SetColorMatrix(matrix);
        //描画する
        g.DrawImage(img,
               new Rectangle(0, 0, img.Width,img.Height),0,
                0,img.Width, img.Height, 
            GraphicsUnit.Pixel, attributes );
        g.Dispose();
         return result;
        
    }
	/// <summary>
	/// Gives the same result as the static ApplyFade: a new bitmap with fade/255 added to each
	/// colour channel.
	/// </summary>
	public Image FadeImage(Image img, int fade) {
		Bitmap result = null;
		Graphics g = null;
		float offset = 0;
		result = new Bitmap(img.Width, img.Height);
		g = Graphics.FromImage(result);
		offset = fade / 255f;
		System.Drawing.Imaging.ImageAttributes attributes = default(System.Drawing.Imaging.ImageAttributes);
		System.Drawing.Imaging.ColorMatrix matrix = new System.Drawing.Imaging.ColorMatrix(
															new float[][] {
														new float[] {1, 0, 0, 0, 0},
														new float[] {0, 1, 0, 0, 0},
														new float[] {0, 0, 1, 0, 0},
														new float[] {0, 0, 0, 1, 0},
														new float[] {offset, offset, offset, 0, 1}});
		attributes = new System.Drawing.Imaging.ImageAttributes();
		attributes.SetColorMatrix(matrix);
		//描画する
		g.DrawImage(img,
			   new Rectangle(0, 0, img.Width, img.Height), 0,
				0, img.Width, img.Height,
			GraphicsUnit.Pixel, attributes);
		g.Dispose();
		return result;
	}
	#endregion
	#region 描画関係
	/// <summary>
	/// Runs only once, because LayoutDone is set even if buffer allocation fails. ScreenPanel must
	/// be assigned before the call, since ApplyLayout moves it. Worked example for a 1000x800
	/// control: Top is 1000x80, remainingHeight starts at 720, Main is 800x480, Side is at (800,80) with size
	/// 200x480, remainingHeight becomes 240, and Bottom is at y 560 with height 240.
	/// </summary>
	public void InitializeLayout(UserControl form) {
			if(!LayoutDone) {//まだ、未処理のとき
				LayoutSize = new Size(form.Size.Width, form.Size.Height);
				TopRegion = new Rectangle(0, 0, form.Width, LayoutSize.Height / 10);//サイズ
				int remainingHeight = LayoutSize.Height - TopRegion.Height;
				MainRegion = new Rectangle(0, 0, (LayoutSize.Width / 5) * 4, (remainingHeight / 3) * 2); //メイン
				SideRegion = new Rectangle(MainRegion.Left + MainRegion.Width, TopRegion.Bottom, LayoutSize.Width - (MainRegion.Left + MainRegion.Width), MainRegion.Height);
				remainingHeight = remainingHeight / 3;
				BottomRegion = new Rectangle(0, LayoutSize.Height - remainingHeight, LayoutSize.Width, remainingHeight);
				// For a 1000x800 control, CenterArea is (200, 133, 600, 532).
				CenterArea = new Rectangle((LayoutSize.Width / 5), LayoutSize.Height / 6, (LayoutSize.Width / 5) * 3, (LayoutSize.Height / 3) * 2);
				// For 1000x800, this is (100, 0, 800, 532); TextLinesRegion gets the same
				// rectangle.
				CardRegion = new Rectangle(LayoutSize.Width / 10, 0, (LayoutSize.Width / 10) * 8, (LayoutSize.Height / 3) * 2);
				TextLinesRegion = new Rectangle(LayoutSize.Width / 10, 0, (LayoutSize.Width / 10) * 8, (LayoutSize.Height / 3) * 2);

				#region バッファー生成
				// The buffers are allocated after ApplyLayout has moved and sized ScreenPanel, so
				// SceneBuffer matches the panel's final rectangle.
				BufferContext = new BufferedGraphicsContext();


				//スケール調整
				ApplyLayout(LayoutSize);


				// If allocation throws, the exception is swallowed and any buffer not yet assigned
				// stays null. DrawMainText, DrawFlashText and DrawScreen check for this, while
				// other draw methods do not.
				try {
					HudBuffer = BufferContext.Allocate(form.CreateGraphics(), form.DisplayRectangle);
					SceneBuffer = BufferContext.Allocate(ScreenPanel.CreateGraphics(), ScreenPanel.DisplayRectangle);

					#endregion

				} catch {
				}
			}//ループ前のみ
			// Set outside the guard, so it becomes true even when the layout block did not run.
			LayoutDone = true;
        
	}
	/// <summary>
	/// Scales every region by size divided by LayoutSize, then places ScreenPanel over the main
	/// region just below the top band. At init the size equals LayoutSize, so both scales are 1.
	/// Later, 1500x1200 against 1000x800 gives 1.5, and Main (0, 0, 800, 480) becomes (0, 0, 1200,
	/// 720).
	/// </summary>
	virtual public void ApplyLayout(Size size) {
		float scaleX = ((float)size.Width / this.LayoutSize.Width);
		float scaleY = ((float)size.Height / this.LayoutSize.Height);
		ScaleX = scaleX;
		ScaleY = scaleY;
		ScaledTop = ScaleRect(TopRegion, scaleX, scaleY);
		ScaledMain = ScaleRect(MainRegion, scaleX, scaleY);
		ScaledSide = ScaleRect(SideRegion, scaleX, scaleY);
		ScaledBottom = ScaleRect(BottomRegion, scaleX, scaleY);
		ScaledCenter = ScaleRect(CenterArea, scaleX, scaleY);
		ScaledCards = ScaleRect(CardRegion, scaleX, scaleY);
		ScaledTextLines = ScaleRect(TextLinesRegion, scaleX, scaleY);
		ScreenPanel.Left = ScaledMain.Left;
		ScreenPanel.Top = ScaledTop.Bottom;
		ScreenPanel.Width = ScaledMain.Width;
		ScreenPanel.Height = ScaledMain.Height;
	}
	//広げ率に応じて変更する
	private System.Drawing.Rectangle ScaleRect(Rectangle rect, float scaleX, float scaleY) {
		// Each coordinate is cast to int, which drops the fraction; 133 times 1.5 becomes 199.
		return new Rectangle((int)(rect.X * scaleX), (int)(rect.Y * scaleY), (int)(rect.Width * scaleX), (int)(rect.Height * scaleY));
	}
	public bool IsHandleCreated() {
		return handleCreated;
	}
	/// <summary>
	/// The base version only reports whether layout has run; SetStatus and the selection methods
	/// call it after their changes.
	/// </summary>
	virtual public bool RenderFrame() {
		if(!LayoutDone) {
			return false;
		}
		return true;

	}
	/// <summary>
	/// In handle mode it starts a Host scene with the background RGB and passes on Host's result.
	/// Otherwise it needs LayoutDone and clears SceneBuffer.
	/// </summary>
	public bool ClearBackground() {
		if(this.IsHandleCreated()) {
			if(!Host.BeginScene(BackgroundColor.R, BackgroundColor.G, BackgroundColor.B)) {
				return false;
			}
			return true;
		} else {
			if(!LayoutDone) {
				return false;
			}
			SceneBuffer.Graphics.Clear(BackgroundColor);
			return true;
		}
	}
	/// <summary>
	/// In 3D mode the eye sits 100 units behind (x, y) along the angle, at height 2, looking at (x,
	/// 0, y). Everything is divided by WorldScale. For example, x=200, y=300 and angle=0 give an eye
	/// at (10, 2, 10) looking at (10, 0, 15).
	/// </summary>
	public void DrawRotatedScene(Rectangle bounds, int x, int y, double angle, float scale) {
		if(IsHandleCreated()) {
			//3dの回転
			Point eye = default(Point);
			// Steps 100 pixels back from (x, y) along the angle, using Math.Sin and Math.Cos on
			// the angle in radians.
			eye.X = x + (int)(System.Math.Sin(angle) * (-100));
			eye.Y = y + (int)(System.Math.Cos(angle) * (-100));
			this.Host.SetCamera(eye.X / WorldScale, 2, eye.Y / WorldScale, (x / WorldScale), 0, y / WorldScale);

		} else {
			// Centre of the target area, used to turn the drawing about its middle.
			PointF centre = new PointF(bounds.Width / 2F, bounds.Height / 2F);


			// Clears the transform left by the last frame, because each call builds its transform
			// from scratch.
			SceneBuffer.Graphics.ResetTransform();
			// With the next translate, the net shift is (-x, -y), which cancels the +x and +y
			// added to each item, so an item at X 50 is drawn at 50 whatever x is. Items are drawn
			// with only this shift in place. The rotation about the centre and the scaling
			// appended below apply to drawing done on SceneBuffer afterwards.
			SceneBuffer.Graphics.TranslateTransform(centre.X - x, centre.Y - y);

			//最初に移動
			SceneBuffer.Graphics.TranslateTransform(-centre.X, -centre.Y, System.Drawing.Drawing2D.MatrixOrder.Append);

			//動的描画データを更新
			DrawOverlays();
			//文字を描画
			this.DrawTextItems(x, y);
			//画像を描画
			DrawImageItems(x, y);
			//回転

			SceneBuffer.Graphics.RotateTransform((float)(-angle), System.Drawing.Drawing2D.MatrixOrder.Append);
			//位置を戻す
			SceneBuffer.Graphics.TranslateTransform(centre.X, centre.Y, System.Drawing.Drawing2D.MatrixOrder.Append);

			// Scaling is appended when either axis differs from 1 and both are positive.
			if((ScaleX != 1 || ScaleY != 1) && ScaleX > 0 && ScaleY > 0) {
				// Scales the whole scene to the resized control. At scale 1 it is skipped, and so
				// is a zero or negative scale.
				SceneBuffer.Graphics.ScaleTransform(ScaleX, ScaleY, System.Drawing.Drawing2D.MatrixOrder.Append);
			}
		}
	}
	/// <summary>
	/// Draws each stored text item shifted by the offset, using the item's own font and brush.
	/// </summary>
	public void DrawTextItems(int offsetX, int offsetY) {
		for(var i = 0; i < this.TextItems.Count; i++) {
			var item = this.TextItems[i];
			SceneBuffer.Graphics.DrawString(item.Text, item.Font, item.Brush, item.X + offsetX, item.Y + offsetY);
		}
	}
	/// <summary>
	/// Items with no picture are skipped; the others are stretched to their shifted bounds.
	/// </summary>
	public void DrawImageItems(int offsetX, int offsetY) {
		for(var i = 0; i < this.ImageItems.Count; i++) {
			var item = this.ImageItems[i];
			System.Drawing.Rectangle bounds = new Rectangle(item.Bounds.X + offsetX, item.Bounds.Y + offsetY, item.Bounds.Width, item.Bounds.Height);
			if(item.Picture != null) {
				SceneBuffer.Graphics.DrawImage(item.Picture, bounds);
			}
		}
	}
	/// <summary>
	/// SceneBuffer is copied to the panel on every call, and then, once a handle exists, the Host
	/// scene is also ended and shown.
	/// </summary>
	public void PresentFrame() {

		//center を描画する。
		SceneBuffer.Render();

		if(this.IsHandleCreated()) {
			this.Host.EndScene();
			this.Host.Present();
			return;
		}
	}
	/// <summary>
	/// 画像バッファをコントロール上にコピー
	/// </summary>
	public void PresentHud() {
		// 画像バッファを画面に描画
		HudBuffer.Render();

	}
	#endregion
	#region 画像定義
	/// <summary>
	/// Repaints the whole bottom panel every call: fill, border, then the wrapped text. It returns
	/// without drawing if there is no HudBuffer, layout has not run, or painting is paused.
	/// </summary>
	public void DrawMainText() {
		if(HudBuffer == null) {
			return;
		}
		if(!LayoutDone) {
			return;
		}
		if(PaintPaused) {
			return;
		}
		// The stored text itself is trimmed, so GetMainText then returns the trimmed value.
		mainText = mainText.Trim();
		HudBuffer.Graphics.FillRectangle(FillBrush, ScaledBottom);
		HudBuffer.Graphics.DrawRectangle(MediumPlumPen, ScaledBottom);
		if(mainText != string.Empty) {
			DrawTextAt(HudBuffer.Graphics, mainText, FontSize50, TextBrush, ScaledBottom.X, ScaledBottom.Y, ScaledBottom.Width, ScaledBottom.Height);
		}
	}
	/// <summary>
	/// The top panel is cleared on every call, but text is drawn only while flashExpire is set and
	/// not yet passed. This is how the flash text disappears on the first redraw after its time is
	/// up.
	/// </summary>
	public void DrawFlashText() {
		if(HudBuffer == null) {
			return;
		}
		if(!LayoutDone) {
			return;
		}
		if(PaintPaused) {
			return;
		}
		HudBuffer.Graphics.FillRectangle(FillBrush, ScaledTop);
		HudBuffer.Graphics.DrawRectangle(MediumPlumPen, ScaledTop);
		if(flashExpire == 0) {
			return;
		}
		if(Environment.TickCount > flashExpire) {
			return;
		}
		flashText = flashText.Trim();
		if(flashText != string.Empty) {
			DrawTextAt(HudBuffer.Graphics, flashText, FontSize50, TextBrush, ScaledTop.X, ScaledTop.Y, ScaledTop.Width, ScaledTop.Height);
		}
	}
	/// <summary>
	/// Wraps the text to the rectangle, not to any line count, so text taller than h runs past its
	/// bottom.
	/// </summary>
	public void DrawTextAt(Graphics graphics, string text, Font font, Brush brush, int x, int y, int w, int h) {
		Rectangle bounds = new Rectangle(x, y, w, h);
		DrawWrappedText(graphics, text, font, brush, bounds);
	}
	//文字列の幅はみ出し
	public void DrawWrappedText(Graphics graphics, string text, Font font, Brush brush, Rectangle bounds) {
		int i;//カウンター

		string line = string.Empty;
		int lineTop = 0;
		//１文字ずつ、判定して、文字が幅を超えてると、
		//改行する
		for(i = 0; i < text.Length; i++) {
			// Greedy wrap one character at a time. For example, with a width of 100 and characters
			// 40 wide, "abc" fits "ab" at 80, and adding "c" gives 120, so "ab" is drawn and "c"
			// starts the next line.
			if(graphics.MeasureString(line + text[i].ToString(), font).Width > bounds.Width) {
				//改行する

				graphics.DrawString(line, font, brush, bounds.Left, bounds.Top + lineTop);
				// The line step is 1.2 times the measured height of the character that opens the
				// new line.
				line = text[i].ToString();
				//縦に加算
				lineTop += (int)(graphics.MeasureString(line, font).Height * 1.2f);

			} else {
				line += text[i].ToString();
			}
		}
		// Draws what remains after the loop, or nothing for empty text.
		if(line != string.Empty) {
			graphics.DrawString(line, font, brush, bounds.Left, bounds.Top + lineTop);
		}
	}
	/// <summary>
	/// Draws one unwrapped line at the top-left of bounds, whatever its width or height.
	/// </summary>
	public void DrawTextLine(Graphics graphics, string text, Font font, Brush brush, Rectangle bounds) {
		graphics.DrawString(text, font, brush, bounds.Left, bounds.Top);
	}
	#endregion
	public int CountPickedIds() {
		return pickedIds.Count;
	}
	/// <summary>
	/// statusText is only stored here, and redrawing is left to RenderFrame.
	/// </summary>
	public void SetStatus(string text) {
		//ステータス表示メッセージ
		statusText = text;
		RenderFrame();
	}
	/// <summary>
	/// Draws with SceneBuffer's current transform, so the picture follows any shift, rotation or
	/// scale set up by DrawRotatedScene.
	/// </summary>
	public void DrawPicture(Image image, Rectangle bounds) {
		if(image == null) {
			return;
		}
		//ビットマップ座標系では、Transformに座標が対応していない
		#region ビUǭ
		if(!LayoutDone) {//まだ、未処理のとき
			return;
		}

		SceneBuffer.Graphics.DrawImage(image, bounds);


		#endregion
	}
	public void DrawPictureWarped(Image img, Point[] points) {
		//ビットマップ座標系では、Transformに座標が対応していない
		if(img == null) {
			return;
		}
		#region ビ
		if(!LayoutDone) {//まだ、未処理のとき
			return;
		}

		// libgdiplus (Mono) ignores the world transform when drawing to corner points, so the
		// corners are mapped here and drawn untransformed; GDI+ gives the same picture either way.
		System.Drawing.Drawing2D.Matrix world = SceneBuffer.Graphics.Transform;
		// The caller's array is cloned so it keeps its untransformed points. GDI+ reads the first
		// three points as the upper-left, upper-right and lower-left corners. The saved transform
		// is restored afterwards.
		Point[] mapped = (Point[])points.Clone();
		world.TransformPoints(mapped);
		SceneBuffer.Graphics.ResetTransform();
		SceneBuffer.Graphics.DrawImage(img, mapped);
		SceneBuffer.Graphics.Transform = world;

		#endregion
	}

	#region 描画関係二次的な段
	/// <summary>
	/// Formats the cards through CardFormatter, then draws and shows the result like the string
	/// overload.
	/// </summary>
	public void ShowMainText(List<Card> cards) {
		string text = CardFormatter.ToText(cards);
		ShowMainText(text);
	}
	public void ShowMainText(string text) {
		mainText = text;
		DrawMainText();
		PresentHud();
	}
	public string GetMainText() {
		return mainText;
	}
	/// <summary>
	/// Stores the text and its end time, then draws and shows it at once. For example, 3 seconds at
	/// tick 10000 gives flashExpire 13000. The text stays until DrawFlashText is called after that
	/// tick.
	/// </summary>
	public void ShowFlashText(string text, int seconds) {
		//表示時間
		flashText = text;
		flashExpire = seconds * 1000 + Environment.TickCount;
		DrawFlashText();
		PresentHud();
	}
	#endregion

	#region キーシステム

	/// <summary>
	/// A linear search keeps the list free of duplicates, so adding 5 twice leaves one 5.
	/// </summary>
	public void AddPickedId(int id) {
		if(pickedIds.IndexOf(id) > -1) {
			return;
		}
		pickedIds.Add(id);
	}
	public void ClearPickedIds() {
		pickedIds.Clear();
	}

	/// <summary>
	/// Changes only the first slot with this id and does nothing if none matches.
	/// </summary>
	public void SetSlotBounds(int slot, Rectangle bounds) {
		for(int i = 0; i < slots.Count; i++) {
			if(slot == slots[i].Id) {
				SlotEntry entry = slots[i];
				entry.Bounds = bounds;
				slots[i] = entry;
				return;
			}
		}
	}

	/// <summary>
	/// Hides every slot by zeroing its bounds but keeps its image and id. It then drops all
	/// overlays and both item lists.
	/// </summary>
	public void ResetSlots() {
		//表示をなくする
		for(int i = 0; i < slots.Count; i++) {
			SlotEntry entry = slots[i];
			entry.Bounds = new Rectangle(0, 0, 0, 0);
			slots[i] = entry;
		}
		ClearOverlay(-1);
		ClearImageItems();
		ClearTextItems();
	}
	#endregion

	//特殊フィルター処理
	private Image ToGrayscale(string path) {
		// Image.FromFile throws on a missing or unreadable file, and LoadImage catches that.
		var image = Image.FromFile(path);
		if(image == null) {
			return null;
		}
		int width;
		int height;
		System.Drawing.Imaging.ImageAttributes attributes = default(System.Drawing.Imaging.ImageAttributes);
		//NTSC
		System.Drawing.Imaging.ColorMatrix matrix = new System.Drawing.Imaging.ColorMatrix(
															new float[][] {
														new float[] {0.298912f,0.298912f, 0.298912f, 0, 0},
														new float[] {0.586611f, 0.586611f, 0.586611f, 0, 0},
														new float[] {0.114478f, 0.114478f, 0.114478f, 0, 0},
														new float[] {0, 0, 0, 1, 0},
														new float[] {0, 0, 0, 0, 1}});
		// Each output channel takes the same weighted sum of R, G and B, with weights adding up to
		// about 1, so the result is grey and alpha is kept. For example, pure red gives about 76
		// in each channel.
		attributes = new System.Drawing.Imaging.ImageAttributes();
		attributes.SetColorMatrix(matrix);
		width = image.Width;
		height = image.Height;
		Bitmap bmp = new Bitmap(width, height);
		Graphics g = Graphics.FromImage(bmp);
		g.DrawImage(image,
			   new Rectangle(0, 0, width, height), 0, 0,
			   width, height,
			GraphicsUnit.Pixel, attributes);
		g.Dispose();
		image.Dispose();
		return bmp;
	}
	#region 選択画面関連

	/// <summary>
	/// An empty string leaves no lines, so DrawTextLines draws nothing.
	/// </summary>
	public void SetSingleLine(string line) {
		textLines.Clear();
		if(line.Length > 0) {
			textLines.Add(line);
		}
	}
	/// <summary>
	/// Keeps the caller's list itself, not a copy, so later changes to it show up on the next
	/// DrawTextLines.
	/// </summary>
	public void SetTextLines(List<string> lines) {
		textLines = lines;
	}
	/// <summary>
	/// Lines are drawn 70 pixels apart, whatever the font height, starting at the top of
	/// ScaledTextLines.
	/// </summary>
	public void DrawTextLines() {
		if(textLines.Count == 0) {
			return;
		}
		HudBuffer.Graphics.FillRectangle(FillBrush, ScaledTextLines);
		HudBuffer.Graphics.DrawRectangle(MediumPlumPen, ScaledTextLines.Left, ScaledTextLines.Top, ScaledTextLines.Width, ScaledTextLines.Height);
		for(int i = 0; i < textLines.Count; i++) {

			HudBuffer.Graphics.DrawString(textLines[i], FontSize50, HighlightBrush, ScaledTextLines.Left, ScaledTextLines.Top + (i * 70));
		}
	}
	#endregion
	#region 選択画面
	/// <summary>
	/// SceneBuffer lives on ScreenPanel, which ApplyLayout places at the main region, so the menu
	/// uses panel coordinates starting at (0, 0).
	/// </summary>
	public void DrawFirstSelection() {
		DrawScreen(SceneBuffer, ZeroOriginRect(ScaledMain), 選択画面.選択1);
	}
	/// <summary>
	/// HudBuffer covers the whole form, so the bottom region is used in form coordinates.
	/// </summary>
	public void DrawCardSelection() {
		//カード型で表示 1
		DrawScreen(HudBuffer, ScaledBottom, 選択画面.カード1);
	}
	/// <summary>
	/// Each menu level from 0 to CountSelectedDepth() is drawn 50 pixels further in and down than the last. For
	/// example, level 2 starts at an offset of 100 and is 100 narrower and shorter. Returns true
	/// only if at least one entry was drawn.
	/// </summary>
	public bool DrawScreen(BufferedGraphics buffer, Rectangle bounds, 選択画面 screen) {
		int index;
		MenuScreen menu;
		int indent;
		int level;
		SolidBrush brush;
		string text;
		bool ret = false;
		int screenIndex = (int)screen;
		if(buffer == null) {
			return false;
		}
		if(!LayoutDone) {
			return false;
		}
		menu = screens[screenIndex];
		if(menu == null) {
			return false;
		}
		// The buffer's transform is reset next, because DrawRotatedScene can leave a shift,
		// rotation or scale on SceneBuffer that would move the menu.
		brush = null;
		//ここでリセットが必要
		buffer.Graphics.ResetTransform();
		for(level = 0; level < menu.Root.CountSelectedDepth() + 1; level++) {
			MenuNode node = menu.Root.FindSelectedChildByLevel(level);
			if(node.HasEntries()) {
				indent = level * 50;
				Rectangle nodeBounds = new Rectangle(bounds.Left + indent, bounds.Top + indent, bounds.Width - indent, bounds.Height - indent);
				// The computed rectangle is stored on the node, which keeps it for that node's own
				// use.
				node.SetBounds(nodeBounds);
				buffer.Graphics.FillRectangle(FillBrush, nodeBounds);
				buffer.Graphics.DrawRectangle(MediumPlumPen, nodeBounds);
				for(index = 0; index < node.GetEntryCount(); index++) {

					CardLabel label = node.GetEntry(index);
					text = label.GetText();
					Rectangle labelBounds = label.GetBounds();
					//描画エリアを指定して描画
					if(node.IsSelectedIndex(index)) {

						brush = HighlightBrush;
					} else {
						brush = TextBrush;
					}
					// Entries with children get a looked-up suffix added to their text.
					if(node.HasChildren(index)) {
						text += StringTable.Lookup(96626366);
					}
					// Entries with zero width are not drawn but still make the result true.
					if(labelBounds.Width > 0) {
						DrawTextLine(buffer.Graphics, text, FontSize50, brush, labelBounds);
					}
					ret = true;
				}
			}
		}
		return ret;
	}
	public List<Card> MoveSelection(int direction) {
		return MoveSelection(direction, 1);
	}
	/// <summary>
	/// Moves the focused node's selection by direction and step on the current screen. It then
	/// shows that screen's selected text at the bottom and returns the selected cards, or null when
	/// the current screen does not exist.
	/// </summary>
	public List<Card> MoveSelection(int direction, int step) {
		List<Card> ret = null;
		if(screens[CurrentScreenIndex()] != null) {
			screens[CurrentScreenIndex()].Focus().MoveSelection(direction, step);
			ret = screens[CurrentScreenIndex()].Focus().GetSelectedCards();
			ShowMainText(screens[CurrentScreenIndex()].GetSelectedText());
		}
		RenderFrame();
		return ret;
	}
	/// <summary>
	/// Text and cards are updated only when the screen reports that the level changed; otherwise it
	/// returns null.
	/// </summary>
	public List<Card> ChangeLevel(int direction) {
		List<Card> ret = null;
		if(screens[CurrentScreenIndex()] != null) {
			if(screens[CurrentScreenIndex()].ChangeLevel(direction)) {
				ret = screens[CurrentScreenIndex()].Focus().GetSelectedCards();
				ShowMainText(screens[CurrentScreenIndex()].GetSelectedText());
			}
		}
		RenderFrame();
		return ret;
	}
	/// <summary>
	/// Passes the point to the focused node of the current screen and then redraws; it does nothing
	/// when that screen does not exist.
	/// </summary>
	public void SelectEntryAt(int x, int y) {
		if(screens[CurrentScreenIndex()] != null) {
			screens[CurrentScreenIndex()].Focus().SelectEntryAt(x, y);
		}
		RenderFrame();
	}
	public void SelectEntryAtPoint(int x, int y) {
		SelectEntryAt(x, y);
	}
	#endregion

	#region 設定変更用関数
	public Rectangle GetControlBounds(Control c) {
		return new Rectangle(0, 0, c.Width, c.Height);
	}
	/// <summary>
	/// Keeps the size and moves the origin to (0, 0), for drawing into a buffer whose origin is
	/// already the region's corner.
	/// </summary>
	public Rectangle ZeroOriginRect(Rectangle r) {
		return new Rectangle(0, 0, r.Width, r.Height);
	}
	public PointF ToPointF(Point p) {
		return new PointF(p.X, p.Y);
	}
	public string CardsToText(List<Card> cards) {
		return CardFormatter.ToText(cards);
	}
	/// <summary>
	/// Returns -1 when the current screen does not exist.
	/// </summary>
	public int GetSelectedKey() {
		if(screens[CurrentScreenIndex()] == null) {
			return -1;
		}
		return screens[CurrentScreenIndex()].GetSelectedKey();
	}
	public bool HasEntries() {
		if(screens[CurrentScreenIndex()] == null) {
			return false;
		}
		return screens[CurrentScreenIndex()].Root.HasEntries();
	}
	public bool IsLeafSelected() {
		if(screens[CurrentScreenIndex()] == null) {
			return false;
		}
		return screens[CurrentScreenIndex()].IsLeafSelected();
	}
	public bool IsHorizontalLayout() {
		if(screens[CurrentScreenIndex()] == null) {
			return false;
		}
		if(screens[CurrentScreenIndex()].Focus().GetLayout() == MenuNode.LayoutMode.Horizontal) {
			return true;
		}
		return false;
	}
	/// <summary>
	/// Releasing calls Clear, empties the slot, and then removes every stack entry for this screen.
	/// </summary>
	public void ReleaseScreen() {
		if(screens[CurrentScreenIndex()] != null) {
			screens[CurrentScreenIndex()].Clear();
			screens[CurrentScreenIndex()] = null;
			// PopScreen reads the current index before changing the stack, so it removes every
			// entry of this same screen. The screen below then becomes current.
			PopScreen();
		}
	}
	public void ClearScreen(選択画面 screen) {
		int index = EnsureScreen(screen);
		screens[index].Clear();
	}
	public void SetLayoutByKey(選択画面 screen, int key, MenuNode.LayoutMode mode) {
		int index = EnsureScreen(screen);
		screens[index].Root.SetLayoutByKey(key, mode);
	}
	/// <summary>
	/// Each shorter overload fills the missing card lists with null, until the six-list form does
	/// the work.
	/// </summary>
	public void AddEntry(選択画面 screen, int parentKey, int key, List<Card> first) {
		AddEntry(screen, parentKey, key, first, null);
	}
	public void AddEntry(選択画面 screen, int parentKey, int key, List<Card> first, List<Card> second) {
		AddEntry(screen, parentKey, key, first, second, null);
	}
	public void AddEntry(選択画面 screen, int parentKey, int key, List<Card> first, List<Card> second, List<Card> third) {
		AddEntry(screen, parentKey, key, first, second, third, null);
	}
	public void AddEntry(選択画面 screen, int parentKey, int key, List<Card> first, List<Card> second, List<Card> third, List<Card> fourth) {
		AddEntry(screen, parentKey, key, first, second, third, fourth, null);
	}
	public void AddEntry(選択画面 screen, int parentKey, int key, List<Card> first, List<Card> second, List<Card> third, List<Card> fourth, List<Card> fifth) {
		AddEntry(screen, parentKey, key, first, second, third, fourth, fifth, null);
	}
	/// <summary>
	/// Adding an entry also pushes the screen, so it becomes the one that input methods act on.
	/// </summary>
	public void AddEntry(選択画面 screen, int parentKey, int key, List<Card> first, List<Card> second, List<Card> third, List<Card> fourth, List<Card> fifth, List<Card> sixth) {
		int index = EnsureScreen(screen);
		screens[index].AddEntry(parentKey, key, first, second, third, fourth, fifth, sixth);
		PushScreen(screen);
	}
	/// <summary>
	/// Creates the menu on first use; the index is the enum value cast to int.
	/// </summary>
	private int EnsureScreen(選択画面 screen) {
		int ret = (int)screen;
		if(screens[ret] == null) {
			screens[ret] = new MenuScreen();
		}
		return ret;
	}
	/// <summary>
	/// Skips only when the same screen is already on top. With stack [1, 2], pushing 1 gives [1, 2,
	/// 1].
	/// </summary>
	private void PushScreen(選択画面 screen) {
		//FILO方式で保存する
		int count = screenStack.Count;
		if(count > 0 && screenStack[count - 1] == (int)screen) {
			return;
		}
		screenStack.Add((int)screen);
	}
	/// <summary>
	/// With an empty stack this returns the count 0, so screen index 0 counts as current.
	/// </summary>
	private int CurrentScreenIndex() {
		int ret = screenStack.Count;
		if(ret > 0) {
			ret = screenStack[ret - 1];
		}
		return ret;
	}
	/// <summary>
	/// Removes every occurrence of the top index, not just the last one. For example, [1, 2, 1]
	/// becomes [2].
	/// </summary>
	private void PopScreen() {
		int index = CurrentScreenIndex();
		for(var i = screenStack.Count - 1; i > -1; i--) {
			if(screenStack[i] == index) {
				screenStack.RemoveAt(i);
			}
		}
	}

	/// <summary>
	/// Returns null when the current screen does not exist; otherwise the cards chosen in its
	/// focused node.
	/// </summary>
	public List<Card> GetCurrentCards() {
		int index = CurrentScreenIndex();
		if(screens[index] == null) {
			return null;
		}
		return screens[index].Focus().GetSelectedCards();

	}
	#endregion

	#region フォントサイズを指定してみる
	/// <summary>
	/// The fixed-size match is only a starting value, because the cache scan below runs for every
	/// size.
	/// </summary>
	public System.Drawing.Font GetFont(int size) {
		//フォントサイズを返す。
		//必要なフォントサイズを作成する
		int p;
		Font ret = null;
		if(size == 10) {
			ret = FontSize10;
		}
		if(size == 20) {
			ret = FontSize20;
		}
		if(size == 30) {
			ret = FontSize30;
		}
		if(size == 50) {
			ret = FontSize50;
		}
		if(size == 100) {
			ret = FontSize100;
		}
		if(size == 200) {
			ret = FontSize200;
		}
		// The first slot holding this size, or the first empty slot given a new font, sets the
		// result and ends the scan. A fixed font is returned only when all 20 slots hold other
		// sizes.
		for(p = 0; p < FontCache.Length; p++) {
			if(FontCache[p] == null) {
				ret = new Font("ＭＳ　ゴシック", size);
				FontCache[p] = ret;
				break;
			} else {
				if(FontCache[p].Size == size) {
					ret = FontCache[p];
					break;
				}
			}
		}
		// Reached only when the size is not a fixed size and the cache is full with other sizes;
		// this font is not cached.
		if(ret == null) {
			ret = new Font("ＭＳ　ゴシック", size);
		}
		return ret;
	}
	public void ClearTextItems() {
		TextItems.Clear();
	}

	public void ClearImageItems() {
		ImageItems.Clear();
	}

	/// <summary>
	/// One overlay slot. Mode 0 draws Picture in Bounds and mode 1 draws Text at X and Y.
	/// ExpireTick 0 means it never expires.
	/// </summary>
	public sealed class TimedOverlay {
		public int Slot;//アイテム番号
		public bool IsActive;
		public int ExpireTick; // Timeで指定
		public int Mode;//0:画像 1:文字
		public string Text;//文字描画用変数
		public Brush TextBrush;
		public int X;//left of the text
		public int Y;//top of the text
		public int FontSize;//フォントサイズ
		public Image Picture;
		public Rectangle Bounds;
	}
	/// <summary>
	/// A negative index clears every slot, while any other index clears only that slot.
	/// </summary>
	public void ClearOverlay(int idx) {
		if(idx < 0) {
			for(int i = 0; i < TimedOverlays.Length; i++) {
				if(TimedOverlays[i] != null) {
					TimedOverlays[i] = null;
				}
			}
		} else {
			if(TimedOverlays[idx] == null) {
				return;
			}
			TimedOverlays[idx] = null;
		}
	}
	/// <summary>
	/// An empty rectangle is replaced by the middle four sixths of the main region. For example,
	/// 600x480 gives (100, 80, 400, 320). When seconds is zero or less, the overlay stays until it is
	/// cleared.
	/// </summary>
	public void ShowImageOverlay(int idx, Image image, Rectangle bounds, int seconds) {
		if(bounds == Rectangle.Empty) {
			bounds = new Rectangle(ScaledMain.Width / 6, ScaledMain.Height / 6, (ScaledMain.Width / 6) * 4, (ScaledMain.Height / 6) * 4);
		}
		if(TimedOverlays[idx] == null) {
			TimedOverlays[idx] = new TimedOverlay();
		}
		TimedOverlays[idx].Picture = image;
		TimedOverlays[idx].Bounds = bounds;
		TimedOverlays[idx].ExpireTick = 0;
		if(seconds > 0) {
			TimedOverlays[idx].ExpireTick = Environment.TickCount + (seconds * 1000);
		}
		TimedOverlays[idx].Mode = 0;
	}
	/// <summary>
	/// Reuses an existing slot, so switching an image slot to text keeps the old Picture but Mode 1
	/// ignores it. For example, 2 seconds at tick 5000 sets ExpireTick to 7000.
	/// </summary>
	public void ShowTextOverlay(int idx, string text, Brush brush, int x, int y, int size, int seconds) {
		if(TimedOverlays[idx] == null) {
			TimedOverlays[idx] = new TimedOverlay();
		}
		TimedOverlays[idx].Text = text;
		TimedOverlays[idx].TextBrush = brush;
		TimedOverlays[idx].X = x;
		TimedOverlays[idx].Y = y;
		TimedOverlays[idx].FontSize = size;
		TimedOverlays[idx].ExpireTick = 0;
		if(seconds > 0) {
			TimedOverlays[idx].ExpireTick = Environment.TickCount + (seconds * 1000);
		}
		TimedOverlays[idx].Mode = 1;

	}
	/// <summary>
	/// Rebuilds TextItems and ImageItems from scratch on each call. DrawRotatedScene calls it
	/// before drawing the items, so an overlay shows up in the same frame it is set.
	/// </summary>
	public void DrawOverlays() {
		//かならず最初に、Rendering前に毎フレーム実行しDynamicバッファーを初期化
		ClearTextItems();
		ClearImageItems();
		//コレクションの数分ループ
		for(var i = 0; i < TimedOverlays.Length; i++) {
			var overlay = TimedOverlays[i];
			if(overlay != null) {
				// Only timed overlays expire. An ExpireTick of 7000 is dropped at tick 7001 and is
				// not drawn in that frame.
				if(overlay.ExpireTick > 0 && overlay.ExpireTick < Environment.TickCount) {
					//指定時間がすぎたので、消す
					ClearOverlay(i);
				} else {
					if(overlay.Mode == 0) {
						//イメージ描画
						AddImageItem(overlay.Picture, overlay.Bounds);
					}
					if(overlay.Mode == 1) {
						//テキストイメージ描画
						AddTextItem(overlay.Text, overlay.TextBrush, overlay.X, overlay.Y, overlay.FontSize);
					}
				}
			}
		}
	}
	/// <summary>
	/// Stores the picture reference and the rectangle; the picture is not copied.
	/// </summary>
	public void AddImageItem(Image image, Rectangle bounds) {
		ImageItem item = new ImageItem();
		item.Picture = image;
		item.Bounds = new Rectangle(bounds.X, bounds.Y, bounds.Width, bounds.Height);
		ImageItems.Add(item);
	}
	/// <summary>
	/// The font comes from GetFont, so repeated sizes share one cached Font.
	/// </summary>
	public void AddTextItem(string text, Brush brush, int x, int y, int size) {
		TextItem item = new TextItem();
		item.Text = text;
		item.Brush = brush;
		item.X = x;
		item.Y = y;
		item.Font = GetFont(size);
		TextItems.Add(item);
	}
	/// <summary>
	/// One picture and its rectangle for DrawImageItems, which skips a null picture.
	/// </summary>
	public sealed class ImageItem {
		public Image Picture;
		public Rectangle Bounds;
	}
	/// <summary>
	/// One text run with its own font and brush, drawn at X and Y plus the offsets given to
	/// DrawTextItems.
	/// </summary>
	public sealed class TextItem {
		public string Text;
		public Brush Brush;
		public int X;
		public int Y;
		public Font Font;
	}
	#endregion
}
