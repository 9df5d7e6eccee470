using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Runtime.Remoting;

class CardBoardView {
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
	private List<SlotEntry> slots = null;
	private List<int> pickedIds = null;
	private string mainText;
	private string flashText;
	private int flashExpire;
	private string statusText;
	private List<string> textLines;
	public bool PaintPaused = false;

	public Control ScreenPanel = null;
	public Rectangle BottomRegion;
	public Rectangle TopRegion;
	public Rectangle MainPanel;
	public Rectangle SidePanel;
	public Rectangle CenterArea;
	public Rectangle CardRegion;
	public Rectangle CardRegionCopy;
	public Rectangle ScaledBottom;
	public Rectangle ScaledTop;
	public Rectangle ScaledMain;
	public Rectangle ScaledSide;
	public Rectangle ScaledCenter;
	public Rectangle ScaledCards;
	public Rectangle ScaledCardsCopy;

	#region 選択画面
	public BufferedGraphics HudBuffer;
	public BufferedGraphics SceneBuffer;
	private MenuScreen[] screens;
	private List<int> screenStack;
	private int screenCount;
	public bool handleCreated;

	#endregion
	public RenderHost Host;

	//個別変数部
	public Size ClientSize;
	public float ScaleX;
	public float ScaleY;
	public float WorldScale = 20f;

	#region 動的パラメータ

	public int FrameCounter;
	//共通
	public Point ReferencePoint;
	public List<TextItem> TextItems = new List<TextItem>();//文字描画パラメータ
	public List<ImageItem> ImageItems = new List<ImageItem>();//画像描画パラメータ
	public TimedOverlay[] TimedOverlays = new TimedOverlay[100];//動的描画用変数
	#endregion

	public CardBoardView() {
		#region blush
		// When this setting is on, the view is monochrome: white text on black fills, and images
		// load through ToGrayscale in LoadImage.
		if(AppSettings.PlayerProfile.Monochrome) {
			TextBrush = new SolidBrush(Color.White);
			SecondaryBrush = new SolidBrush(Color.White);
			TertiaryBrush = new SolidBrush(Color.White);
			HighlightBrush = new SolidBrush(Color.Red);
			LightBrush = new SolidBrush(Color.White);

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
		screens = new MenuScreen[screenCount];
		screenStack = new List<int>();
	}
	/// <summary>
	/// The finalizer only disposes what the constructor and InitializeLayout created.
	/// ClearOverlay(-1) just drops the overlay references and does not dispose their images.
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
	/// Setting handleCreated switches ClearBackground, DrawRotatedScene and PresentFrame from the
	/// GDI+ buffers to Host.
	/// </summary>
	virtual public void OnHandleReady(Control c) {
		handleCreated = true;
		Host.avx(c.Handle);
	}
	#region 文字描画のインターフェース
	public int RegisterSlot(int slot, string path, int fade) {
		return UpsertSlot(slot, path, ScaledCards, fade);
	}
	public int RegisterDefaultSlot(int slot, string path, int fade) {
		return UpsertSlot(slot, path, ScaledCards, fade);
	}
	/// <summary>
	/// If the slot already exists, only its rectangle is replaced and the path and fade are
	/// ignored, so its image is not reloaded. The result is the entry's index when it is found, but
	/// slots.Count, one past the new index, when an entry is added.
	/// </summary>
	public int UpsertSlot(int slot, string path, Rectangle roi, int fade //描画サイズ
		) {
		int i = 0;
		//選択される要素をサーチ
		for(i = 0; i < slots.Count; i++) {
			SlotEntry dr = slots[i];
			if(dr.ajf == slot) {
				dr.aje = roi;
				slots[i] = dr;
				return i;
			}
		}
		{
			//要素を追加
			SlotEntry dr = new SlotEntry();
			dr.ajf = slot;
			dr.ajg = LoadImage(path, roi, fade);

			dr.aje = roi;
			slots.Add(dr);
			return slots.Count;
		}
	}
	/// <summary>
	/// Any exception from loading, fading or resizing is swallowed. The result can then be null, or
	/// an image that has been faded but not resized.
	/// </summary>
	public Image LoadImage(string path, Rectangle rc, int fade //描画サイズ
		) {
		#region 変数
		Image bi = null;//イメージ
		#endregion
		try {
			if(AppSettings.PlayerProfile.Monochrome) {
				bi = ToGrayscale(path);
			} else {
				bi = Image.FromFile(path);
			}
			//順序がおかしくなると、うまくいかない。
			if(fade != 0) {
				//フェード処理
				Image plain = bi;
				bi = ApplyFade(plain, fade);
				plain.Dispose();
			}
			// A zero or negative width means the image is kept at its file size.
			if(rc.Width > 0) {
				//拡大 or 縮小する
				Image unsized = bi;
				bi = ResizeImage(bi, rc);
				if(bi != unsized) {
					unsized.Dispose();
				}
			}
		} catch {
			//うまくいかないとき、停止
		}
		return bi;
	}
	/// <summary>
	/// The image is loaded without fade so the colour swap matches the file's exact pixels. The
	/// fade is applied afterwards, because fading first would shift oldColor and stop it from
	/// matching.
	/// </summary>
	public Image LoadImageRecolored(string path, Rectangle rc, int fade, System.Drawing.Color oldColor, System.Drawing.Color newColor) {
		#region 変数
		Image r = null;//イメージ
		#endregion

		//順序がおかしくなると、うまくいかない。
		//ビットマッピング
		r = LoadImage(path, rc, 0);
		if(r == null) {
			return null;
		}

		r = ReplaceColor(r, oldColor, newColor);//カラー変更
		if(fade != 0) {
			//フェード処理
			r = ApplyFade(r, fade);
		}
		return r;
	}
	public static Image ResizeImage(Image img, Rectangle r) {
		// An image that already has the target size is returned as the same instance, not a copy.
		if(img.Width == r.Width && img.Height == r.Height) {
			return img;
		}
		Bitmap bmp = null;
		Graphics g = null;
		// Math.Max keeps the Bitmap at least 1x1, because a zero size would make the constructor
		// throw.
		bmp = new Bitmap(Math.Max(r.Width, 1), Math.Max(r.Height, 1));
		g = Graphics.FromImage(bmp);
		g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
		g.DrawImage(img, 0, 0, r.Width, r.Height);
		g.Dispose();
		return bmp;
	}

	/// <summary>
	/// Returns the same instance when the two colours are equal. Otherwise it builds a new bitmap
	/// in which pixels exactly equal to oldColor become newColor.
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
		System.Drawing.Imaging.ColorMap[] cm = { new System.Drawing.Imaging.ColorMap(),
													new System.Drawing.Imaging.ColorMap() };
		//画素の色
		cm[0].OldColor = oldColor;
		cm[0].NewColor = newColor;
		System.Drawing.Imaging.ImageAttributes ia = new System.Drawing.Imaging.ImageAttributes();
		ia.SetRemapTable(cm);
		// The plain draw comes first and the remapped draw replaces it on the same bitmap, so a
		// (semi-)transparent newColor is not blended over oldColor.
		g.DrawImage(img, 0, 0);
		g.CompositingMode = System.Drawing.Drawing2D.CompositingMode.SourceCopy;
		g.DrawImage(img,
				new Rectangle(0, 0, img.Width, img.Height),
				0, 0, img.Width, img.Height,
				GraphicsUnit.Pixel, ia);
		g.Dispose();
		return bmp;
	}

