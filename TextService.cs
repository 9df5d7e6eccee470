using System;
using System.Collections.Generic;
using System.IO;

public static partial class AppSettings
{
	/// <summary>
	/// The texts of the race screen, shown and read out.
	/// </summary>
	public static TextService Texts = new TextService(false);

	/// <summary>
	/// The announcer's lines.
	/// </summary>
	public static TextService Voices = new TextService(true);

	/// <summary>
	/// The network link of the screen that opened one last; offline until then.
	/// </summary>
	public static NetworkLink Network = new NetworkLink(null);

	/// <summary>
	/// The folder the board views' pictures are in, ending in its separator.
	/// </summary>
	public static string Theme = AppDomain.CurrentDomain.BaseDirectory;

	/// <summary>
	/// The computer drives the player's car.
	/// </summary>
	public static bool AutoPilot;

	/// <summary>
	/// Races start at once, with no menu or countdown.
	/// </summary>
	public static bool DemoMode;
}

/// <summary>
/// A catalogue of lines, its formatter, and the speech it goes out by.
/// </summary>
public sealed class TextService
{
	public LineFormatter Formatter = new LineFormatter();

	private readonly TextCatalog catalog;

	public TextService(bool voices)
	{
		catalog = new TextCatalog(voices);
	}

	public TextCatalog Catalog()
	{
		return catalog;
	}

	/// <summary>
	/// The lines' text, read out.
	/// </summary>
	public string Compose(List<Card> lines)
	{
		return AppSettings.Speech.Say(lines);
	}

	/// <summary>
	/// The lines' text, not read out.
	/// </summary>
	public string Format(List<Card> lines)
	{
		return CardFormatter.ToText(lines);
	}

	/// <summary>
	/// Cuts what is being read out.
	/// </summary>
	public void Cancel()
	{
		AppSettings.Speech.RequestStop();
	}
}

/// <summary>
/// The catalogue's groups, each a data file beside the exe: names, menus, messages and lessons for
/// the texts; names and messages for the voices.
/// </summary>
public sealed class TextCatalog
{
	private readonly TextGroup names;
	private readonly TextGroup menus;
	private readonly TextGroup messages;
	private readonly TextGroup lessons;

	public TextCatalog(bool voices)
	{
		string prefix = voices ? "voice" : "text";
		names = new TextGroup(prefix + "names");
		menus = new TextGroup(prefix + "menus");
		messages = new TextGroup(prefix + "messages");
		lessons = new TextGroup(prefix + "lessons");
	}

	public TextGroup Names()
	{
		return names;
	}

	public TextGroup Menus()
	{
		return menus;
	}

	public TextGroup Messages()
	{
		return messages;
	}

	public TextGroup Lessons()
	{
		return lessons;
	}

	/// <summary>
	/// A number as a line.
	/// </summary>
	public List<Card> Number(int value)
	{
		return new List<Card> { new Card { Text = value.ToString() } };
	}
}

/// <summary>
/// One group's lines by (group, index), read on first use from "group,index,text" lines. A text
/// may hold variants split by '|' and places {0}, {1}... for the formatter.
/// </summary>
public sealed class TextGroup
{
	private readonly string name;
	private ResolverService lookup;

	public TextGroup(string fileName)
	{
		name = fileName;
	}

	/// <summary>
	/// The text, or an empty one when the catalogue has none.
	/// </summary>
	public string Text(int group, int index)
	{
		if (lookup == null)
		{
			lookup = new ResolverService();
			lookup.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, name));
		}
		return lookup.Resolve(group, index);
	}

	public List<Card> Lines(int group, int index)
	{
		return Lines(group, index, 1);
	}

	/// <summary>
	/// The variant's line (1 the first); none when the text has no such variant.
	/// </summary>
	public List<Card> Lines(int group, int index, int variant)
	{
		List<Card> lines = new List<Card>();
		string[] variants = Text(group, index).Split('|');
		if (variant < 1 || variant > variants.Length)
		{
			return lines;
		}
		string text = variants[variant - 1];
		int start = 0;
		while (start < text.Length)
		{
			int open = text.IndexOf('{', start);
			int close = open < 0 ? -1 : text.IndexOf('}', open);
			int end = open < 0 || close < 0 ? text.Length : open;
			if (end > start)
			{
				lines.Add(new Card { Text = text.Substring(start, end - start) });
			}
			if (end == text.Length)
			{
				break;
			}
			lines.Add(new Card { Text = text.Substring(open, close - open + 1) });
			start = close + 1;
		}
		return lines;
	}
}

/// <summary>
/// Fills a line's places {0}, {1}... with other lines.
/// </summary>
public sealed class LineFormatter
{
	public List<Card> Fill(List<Card> template, params List<Card>[] values)
	{
		List<Card> lines = new List<Card>();
		foreach (Card card in template)
		{
			int index;
			if (card.Text.Length > 2 && card.Text[0] == '{' && int.TryParse(card.Text.Substring(1, card.Text.Length - 2), out index) && index < values.Length)
			{
				lines.AddRange(values[index]);
			}
			else
			{
				lines.Add(card);
			}
		}
		return lines;
	}
}
