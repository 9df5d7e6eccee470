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
		return cards == null ? null : CardFormatter.bxl(cards);
	}

	/// <summary>
	/// A view laid out on a 606x475 control, its scene on a LayerPanel.
	/// </summary>
	private static T LaidOut<T>(T view) where T : CardBoardView
	{
		UserControl host = new UserControl { Size = new Size(606, 475) };
		view.ScreenPanel = new LayerPanel();
		host.Controls.Add(view.ScreenPanel);
		view.InitializeLayout(host);
		return view;
	}

	private static Bitmap Scene(CardBoardView view)
	{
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
		Assert.Null(view.GetCards(1));
		Assert.Equal(-1, view.GetSelectedIndex());
		view.SetScreenItems(選択画面.選択1, 0, 10, Cards("a"));
		view.SetScreenItems(選択画面.選択1, 0, 20, Cards("b"));
		view.SetScreenItemsWithSecond(選択画面.選択1, 20, 21, Cards("b1"), Cards("!"));
		view.SetScreenItems(選択画面.選択1, 20, 22, Cards("b2"));
		view.SetScreenItems(選択画面.選択1, 99, 23, Cards("lost"));
		Assert.Equal(10, view.GetSelectedIndex());
		Assert.Null(view.TakeCards(1));
		Assert.Equal("b", Text(view.GetCards(1)));
		Assert.Equal("b", view.GetMainText());
		Assert.Equal("b", Text(view.GetCards(1)));
		Assert.False(view.IsFinished());
		Assert.Equal("b1!", Text(view.TakeCards(1)));
		Assert.Equal(21, view.GetSelectedIndex());
		Assert.Equal("b2", Text(view.DealCards(1, -1)));
		Assert.Equal(22, view.GetSelectedIndex());
		Assert.True(view.IsFinished());
		Assert.Equal("b", Text(view.TakeCards(0)));
		Assert.Null(view.TakeCards(0));
		Assert.Equal("a", Text(view.DealCards(0, -1)));

		view.SceneBuffer.Graphics.Clear(Color.Black);
		view.DrawFirstSelection();
		Assert.NotEqual(Color.Black.ToArgb(), Scene(view).GetPixel(20, 100).ToArgb());
		view.PlaceCard(20, 100);
		Assert.Equal(20, view.GetSelectedIndex());

		view.ClearScreen(選択画面.選択1);
		Assert.False(view.HasSelection());
		Assert.Null(view.GetCards(1));
		Assert.Equal(string.Empty, view.GetMainText());
		Assert.Equal(-1, view.GetSelectedIndex());
		view.ReleaseScreen();
		Assert.Null(view.GetCurrentCards());
	}

	[Fact]
	public void CardScreenLaysItsEntriesSideBySide()
	{
		CardBoardView view = LaidOut(new CardBoardView());
		view.SetScreenItems(選択画面.カード1, 0, 1, Cards("deck"));
		view.SetCardMode(選択画面.カード1, 1, MenuNode.LayoutMode.Horizontal);
		view.SetScreenItems(選択画面.カード1, 1, 2, Cards("x"));
		view.SetScreenItems(選択画面.カード1, 1, 3, Cards("y"));
		Assert.False(view.IsCardMode());
		Assert.Equal("x", Text(view.TakeCards(1)));
		Assert.True(view.IsCardMode());
		Assert.Equal("y", Text(view.GetCards(1)));
		Assert.True(view.DrawScreen(view.HudBuffer, view.ScaledBottom, 選択画面.カード1));
	}
}
