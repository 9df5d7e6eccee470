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
	/// Adds entry my under the entry with key mx (0 is the root). Its caption is the lists that are
	/// not null, one after the other. With no entry mx there is nothing to add it to.
	/// </summary>
	public void auz(int mx, int my, List<Card> r, List<Card> r2, List<Card> r3, List<Card> r4, List<Card> r5, List<Card> r6)
	{
		MenuNode parent = Root.FindNodeByKey(mx);
		if (parent == null)
		{
			return;
		}
		List<Card> cards = new List<Card>();
		foreach (List<Card> part in new List<Card>[] { r, r2, r3, r4, r5, r6 })
		{
			if (part != null)
			{
				cards.AddRange(part);
			}
		}
		parent.AddEntry(my, cards);
	}

	/// <summary>
	/// The text of the cursor's entry; empty when its level has no entries.
	/// </summary>
	public string cgs()
	{
		List<Card> cards = Focus().GetSelectedTags();
		if (cards == null)
		{
			return string.Empty;
		}
		return CardFormatter.bxl(cards);
	}

	/// <summary>
	/// 0 moves the cursor up a level, any other value into the sub-menu of its entry. False when
	/// there is no such level.
	/// </summary>
	public bool cgu(int i)
	{
		MenuNode focus = Focus();
		if (i == 0)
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
	public bool ava()
	{
		MenuNode focus = Focus();
		return !focus.HasChildren(focus.GetSelectedIndex());
	}

	/// <summary>
	/// The key of the cursor's entry; -1 when its level has no entries.
	/// </summary>
	public int avb()
	{
		if (!Focus().HasEntries())
		{
			return -1;
		}
		return Root.GetKeyAtLevel(Level);
	}

	public void cgo()
	{
		Root.ClearEntries();
		Level = 0;
	}
}