	/// <summary>
	/// Adds pos/255 to each of R, G and B and leaves alpha alone, so the image brightens towards
	/// white. For example, pos 255 gives +1.0 and pure white, while pos 51 gives +0.2. A negative
	/// pos darkens instead.
	/// </summary>
	public static Image ApplyFade(Image img , int pos ){
        Bitmap img2 = null;
        Graphics g = null;
        float alp = 0;
        img2= new Bitmap( img.Width , img.Height  );
        g = Graphics.FromImage(  img2);
        alp = pos /255f  ;
         System.Drawing.Imaging.ImageAttributes ia = default( System.Drawing.Imaging.ImageAttributes) ;
		System.Drawing.Imaging.ColorMatrix cm =new System.Drawing.Imaging.ColorMatrix(
															new float[][] {
														new float[] {1, 0, 0, 0, 0},
														new float[] {0, 1, 0, 0, 0},
														new float[] {0, 0, 1, 0, 0},
														new float[] {0, 0, 0, 1, 0},
														new float[] {alp, alp, alp, 0, 1}});
		ia = new System.Drawing.Imaging.ImageAttributes();
        ia.SetColorMatrix(cm);
        //描画する
        g.DrawImage(img,
               new Rectangle(0, 0, img.Width,img.Height),0,
                0,img.Width, img.Height, 
            GraphicsUnit.Pixel, ia );
        g.Dispose();
         return img2;
        
    }
	/// <summary>
	/// Same matrix as ApplyFade, but as an instance method.
	/// </summary>
	public Image FadeImage(Image img, int pos) {
		Bitmap img2 = null;
		Graphics g = null;
		float alp = 0;
		img2 = new Bitmap(img.Width, img.Height);
		g = Graphics.FromImage(img2);
		alp = pos / 255f;
		System.Drawing.Imaging.ImageAttributes ia = default(System.Drawing.Imaging.ImageAttributes);
		System.Drawing.Imaging.ColorMatrix cm = new System.Drawing.Imaging.ColorMatrix(
															new float[][] {
														new float[] {1, 0, 0, 0, 0},
														new float[] {0, 1, 0, 0, 0},
														new float[] {0, 0, 1, 0, 0},
														new float[] {0, 0, 0, 1, 0},
														new float[] {alp, alp, alp, 0, 1}});
		ia = new System.Drawing.Imaging.ImageAttributes();
		ia.SetColorMatrix(cm);
		//描画する
		g.DrawImage(img,
			   new Rectangle(0, 0, img.Width, img.Height), 0,
				0, img.Width, img.Height,
			GraphicsUnit.Pixel, ia);
		g.Dispose();
		return img2;
	}
	#endregion
	#region 描画関係
	/// <summary>
	/// Runs only once, because LayoutDone is set even if buffer allocation fails. ScreenPanel must
	/// be assigned before the call, since ApplyLayout moves it. Worked example for a 1000x800
	/// control: Top is 1000x80, id2 starts at 720, Main is 800x480, Side is at (800,80) with size
	/// 200x480, id2 becomes 240, and Bottom is at y 560 with height 240.
	/// </summary>
	public void InitializeLayout(UserControl form) {
			if(!LayoutDone) {//まだ、未処理のとき
				ClientSize = new Size(form.Size.Width, form.Size.Height);
				TopRegion = new Rectangle(0, 0, form.Width, ClientSize.Height / 10);//サイズ
				int id2 = ClientSize.Height - TopRegion.Height;
				MainPanel = new Rectangle(0, 0, (ClientSize.Width / 5) * 4, (id2 / 3) * 2); //メイン
				SidePanel = new Rectangle(MainPanel.Left + MainPanel.Width, TopRegion.Bottom, ClientSize.Width - (MainPanel.Left + MainPanel.Width), MainPanel.Height);
				id2 = id2 / 3;
				BottomRegion = new Rectangle(0, ClientSize.Height - id2, ClientSize.Width, id2);
				CenterArea = new Rectangle((ClientSize.Width / 5), ClientSize.Height / 6, (ClientSize.Width / 5) * 3, (ClientSize.Height / 3) * 2);
				CardRegion = new Rectangle(ClientSize.Width / 10, 0, (ClientSize.Width / 10) * 8, (ClientSize.Height / 3) * 2);
				CardRegionCopy = new Rectangle(ClientSize.Width / 10, 0, (ClientSize.Width / 10) * 8, (ClientSize.Height / 3) * 2);

				#region バッファー生成
				BufferContext = new BufferedGraphicsContext();


				//スケール調整
				ApplyLayout(ClientSize);


				// If allocation throws, HudBuffer or SceneBuffer stays null. DrawMainText,
				// DrawFlashText and DrawScreen check for that, but most other draw calls do not.
				try {
					HudBuffer = BufferContext.Allocate(form.CreateGraphics(), form.DisplayRectangle);
					SceneBuffer = BufferContext.Allocate(ScreenPanel.CreateGraphics(), ScreenPanel.DisplayRectangle);

					#endregion

				} catch {
				}
			}//ループ前のみ
			LayoutDone = true;
        
	}
	/// <summary>
	/// The ratios are measured against the size captured in InitializeLayout. For example, a
	/// 500x400 size against 1000x800 gives 0.5 and 0.5. ScreenPanel is then placed under the scaled
	/// top strip, over the main region.
	/// </summary>
	virtual public void ApplyLayout(Size size) {
		float xx = ((float)size.Width / (float)this.ClientSize.Width);
		float yy = ((float)size.Height / (float)this.ClientSize.Height);
		ScaleX = xx;
		ScaleY = yy;
		ScaledTop = ScaleRect(TopRegion, xx, yy);
		ScaledMain = ScaleRect(MainPanel, xx, yy);
		ScaledSide = ScaleRect(SidePanel, xx, yy);
		ScaledBottom = ScaleRect(BottomRegion, xx, yy);
		ScaledCenter = ScaleRect(CenterArea, xx, yy);
		ScaledCards = ScaleRect(CardRegion, xx, yy);
		ScaledCardsCopy = ScaleRect(CardRegionCopy, xx, yy);
		ScreenPanel.Left = ScaledMain.Left;
		ScreenPanel.Top = ScaledTop.Bottom;
		ScreenPanel.Width = ScaledMain.Width;
		ScreenPanel.Height = ScaledMain.Height;
	}
	//広げ率に応じて変更する
	private System.Drawing.Rectangle ScaleRect(Rectangle arct, float hr, float yy) {
		return new Rectangle((int)(arct.X * hr), (int)(arct.Y * yy), (int)(arct.Width * hr), (int)(arct.Height * yy));
	}
	public bool IsHandleCreated() {
		return handleCreated;
	}
	virtual public bool IsReady() {
		if(!LayoutDone) {
			return false;
		}
		return true;

	}
	/// <summary>
	/// With a handle, Host clears the screen. Without one, the GDI+ scene buffer is cleared, which
	/// needs the layout to be done.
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
	/// 0, y). Everything is divided by WorldScale. For example, x=200, y=300 and rad=0 give an eye
	/// at (10, 2, 10) looking at (10, 0, 15).
	/// </summary>
	public void DrawRotatedScene(Rectangle roiCenter, int x, int y, double rad, float s) {
		var xx = 0;
		var yy = 0;
		xx = x;
		yy = y;

		if(IsHandleCreated()) {
			//3dの回転
			Point pp = default(Point);
			pp.X = xx + (int)(System.Math.Sin(rad) * (-100));
			pp.Y = yy + (int)(System.Math.Cos(rad) * (-100));
			this.Host.SetCamera(pp.X / WorldScale, 2, pp.Y / WorldScale, (xx / WorldScale), 0, yy / WorldScale);

		} else {
			PointF cnt = new PointF(roiCenter.Width / 2F, roiCenter.Height / 2F);


			// The reset is needed because the transforms below are cumulative, and without it each
			// frame would stack on the last.
			SceneBuffer.Graphics.ResetTransform();
			SceneBuffer.Graphics.TranslateTransform(cnt.X - xx, cnt.Y - yy);

			//最初に移動
			SceneBuffer.Graphics.TranslateTransform(-cnt.X, -cnt.Y, System.Drawing.Drawing2D.MatrixOrder.Append);

			//動的描画データを更新
			DrawOverlays();
			//文字を描画
			this.DrawTextItems(xx, yy);
			//画像を描画
			DrawImageItems(xx, yy);
			//回転

			SceneBuffer.Graphics.RotateTransform((float)(-rad), System.Drawing.Drawing2D.MatrixOrder.Append);
			//位置を戻す
			SceneBuffer.Graphics.TranslateTransform(cnt.X, cnt.Y, System.Drawing.Drawing2D.MatrixOrder.Append);

			// Scaling is appended when either axis differs from 1 and both are positive.
			if((ScaleX != 1 || ScaleY != 1) && ScaleX > 0 && ScaleY > 0) {
				SceneBuffer.Graphics.ScaleTransform(ScaleX, ScaleY, System.Drawing.Drawing2D.MatrixOrder.Append);
			}
		}
	}
	public void DrawTextItems(int cx, int cy) {
		for(var i = 0; i < this.TextItems.Count; i++) {
			var xxp = this.TextItems[i];
			SceneBuffer.Graphics.DrawString(xxp.Text, xxp.Font, xxp.Brush, xxp.X + cx, xxp.Y + cy);
		}
	}
	public void DrawImageItems(int cx, int cy) {
		for(var i = 0; i < this.ImageItems.Count; i++) {
			var xxq = this.ImageItems[i];
			System.Drawing.Rectangle rc = new Rectangle(xxq.Bounds.X + cx, xxq.Bounds.Y + cy, xxq.Bounds.Width, xxq.Bounds.Height);
			if(xxq.Picture != null) {
				SceneBuffer.Graphics.DrawImage(xxq.Picture, rc);
			}
		}
	}
	/// <summary>
	/// SceneBuffer is always copied to its control first. Host presents only after a handle exists.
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
	public void RenderOverlay() {
		// 画像バッファを画面に描画
		HudBuffer.Render();

	}
	#endregion
	#region 画像定義
	/// <summary>
	/// Trims the stored text. The bottom box is always repainted, so an empty message clears it.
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
		mainText = mainText.Trim();
		HudBuffer.Graphics.FillRectangle(FillBrush, ScaledBottom);
		HudBuffer.Graphics.DrawRectangle(MediumPlumPen, ScaledBottom);
		if(mainText != string.Empty) {
			DrawTextAt(HudBuffer.Graphics, mainText, FontSize50, TextBrush, ScaledBottom.X, ScaledBottom.Y, ScaledBottom.Width, ScaledBottom.Height);
		}
	}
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
		// The top strip is repainted before the expiry checks, so an expired or unset message is
		// erased. flashExpire 0 means none is set.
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
	public void DrawTextAt(Graphics gra, string s, Font fn, Brush b, int x, int y, int w, int h) {
		Rectangle rc = new Rectangle(x, y, w, h);
		DrawWrappedText(gra, s, fn, b, rc);
	}
	//文字列の幅はみ出し
	public void DrawWrappedText(Graphics gra, string s, Font fn, Brush b, Rectangle rc) {
		int i;//カウンター

		string s2 = string.Empty;
		int my = 0;
		//１文字ずつ、判定して、文字が幅を超えてると、
		//改行する
		for(i = 0; i < s.Length; i++) {
			if(gra.MeasureString(s2 + s[i].ToString(), fn).Width > rc.Width) {
				//改行する

				gra.DrawString(s2, fn, b, rc.Left, rc.Top + my);
				s2 = s[i].ToString();
				//縦に加算
				my += (int)(gra.MeasureString(s2, fn).Height * 1.2f);

			} else {
				s2 += s[i].ToString();
			}
		}
		if(s2 != string.Empty) {
			gra.DrawString(s2, fn, b, rc.Left, rc.Top + my);
		}
	}
	public void DrawTextLine(Graphics gra, string s, Font fn, Brush b, Rectangle rc) {
		gra.DrawString(s, fn, b, rc.Left, rc.Top);
	}
	#endregion
	public int CountPickedIds() {
		return pickedIds.Count;
	}
	public void SetStatus(string text) {
		//ステータス表示メッセージ
		statusText = text;
		IsReady();
	}
	public void DrawPicture(Image c, Rectangle roi) {
		if(c == null) {
			return;
		}
		//ビットマップ座標系では、Transformに座標が対応していない
		#region ビUǭ
		if(!LayoutDone) {//まだ、未処理のとき
			return;
		}

		SceneBuffer.Graphics.DrawImage(c, roi);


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
		Point[] mapped = (Point[])points.Clone();
		world.TransformPoints(mapped);
		SceneBuffer.Graphics.ResetTransform();
		SceneBuffer.Graphics.DrawImage(img, mapped);
		SceneBuffer.Graphics.Transform = world;

		#endregion
	}

	#region 描画関係二次的な段
	public void SetTextLines(List<Card> er) {
		string se = CardFormatter.ToText(er);
		ShowMainText(se);
	}
	public void ShowMainText(string text) {
		mainText = text;
		DrawMainText();
		RenderOverlay();
	}
	public string GetMainText() {
		return mainText;
	}
	/// <summary>
	/// The message expires in seconds times 1000 milliseconds after now. For example, 3 gives
	/// TickCount plus 3000.
	/// </summary>
	public void ShowFlashText(string text, int seconds) {
		//表示時間
		flashText = text;
		flashExpire = seconds * 1000 + Environment.TickCount;
		DrawFlashText();
		RenderOverlay();
	}
	#endregion

	#region キーシステム

	/// <summary>
	/// Ids that are already present are ignored, so the list holds no duplicates.
	/// </summary>
	public void AddPickedId(int i) {
		if(pickedIds.IndexOf(i) > -1) {
			return;
		}
		pickedIds.Add(i);
	}
	public void ClearPickedIds() {
		pickedIds.Clear();
	}

	public void SetSlotBounds(int slot, Rectangle bounds) {
		for(int i = 0; i < slots.Count; i++) {
			if(slot == slots[i].ajf) {
				SlotEntry ix = slots[i];
				ix.aje = bounds;
				slots[i] = ix;
				return;
			}
		}
	}

	/// <summary>
	/// Slots are kept but given an empty rectangle, and all overlays and queued items are dropped.
	/// </summary>
	public void ResetSlots() {
		//表示をなくする
		for(int i = 0; i < slots.Count; i++) {
			SlotEntry ix = slots[i];
			ix.aje = new Rectangle(0, 0, 0, 0);
			slots[i] = ix;
		}
		ClearOverlay(-1);
		ClearImageItems();
		ClearTextItems();
	}
	#endregion

	//特殊フィルター処理
	private Image ToGrayscale(string path) {
		var im = Image.FromFile(path);
		if(im == null) {
			return null;
		}
		int width;
		int height;
		System.Drawing.Imaging.ImageAttributes ia = default(System.Drawing.Imaging.ImageAttributes);
		//NTSC
		System.Drawing.Imaging.ColorMatrix cm = new System.Drawing.Imaging.ColorMatrix(
															new float[][] {
														new float[] {0.298912f,0.298912f, 0.298912f, 0, 0},
														new float[] {0.586611f, 0.586611f, 0.586611f, 0, 0},
														new float[] {0.114478f, 0.114478f, 0.114478f, 0, 0},
														new float[] {0, 0, 0, 1, 0},
														new float[] {0, 0, 0, 0, 1}});
		ia = new System.Drawing.Imaging.ImageAttributes();
		ia.SetColorMatrix(cm);
		width = im.Width;
		height = im.Height;
		Bitmap bmp = new Bitmap(width, height);
		Graphics gp = Graphics.FromImage(bmp);
		gp.DrawImage(im,
			   new Rectangle(0, 0, width, height), 0, 0,
			   width, height,
			GraphicsUnit.Pixel, ia);
		gp.Dispose();
		im.Dispose();
		return bmp;
	}
	#region 選択画面関連

	public void SetSingleLine(string s) {
		textLines.Clear();
		if(s.Length > 0) {
			textLines.Add(s);
		}
	}
	public void SetTextLines(List<string> st) {
		textLines = st;
	}
	/// <summary>
	/// Lines are drawn 70 pixels apart, whatever the font height, starting at the top of the card
	/// region copy.
	/// </summary>
	public void DrawTextLines() {
		if(textLines.Count == 0) {
			return;
		}
		HudBuffer.Graphics.FillRectangle(FillBrush, ScaledCardsCopy);
		HudBuffer.Graphics.DrawRectangle(MediumPlumPen, ScaledCardsCopy.Left, ScaledCardsCopy.Top, ScaledCardsCopy.Width, ScaledCardsCopy.Height);
		for(int i = 0; i < textLines.Count; i++) {

			HudBuffer.Graphics.DrawString(textLines[i], FontSize50, HighlightBrush, ScaledCardsCopy.Left, ScaledCardsCopy.Top + (i * 70));
		}
	}
	#endregion
	#region 選択画面
	public void DrawFirstSelection() {
		DrawScreen(SceneBuffer, ZeroOriginRect(ScaledMain), 選択画面.選択1);
	}
	public void DrawCardSelection() {
		//カード型で表示 1
		DrawScreen(HudBuffer, ScaledBottom, 選択画面.カード1);
	}
	/// <summary>
	/// Each menu level from 0 to avc() is drawn 50 pixels further in and down than the last. For
	/// example, level 2 starts at an offset of 100 and is 100 narrower and shorter. Returns true
	/// only if at least one entry was drawn.
	/// </summary>
	public bool DrawScreen(BufferedGraphics g, Rectangle rc, 選択画面 screen) {
		int x;
		MenuScreen xl;
		int j;
		int sptx;
		SolidBrush b;
		string ss;
		bool ret = false;
		int s1 = (int)screen;
		if(g == null) {
			return false;
		}
		if(!LayoutDone) {
			return false;
		}
		xl = screens[s1];
		if(xl == null) {
			return false;
		}
		b = null;
		//ここでリセットが必要
		g.Graphics.ResetTransform();
		for(sptx = 0; sptx < xl.Root.CountSelectedDepth() + 1; sptx++) {
			MenuNode sps = xl.Root.FindSelectedChildByLevel(sptx);
			if(sps.HasEntries()) {
				j = sptx * 50;
				Rectangle rp = new Rectangle(rc.Left + j, rc.Top + j, rc.Width - j, rc.Height - j);
				sps.SetBounds(rp);
				g.Graphics.FillRectangle(FillBrush, rp);
				g.Graphics.DrawRectangle(MediumPlumPen, rp);
				for(x = 0; x < sps.GetEntryCount(); x++) {

					CardLabel ctg = sps.GetEntry(x);
					ss = ctg.GetText();
					Rectangle rcp = ctg.GetBounds();
					//描画エリアを指定して描画
					if(sps.IsSelectedIndex(x)) {

						b = HighlightBrush;
					} else {
						b = TextBrush;
					}
					if(sps.HasChildren(x)) {
						ss += StringTable.Lookup(96626366);
					}
					// An entry with no width is counted but not drawn.
					if(rcp.Width > 0) {
						DrawTextLine(g.Graphics, ss, FontSize50, b, rcp);
					}
					ret = true;
				}
			}
		}
		return ret;
	}
	public List<Card> GetCards(int x) {
		return DealCards(x, 1);
	}
	public List<Card> DealCards(int x, int y) {
		List<Card> ret = null;
		if(screens[CurrentScreenIndex()] != null) {
			screens[CurrentScreenIndex()].Focus().MoveSelection(x, y);
			ret = screens[CurrentScreenIndex()].Focus().GetSelectedCards();
			ShowMainText(screens[CurrentScreenIndex()].GetSelectedText());
		}
		IsReady();
		return ret;
	}
	public List<Card> TakeCards(int i) {
		List<Card> ret = null;
		if(screens[CurrentScreenIndex()] != null) {
			if(screens[CurrentScreenIndex()].ChangeLevel(i)) {
				ret = screens[CurrentScreenIndex()].Focus().GetSelectedCards();
				ShowMainText(screens[CurrentScreenIndex()].GetSelectedText());
			}
		}
		IsReady();
		return ret;
	}
	public void PlaceCard(int i, int j) {
		if(screens[CurrentScreenIndex()] != null) {
			screens[CurrentScreenIndex()].Focus().SelectEntryAt(i, j);
		}
		IsReady();
	}
	public void PlaceCardNow(int i, int j) {
		PlaceCard(i, j);
	}
	#endregion

	#region 設定変更用関数
	public Rectangle GetControlBounds(Control c) {
		return new Rectangle(0, 0, c.Width, c.Height);
	}
	public Rectangle ZeroOriginRect(Rectangle r) {
		return new Rectangle(0, 0, r.Width, r.Height);
	}
	public PointF ToPointF(Point p) {
		return new PointF(p.X, p.Y);
	}
	public string CardsToText(List<Card> er) {
		return CardFormatter.ToText(er);
	}
	public int GetSelectedIndex() {
		if(screens[CurrentScreenIndex()] == null) {
			return -1;
		}
		return screens[CurrentScreenIndex()].GetSelectedKey();
	}
	public bool HasSelection() {
		if(screens[CurrentScreenIndex()] == null) {
			return false;
		}
		return screens[CurrentScreenIndex()].Root.HasEntries();
	}
	public bool IsFinished() {
		if(screens[CurrentScreenIndex()] == null) {
			return false;
		}
		return screens[CurrentScreenIndex()].IsLeafSelected();
	}
	public bool IsCardMode() {
		if(screens[CurrentScreenIndex()] == null) {
			return false;
		}
		if(screens[CurrentScreenIndex()].Focus().GetLayout() == MenuNode.LayoutMode.Horizontal) {
			return true;
		}
		return false;
	}
	/// <summary>
	/// Releasing calls cgo, empties the slot, and then removes every stack entry for this screen.
	/// </summary>
	public void ReleaseScreen() {
		if(screens[CurrentScreenIndex()] != null) {
			screens[CurrentScreenIndex()].Clear();
			screens[CurrentScreenIndex()] = null;
			PopScreen();
		}
	}
	public void ClearScreen(選択画面 screen) {
		int intIndex = EnsureScreen(screen);
		screens[intIndex].Clear();
	}
	public void SetCardMode(選択画面 screen, int i, MenuNode.LayoutMode d) {
		int intIndex = EnsureScreen(screen);
		screens[intIndex].Root.SetLayoutByKey(i, d);
	}
	public void SetScreenItems(選択画面 screen, int mx, int my, List<Card> r) {
		SetScreenItemsWithSecond(screen, mx, my, r, null);
	}
	public void SetScreenItemsWithSecond(選択画面 screen, int mx, int my, List<Card> r, List<Card> r2) {
		SetScreenItemsWithThird(screen, mx, my, r, r2, null);
	}
	public void SetScreenItemsWithThird(選択画面 screen, int mx, int my, List<Card> r, List<Card> r2, List<Card> r3) {
		SetScreenItemsWithFourth(screen, mx, my, r, r2, r3, null);
	}
	public void SetScreenItemsWithFourth(選択画面 screen, int mx, int my, List<Card> r, List<Card> r2, List<Card> r3, List<Card> r4) {
		SetScreenItemsWithFifth(screen, mx, my, r, r2, r3, r4, null);
	}
	public void SetScreenItemsWithFifth(選択画面 screen, int mx, int my, List<Card> r, List<Card> r2, List<Card> r3, List<Card> r4, List<Card> r5) {
		SetScreenItemsWithSixth(screen, mx, my, r, r2, r3, r4, r5, null);
	}
	public void SetScreenItemsWithSixth(選択画面 screen, int mx, int my, List<Card> r, List<Card> r2, List<Card> r3, List<Card> r4, List<Card> r5, List<Card> r6) {
		int intIndex = EnsureScreen(screen);
		screens[intIndex].AddEntry(mx, my, r, r2, r3, r4, r5, r6);
		PushScreen(screen);
	}
	private int EnsureScreen(選択画面 screen) {
		int ret = (int)screen;
		if(screens[ret] == null) {
			screens[ret] = new MenuScreen();
		}
		return ret;
	}
	/// <summary>
	/// The same screen is never pushed twice in a row, but it can appear more than once further
	/// down.
	/// </summary>
	private void PushScreen(選択画面 screen) {
		//FILO方式で保存する
		int cnt = screenStack.Count;
		if(cnt > 0 && screenStack[cnt - 1] == (int)screen) {
			return;
		}
		screenStack.Add((int)screen);
	}
	/// <summary>
	/// With an empty stack this returns 0, which is the first 選択画面 value, not a "none" marker.
	/// </summary>
	private int CurrentScreenIndex() {
		int ret = screenStack.Count;
		if(ret > 0) {
			ret = screenStack[ret - 1];
		}
		return ret;
	}
	private void PopScreen() {
		int intIndex = CurrentScreenIndex();
		for(var i = screenStack.Count - 1; i > -1; i--) {
			if(screenStack[i] == intIndex) {
				screenStack.RemoveAt(i);
			}
		}
	}

	public List<Card> GetCurrentCards() {
		int intIndex = CurrentScreenIndex();
		if(screens[intIndex] == null) {
			return null;
		}
		return screens[intIndex].Focus().GetSelectedCards();

	}
	#endregion

	#region フォントサイズを指定してみる
	/// <summary>
	/// The fixed sizes are checked first, but the cache scan always runs afterwards and its result
	/// replaces theirs. The scan returns a cached font of the same size, or fills the first empty
	/// slot with a new one. When all 20 slots are full with other sizes, a fixed-size match is
	/// kept; otherwise a new uncached font is made.
	/// </summary>
	public System.Drawing.Font GetFont(int i2) {
		//フォントサイズを返す。
		//必要なフォントサイズを作成する
		int p;
		Font ret = null;
		if(i2 == 10) {
			ret = FontSize10;
		}
		if(i2 == 20) {
			ret = FontSize20;
		}
		if(i2 == 30) {
			ret = FontSize30;
		}
		if(i2 == 50) {
			ret = FontSize50;
		}
		if(i2 == 100) {
			ret = FontSize100;
		}
		if(i2 == 200) {
			ret = FontSize200;
		}
		for(p = 0; p < FontCache.Length; p++) {
			if(FontCache[p] == null) {
				ret = new Font("ＭＳ　ゴシック", i2);
				FontCache[p] = ret;
				break;
			} else {
				if(FontCache[p].Size == i2) {
					ret = FontCache[p];
					break;
				}
			}
		}
		if(ret == null) {
			ret = new Font("ＭＳ　ゴシック", i2);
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
	/// ExpireTick 0 means the overlay never expires. Mode 0 draws Picture in Bounds, and mode 1
	/// draws Text at X and Y.
	/// </summary>
	public sealed class TimedOverlay {
		public int Slot;//アイテム番号
		public bool IsActive;
		public int ExpireTick; // Timeで指定
		public int Mode;//0:画像 1:文字
		public string Text;//文字描画用変数
		public Brush TextBrush;
		public int X;//cx
		public int Y;//cy
		public int FontSize;//フォントサイズ
		public Image Picture;
		public Rectangle Bounds;
	}
	/// <summary>
	/// A negative idx clears every entry. Otherwise idx must be within the array of 100.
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
	/// 600x480 gives (100, 80, 400, 320). When p is zero or less, the overlay stays until it is
	/// cleared.
	/// </summary>
	public void ShowImageOverlay(int idx, Image b, Rectangle c, int p) {
		if(c == Rectangle.Empty) {
			c = new Rectangle(ScaledMain.Width / 6, ScaledMain.Height / 6, (ScaledMain.Width / 6) * 4, (ScaledMain.Height / 6) * 4);
		}
		if(TimedOverlays[idx] == null) {
			TimedOverlays[idx] = new TimedOverlay();
		}
		TimedOverlays[idx].Picture = b;
		TimedOverlays[idx].Bounds = c;
		TimedOverlays[idx].ExpireTick = 0;
		if(p > 0) {
			TimedOverlays[idx].ExpireTick = Environment.TickCount + (p * 1000);
		}
		TimedOverlays[idx].Mode = 0;
	}
	public void ShowTextOverlay(int idx, string st, Brush b, int x, int y, int sz, int p) {
		if(TimedOverlays[idx] == null) {
			TimedOverlays[idx] = new TimedOverlay();
		}
		TimedOverlays[idx].Text = st;
		TimedOverlays[idx].TextBrush = b;
		TimedOverlays[idx].X = x;
		TimedOverlays[idx].Y = y;
		TimedOverlays[idx].FontSize = sz;
		TimedOverlays[idx].ExpireTick = 0;
		if(p > 0) {
			TimedOverlays[idx].ExpireTick = Environment.TickCount + (p * 1000);
		}
		TimedOverlays[idx].Mode = 1;

	}
	/// <summary>
	/// Rebuilds the item lists from the overlays every frame. Expired entries are removed as they
	/// are found, and items added by callers before this call are discarded.
	/// </summary>
	public void DrawOverlays() {
		//かならず最初に、Rendering前に毎フレーム実行しDynamicバッファーを初期化
		ClearTextItems();
		ClearImageItems();
		//コレクションの数分ループ
		for(var i = 0; i < TimedOverlays.Length; i++) {
			var rr = TimedOverlays[i];
			if(rr != null) {
				if(rr.ExpireTick > 0 && rr.ExpireTick < Environment.TickCount) {
					//指定時間がすぎたので、消す
					ClearOverlay(i);
				} else {
					if(rr.Mode == 0) {
						//イメージ描画
						AddImageItem(rr.Picture, rr.Bounds);
					}
					if(rr.Mode == 1) {
						//テキストイメージ描画
						AddTextItem(rr.Text, rr.TextBrush, rr.X, rr.Y, rr.FontSize);
					}
				}
			}
		}
	}
	public void AddImageItem(Image im, Rectangle rc) {
		ImageItem nn = new ImageItem();
		nn.Picture = im;
		nn.Bounds = new Rectangle(rc.X, rc.Y, rc.Width, rc.Height);
		ImageItems.Add(nn);
	}
	public void AddTextItem(string st, Brush b, int cx, int cy, int sz) {
		TextItem zz = new TextItem();
		zz.Text = st;
		zz.Brush = b;
		zz.X = cx;
		zz.Y = cy;
		zz.Font = GetFont(sz);
		TextItems.Add(zz);
	}
	public sealed class ImageItem {
		public Image Picture;
		public Rectangle Bounds;
	}
	public sealed class TextItem {
		public string Text;
		public Brush Brush;
		public int X;
		public int Y;
		public Font Font;
	}
	#endregion
}
