using System.Collections.Generic;
using System.Drawing;
using System.Text;

/// <summary>
/// One piece of a spoken or shown line: its text and the ids it carries (-1 where none).
/// </summary>
public sealed class Card
{
	public string Text = string.Empty;
	public int bhz = -1;
	public int bia = -1;
	public int bib = -1;
	public int bic = -1;
	public int bid = -1;
	public int bie = -1;
}

/// <summary>
/// A menu entry: its key, its caption and where it is drawn.
/// </summary>
public sealed class CardLabel
{
	private int key;
	private List<Card> cards = new List<Card>();
	private Rectangle bounds;

	public void aih(int newKey)
	{
		key = newKey;
	}

	public void aih(List<Card> newCards)
	{
		cards = newCards;
	}

	public void aih(Rectangle newBounds)
	{
		bounds = newBounds;
	}

	public Rectangle aih()
	{
		return bounds;
	}

	public int cez()
	{
		return key;
	}

	public List<Card> cfa()
	{
		return cards;
	}

	public string cfb()
	{
		return CardFormatter.bxl(cards);
	}
}

/// <summary>
/// Turns cards into text, and looks texts up by group and index in a loaded table.
/// </summary>
internal class CardFormatter
{
	public ResultExporter bxj;

	/// <summary>
	/// The cards' texts one after the other, a space between two that would otherwise run
	/// together (not before punctuation).
	/// </summary>
	public static string bxl(List<Card> cards)
	{
		StringBuilder text = new StringBuilder();
		foreach (Card card in cards)
		{
			if (text.Length > 0 && card.Text.Length > 0 && !char.IsWhiteSpace(text[text.Length - 1]) && !char.IsWhiteSpace(card.Text[0]) && !char.IsPunctuation(card.Text[0]))
			{
				text.Append(' ');
			}
			text.Append(card.Text);
		}
		return text.ToString();
	}

	public ResultExporter bxl(string path)
	{
		ResultExporter table = new ResultExporter();
		table.AppendRecord(path);
		return table;
	}

	public string bxl(int first, int second)
	{
		return bxj.BuildText(first, second);
	}
}
