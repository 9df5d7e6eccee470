using System.Collections.Generic;

/// <summary>
/// One selection screen of CardBoardView: a menu tree and the level the cursor is on. The view
/// calls the tree's own methods on Root, or on Focus() for the level the cursor is on; the members
/// below are what MenuNode has no method for.
/// </summary>
internal sealed class MenuScreen
{
	public MenuNode Root = new MenuNode();
	public int Level;

	/// <summary>
	/// The node on the selected path at the cursor's level.
	/// </summary>
	public MenuNode Focus()
	{
		return Root.FindSelectedChildByLevel(Level);
	}

	/// <summary>
	/// Adds entry key under the entry with key parentKey (0 is the root). Its caption is the lists that are
	/// not null, one after the other. With no entry parentKey there is nothing to add it to.
	/// </summary>
	public void AddEntry(int parentKey, int key, List<Card> part1, List<Card> part2, List<Card> part3, List<Card> part4, List<Card> part5, List<Card> part6)
	{
		MenuNode parent = Root.FindNodeByKey(parentKey);
		if (parent == null)
		{
			return;
		}
		List<Card> cards = new List<Card>();
		foreach (List<Card> part in new List<Card>[] { part1, part2, part3, part4, part5, part6 })
		{
			if (part != null)
			{
				cards.AddRange(part);
			}
		}
		parent.AddEntry(key, cards);
	}

	/// <summary>
	/// The text of the cursor's entry; empty when its level has no entries.
	/// </summary>
	public string GetSelectedText()
	{
		List<Card> cards = Focus().GetSelectedCards();
		if (cards == null)
		{
			return string.Empty;
		}
		return CardFormatter.ToText(cards);
	}

	/// <summary>
	/// 0 moves the cursor up a level, any other value into the sub-menu of its entry. False when
	/// there is no such level.
	/// </summary>
	public bool ChangeLevel(int direction)
	{
		MenuNode focus = Focus();
		if (direction == 0)
		{
			if (Level == 0)
			{
				return false;
			}
			Level--;
			return true;
		}
		if (!focus.HasChildren(focus.GetSelectedIndex()))
		{
			return false;
		}
		Level++;
		return true;
	}

	/// <summary>
	/// True when the cursor's entry has no sub-menu, so choosing it ends the selection.
	/// </summary>
	public bool IsLeafSelected()
	{
		MenuNode focus = Focus();
		return !focus.HasChildren(focus.GetSelectedIndex());
	}

	/// <summary>
	/// The key of the cursor's entry; -1 when its level has no entries.
	/// </summary>
	public int GetSelectedKey()
	{
		if (!Focus().HasEntries())
		{
			return -1;
		}
		return Root.GetKeyAtLevel(Level);
	}

	public void Clear()
	{
		Root.ClearEntries();
		Level = 0;
	}
}
