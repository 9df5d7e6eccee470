/*
 * Tests two views laid out on a 606x475 host: CardBoardView, a menu of card entries arranged in
 * levels by parent key, and BoardView, which draws a course and car pieces into a scene buffer.
 * Helpers build one-card lists, turn cards back into text, lay a view out, and render SceneBuffer
 * into a bitmap whose pixels are checked. Race loads course 1/1 with three cars and syncs them
 * into a BoardView, and Count tallies pixels of one exact colour.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Xunit;

public class ViewTests
{
	private static List<Card> Cards(string text)
	{
		return new List<Card> { new Card { Text = text } };
	}

	private static string Text(List<Card> cards)
	{
		// Null passes through so asserts can check that a call gave no cards.
		return cards == null ? null : CardFormatter.ToText(cards);
	}

	/// <summary>
	/// A view laid out on a 606x475 control, its scene on a LayerPanel.
	/// </summary>
	private static T LaidOut<T>(T view) where T : CardBoardView
	{
		// Pixel coordinates used below, such as (20, 100), rely on this host size.
		UserControl host = new UserControl { Size = new Size(606, 475) };
		view.ScreenPanel = new LayerPanel();
		host.Controls.Add(view.ScreenPanel);
		view.InitializeLayout(host);
		return view;
	}

	private static Bitmap Scene(CardBoardView view)
	{
		// The bitmap takes the size of ScaledMain, so pixel checks use scaled coordinates.
		Bitmap bitmap = new Bitmap(view.ScaledMain.Width, view.ScaledMain.Height);
		using (Graphics g = Graphics.FromImage(bitmap))
		{
			view.SceneBuffer.Render(g);
		}
		return bitmap;
	}

	[Fact]
	public void SelectionScreenTakesAndMovesTheSelectionThroughItsLevels()
	{
		CardBoardView view = LaidOut(new CardBoardView());
		// On an empty view a move gives null and the selected key is -1.
		Assert.Null(view.MoveSelection(1));
		Assert.Equal(-1, view.GetSelectedKey());
		// Arguments are screen, parent key, key, then cards; extra cards are appended, so "b1" and
		// "!" read as "b1!". Keys 21 and 22 sit under key 20; no entry has key 99.
		view.AddEntry(選択画面.選択1, 0, 10, Cards("a"));
		view.AddEntry(選択画面.選択1, 0, 20, Cards("b"));
		view.AddEntry(選択画面.選択1, 20, 21, Cards("b1"), Cards("!"));
		view.AddEntry(選択画面.選択1, 20, 22, Cards("b2"));
		view.AddEntry(選択画面.選択1, 99, 23, Cards("lost"));
		Assert.Equal(10, view.GetSelectedKey());
		// Key 10 has no children, so there is no level below it.
		Assert.Null(view.ChangeLevel(1));
		Assert.Equal("b", Text(view.MoveSelection(1)));
		Assert.Equal("b", view.GetMainText());
		// Moving past the last entry of a level stays on it.
		Assert.Equal("b", Text(view.MoveSelection(1)));
		Assert.False(view.IsLeafSelected());
		Assert.Equal("b1!", Text(view.ChangeLevel(1)));
		Assert.Equal(21, view.GetSelectedKey());
		Assert.Equal("b2", Text(view.MoveSelection(1, -1)));
		Assert.Equal(22, view.GetSelectedKey());
		Assert.True(view.IsLeafSelected());
		Assert.Equal("b", Text(view.ChangeLevel(0)));
		Assert.Null(view.ChangeLevel(0));
		Assert.Equal("a", Text(view.MoveSelection(0, -1)));

		// Clears to black so the drawn first selection shows as a non-black pixel at (20, 100); a
		// click there then selects key 20, although key 10 was selected.
		view.SceneBuffer.Graphics.Clear(Color.Black);
		view.DrawFirstSelection();
		Assert.NotEqual(Color.Black.ToArgb(), Scene(view).GetPixel(20, 100).ToArgb());
		view.SelectEntryAt(20, 100);
		Assert.Equal(20, view.GetSelectedKey());

		// After clearing, the main text is empty and the key is -1; after releasing, there are no
		// current cards at all.
		view.ClearScreen(選択画面.選択1);
		Assert.False(view.HasEntries());
		Assert.Null(view.MoveSelection(1));
		Assert.Equal(string.Empty, view.GetMainText());
		Assert.Equal(-1, view.GetSelectedKey());
		view.ReleaseScreen();
		Assert.Null(view.GetCurrentCards());
	}

	[Fact]
	public void CardScreenLaysItsEntriesSideBySide()
	{
		CardBoardView view = LaidOut(new CardBoardView());
		view.AddEntry(選択画面.カード1, 0, 1, Cards("deck"));
		// The layout is set on key 1 before its children exist, and shows as horizontal only once
		// that level is entered.
		view.SetLayoutByKey(選択画面.カード1, 1, MenuNode.LayoutMode.Horizontal);
		view.AddEntry(選択画面.カード1, 1, 2, Cards("x"));
		view.AddEntry(選択画面.カード1, 1, 3, Cards("y"));
		Assert.False(view.IsHorizontalLayout());
		Assert.Equal("x", Text(view.ChangeLevel(1)));
		Assert.True(view.IsHorizontalLayout());
		Assert.Equal("y", Text(view.MoveSelection(1)));
		Assert.True(view.DrawScreen(view.HudBuffer, view.ScaledBottom, 選択画面.カード1));
	}

	/// <summary>
	/// Course 1/1 with three cars on the starting grid in colours 2, 3 and 4, the first the
	/// player's; art is looked for under basePath (null: the exe's folder, where the placeholders are).
	/// </summary>
	private static BoardView Race(string basePath, out List<Route> cars)
	{
		// Art is looked for relative to the test binaries' folder when basePath is null.
		Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;
		TrackBoard board = TestSupport.Load(1, 1);
		TrafficSimulation sim = TestSupport.Field(board, 3);
		sim.RelayoutAll();
		cars = sim.VehicleList();
		for (int i = 0; i < cars.Count; i++)
		{
			// Cars get colours 2, 3, 4 and icons 1, 2, 3 in list order.
			cars[i].State.ColorIndex = i + 2;
			cars[i].State.Icon = (IconKind)(i + 1);
		}
		BoardView view = LaidOut(new BoardView());
		view.basePath = basePath;
		view.SetBoard(board);
		view.SyncPieces(cars);
		view.OnInitialize();
		view.SyncPieces(cars);
		// The player's car is the selected piece; the board test finds red at the scene's centre.
		view.selectedId = cars[0].State.Id;
		return view;
	}

	private static int Count(Bitmap bitmap, Color color)
	{
		int count = 0;
		for (int x = 0; x < bitmap.Width; x++)
		{
			for (int y = 0; y < bitmap.Height; y++)
			{
				if (bitmap.GetPixel(x, y).ToArgb() == color.ToArgb())
				{
					count++;
				}
			}
		}
		return count;
	}

	[Fact]
	public void BoardDrawsTheCourseAndTheCarsAroundThePlayersCar()
	{
		List<Route> cars;
		BoardView view = Race(null, out cars);
		Assert.True(view.RenderFrame());
		Assert.True(view.RenderFrame());
		Bitmap scene = Scene(view);
		Assert.Equal(Color.Red.ToArgb(), scene.GetPixel(view.ScaledMain.Width / 2, view.ScaledMain.Height / 2).ToArgb());
		// Exact-colour counts with loose thresholds check that the course and the art were drawn
		// without fixing their layout.
		Assert.True(Count(scene, Color.LightGray) > 1000);
		Assert.True(Count(scene, Color.Gray) > 1000);
		Assert.True(Count(scene, Color.Black) > 1000);
		Assert.True(Count(scene, Color.Yellow) + Count(scene, Color.Green) > 50);
	}

	[Fact]
	public void CarMarksFollowTheirStatusAndPiecesComeAndGo()
	{
		List<Route> cars;
		BoardView view = Race(null, out cars);
		Status status = cars[1].State;
		// Effects expiring at int.MaxValue stay active for the whole test; with them the piece has
		// six items, the last two drawn with the blue and black pens.
		status.Health = -25;
		status.BoostCount = 1;
		status.Effects[CodeValues.Oil].Expires = int.MaxValue;
		status.Effects[CodeValues.Guard].Expires = int.MaxValue;
		view.SyncPiece(status);
		List<BoardView.DrawItem> items = view.Pieces[1].Items;
		Assert.Equal(6, items.Count);
		Assert.Same(view.MediumBluePen, items[4].Pen);
		Assert.Same(view.MediumBlackPen, items[5].Pen);
		// Adding the anchor effect hides the piece.
		status.Effects[CodeValues.Anchor].Expires = int.MaxValue;
		view.SyncPiece(status);
		Assert.True(view.Pieces[1].Hidden);
		cars[2].State.IsGhost = true;
		view.SyncPiece(cars[2].State);
		// A ghost car's image shows colour (100, 228, 100) at pixel (8, 8).
		Assert.Equal(Color.FromArgb(100, 228, 100).ToArgb(), ((Bitmap)view.Pieces[2].Items[0].Image).GetPixel(8, 8).ToArgb());

		Target item = new Target { Id = 7, Icon = (IconKind)11 };
		view.SyncSecondaryPiece(item);
		// Syncing the same Id twice keeps a single secondary piece.
		view.SyncSecondaryPiece(item);
		Assert.Single(view.secondaryPieces);
		view.RemovePiece(1, 7);
		Assert.Empty(view.secondaryPieces);
		// Removing a car by its Id leaves two of the three pieces.
		view.RemovePiece(0, cars[1].State.Id);
		Assert.Equal(2, view.Pieces.Count);
		Assert.True(view.RenderFrame());
	}

	[Fact]
	public void MissingArtAndAMissingPlayerLeavePicturesOutWithoutFailing()
	{
		List<Route> cars;
		// An art path that does not exist leaves no icons loaded, and the race still builds.
		BoardView view = Race("missing/", out cars);
		Assert.Empty(view.Icons);
		view.selectedId = -1;
		view.ShowText(StatusCodes.Archived, "x", 0);
		Assert.True(view.RenderFrame());
		Assert.True(view.RenderFrame());
		// The text shown with StatusCodes.Archived and 0 as its last argument is gone after two
		// frames.
		Assert.Empty(view.TextItems);
		Bitmap scene = Scene(view);
		Assert.True(Count(scene, Color.LightGray) > 1000);
		// Without art the course is still drawn, but no yellow or green pixel appears.
		Assert.Equal(0, Count(scene, Color.Yellow) + Count(scene, Color.Green));
	}

	[Fact]
	public void SceneIsScaledWhenTheWindowIsResizedAlongOneAxis()
	{
		List<Route> cars;
		BoardView view = Race(null, out cars);
		// Width is halved first, then height; the player's car must stay red at the centre each
		// time.
		foreach (Size size in new[] { new Size(303, 475), new Size(606, 238) })
		{
			view.ApplyLayout(size);
			Assert.True(view.RenderFrame());
			Assert.True(view.RenderFrame());
			Bitmap scene = Scene(view);
			Assert.Equal(Color.Red.ToArgb(), scene.GetPixel(view.ScaledMain.Width / 2, view.ScaledMain.Height / 2).ToArgb());
		}
	}
}
