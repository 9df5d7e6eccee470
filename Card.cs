using System.Collections.Generic;
using System.Drawing;
using System.Text;

/// <summary>
/// One piece of a spoken or shown line: its text and the ids it carries (-1 where none).
/// </summary>
public sealed class Card
{
	public string Text = string.Empty;
	public int Value6 = -1;
	public int Value5 = -1;
	public int Value4 = -1;
	public int Value3 = -1;
	public int Value2 = -1;
	public int Value = -1;
}

/// <summary>
/// A menu entry: its key, its caption and where it is drawn.
/// </summary>
public sealed class CardLabel
{
	private int key;
	private List<Card> cards = new List<Card>();
	private Rectangle bounds;

	public void SetKey(int newKey)
	{
		key = newKey;
	}

	public void SetCards(List<Card> newCards)
	{
		cards = newCards;
	}

	public void SetBounds(Rectangle newBounds)
	{
		bounds = newBounds;
	}

	public Rectangle GetBounds()
	{
		return bounds;
	}

	public int GetKey()
	{
		return key;
	}

	public List<Card> GetCards()
	{
		return cards;
	}

	public string GetText()
	{
		return CardFormatter.ToText(cards);
	}
}

/// <summary>
/// Turns cards into text, and looks texts up by group and index in a loaded table.
/// </summary>
internal class CardFormatter
{
	public ResultExporter Table;

	/// <summary>
	/// The cards' texts one after the other, a space between two that would otherwise run
	/// together (not before punctuation).
	/// </summary>
	public static string ToText(List<Card> cards)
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

	public ResultExporter LoadTable(string path)
	{
		ResultExporter table = new ResultExporter();
		table.AppendRecord(path);
		return table;
	}

	public string GetText(int group, int index)
	{
		return Table.BuildText(group, index);
	}
}
