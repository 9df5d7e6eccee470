/*
 * Holds a menu tree in which every entry, a CardLabel carrying a key and a card list, sits at the
 * same index as a child MenuNode one level deeper, so each entry owns the submenu below it. Each
 * node keeps its own selected index, and most lookups walk down the chain of selected children
 * until a node's level matches the requested one. LayoutEntries turns the node's bounds into
 * per-entry rectangles, either 70-pixel rows scrolled to keep the selection visible or equal-width
 * columns, and SelectEntryAt hit-tests those rectangles to change the selection.
 */
using System;
using System.Drawing;
using System.Collections.Generic;

public sealed partial class MenuNode
{
    /// <summary>
    /// Parallel to children: the entry and child at the same index belong together, and AddEntry,
    /// RemoveEntryByKey and ClearEntries change both lists in step.
    /// </summary>
    private List<CardLabel> entries;
    private List<MenuNode> children;
    /// <summary>
    /// Index into entries of the chosen entry; it also picks which child the level-based lookups
    /// descend into.
    /// </summary>
    private int selectedIndex;
    private int index;
    /// <summary>
    /// A new node starts at 0, and AddEntry gives each child its parent's level plus one.
    /// </summary>
    private int level;
    private Rectangle bounds;
    private MenuNode.LayoutMode layoutMode;

    public MenuNode()
    {
        entries = new List<CardLabel>();
        children = new List<MenuNode>();
        layoutMode = MenuNode.LayoutMode.Vertical;
        level = 0;
    }

    public int GetIndex()
    {
        return index;
    }

    public void SetIndex(int newIndex)
    {
        index = newIndex;
    }

    /// <summary>
    /// Depth-first search returning the child node under the first entry whose key matches, not the
    /// node holding that entry; a level-0 node asked for key 0 returns itself, and no match
    /// anywhere returns null.
    /// </summary>
    public MenuNode FindNodeByKey(int key)
    {
        if (level == 0 && key == 0)
        {
            return this;
        }
        for (int i = 0; i < entries.Count; i++)
        {
            if (entries[i].GetKey() == key)
            {
                return children[i];
            }
            MenuNode found = children[i].FindNodeByKey(key);
            if (found != null)
            {
                return found;
            }
        }
        return null;
    }

    public int GetLevel()
    {
        return level;
    }

    public void SetLevel(int newLevel)
    {
        level = newLevel;
    }

    public bool IsLevel(int checkLevel)
    {
        if (level == checkLevel) return true;
        return false;
    }

    public void ClearEntries()
    {
        entries.Clear();
        children.Clear();
        selectedIndex = 0;
    }

    public bool HasEntries()
    {
        if (entries.Count == 0) return false;
        return true;
    }

    public bool IsSelectedIndex(int checkIndex)
    {
        if (selectedIndex == checkIndex) return true;
        return false;
    }

    public CardLabel GetEntry(int entryIndex)
    {
        return entries[entryIndex];
    }

    /// <summary>
    /// The child copies this node's current layout mode; a later change here does not reach
    /// children already added.
    /// </summary>
    public void AddEntry(int key, List<Card> cards)
    {
        CardLabel label = new CardLabel();
        label.SetKey(key);
        label.SetCards(cards);
        entries.Add(label);

        MenuNode child = new MenuNode();
        child.SetLevel(level + 1);
        child.layoutMode = layoutMode;
        children.Add(child);
    }

    /// <summary>
    /// Null when there are no entries or the index lies past the end.
    /// </summary>
    public List<Card> GetSelectedCards()
    {
        if (!HasEntries()) return null;
        if (selectedIndex >= GetEntryCount()) return null;
        return entries[selectedIndex].GetCards();
    }

    public int GetEntryCount()
    {
        return entries.Count;
    }

    public int GetSelectedIndex()
    {
        return selectedIndex;
    }

    /// <summary>
    /// Follows the selected child at each level until a node at targetLevel is reached, then
    /// returns its selected entry's key.
    /// </summary>
    public int GetKeyAtLevel(int targetLevel)
    {
        if (targetLevel == GetLevel())
        {
            return entries[selectedIndex].GetKey();
        }
        return children[selectedIndex].GetKeyAtLevel(targetLevel);
    }

    public MenuNode.LayoutMode GetLayout()
    {
        return layoutMode;
    }

    /// <summary>
    /// Direction 0 moves back by step and any other direction moves forward; a negative step jumps
    /// to the first or last entry. Example: five entries, index 3, direction 1, step 4 gives 7,
    /// clamped to 4.
    /// </summary>
    public void MoveSelection(int direction, int step)
    {
        if (direction == 0)
        {
            if (step < 0) selectedIndex = 0;
            else selectedIndex -= step;
        }
        else if (step < 0)
        {
            selectedIndex = GetEntryCount() - 1;
        }
        else
        {
            selectedIndex += step;
        }

        // The upper clamp runs last, so with no entries the index ends at -1.
        if (selectedIndex < 0) selectedIndex = 0;
        if (selectedIndex >= GetEntryCount()) selectedIndex = GetEntryCount() - 1;
    }

    /// <summary>
    /// Returns this node once its level matches, and null when there are no children or the
    /// selected index has no child.
    /// </summary>
    public MenuNode FindSelectedAtLevel(int targetLevel)
    {
        int current = GetCurrentIndex();
        if (children.Count == 0) return null;
        if (children.Count <= current) return null;
        if (children[current] == null) return this;
        if (targetLevel == GetLevel()) return this;
        return children[current].FindSelectedAtLevel(targetLevel);
    }

    /// <summary>
    /// Layout is recomputed at once, so new bounds take effect without a separate call.
    /// </summary>
    public void SetBounds(Rectangle newBounds)
    {
        bounds = newBounds;
        LayoutEntries();
    }

    public void LayoutEntries()
    {
        int i;
        int first = 0;
        int last = entries.Count;
        int row;

        // Every entry is first given an empty rectangle, so entries outside the visible window, or
        // in any other layout mode, keep empty bounds.
        for (i = first; i < last; i++)
        {
            entries[i].SetBounds(new Rectangle(0, 0, 0, 0));
        }

        if (layoutMode == MenuNode.LayoutMode.Vertical || layoutMode == MenuNode.LayoutMode.VerticalNested)
        {
            row = 0;
            // When the selected row would end below the bounds, the window scrolls so it becomes
            // the last visible row. Example: Height 300 fits 4 rows; selectedIndex 5 gives 420 >
            // 300, so first = 2 and rows 2 to 5 are shown.
            if ((selectedIndex + 1) * 70 > bounds.Height)
            {
                first = selectedIndex - bounds.Height / 70 + 1;
            }
            last = first + bounds.Height / 70;
            if (last >= entries.Count) last = entries.Count;

            for (i = first; i < last; i++)
            {
                entries[i].SetBounds(new Rectangle(bounds.Left, bounds.Top + row * 70, bounds.Width, 70));
                // The selected child is laid out again for each visible row, using that child's
                // own stored bounds.
                if (children[selectedIndex] != null)
                {
                    children[selectedIndex].LayoutEntries();
                }
                row++;
            }
        }

        if (layoutMode == MenuNode.LayoutMode.Horizontal && entries.Count > 0)
        {
            // Columns share the width equally and are placed by absolute index; first and last
            // still cover all entries here. Example: Width 300 with 4 entries gives 75-pixel
            // columns at 0, 75, 150 and 225.
            int width = bounds.Width / entries.Count;
            for (i = first; i < last; i++)
            {
                entries[i].SetBounds(new Rectangle(bounds.Left + i * width, bounds.Top, width, bounds.Height));
            }
        }
    }

    /// <summary>
    /// Selects the first entry whose bounds contain the point; a miss leaves the selection
    /// unchanged.
    /// </summary>
    public void SelectEntryAt(int x, int y)
    {
        for (int i = 0; i < entries.Count; i++)
        {
            if (entries[i].GetBounds().Contains(x, y))
            {
                selectedIndex = i;
                return;
            }
        }
    }

    public MenuNode GetSelectedChild()
    {
        if (children.Count == 0) return null;
        if (children[selectedIndex] == null) return null;
        return children[selectedIndex];
    }

    public bool HasChildren(int childIndex)
    {
        if (children.Count <= childIndex) return false;
        if (children[childIndex] == null) return false;
        if (children[childIndex].children.Count == 0) return false;
        return true;
    }

    public int GetCurrentIndex()
    {
        return selectedIndex;
    }

    /// <summary>
    /// Counts steps down the chain of selected children until a node with no children;
    /// CountSelectedDepth computes the same value.
    /// </summary>
    public int GetSelectedDepth()
    {
        if (children.Count == 0) return 0;
        if (children[selectedIndex] == null) return 0;
        return 1 + children[selectedIndex].GetSelectedDepth();
    }

    public int CountSelectedDepth()
    {
        if (children.Count == 0) return 0;
        if (children[selectedIndex] == null) return 0;
        return 1 + children[selectedIndex].CountSelectedDepth();
    }

    /// <summary>
    /// Returns this node when its level matches or it has no children, so the result can be
    /// shallower than targetLevel; null only when the selected child slot holds null.
    /// </summary>
    public MenuNode FindSelectedChildByLevel(int targetLevel)
    {
        if (targetLevel == level || children.Count == 0)
        {
            return this;
        }
        if (children[selectedIndex] != null)
        {
            if (children[selectedIndex].GetLevel() != targetLevel)
            {
                return children[selectedIndex].FindSelectedChildByLevel(targetLevel);
            }
            return children[selectedIndex];
        }
        return null;
    }

    /// <summary>
    /// Removes the first matching entry in depth-first order together with its child subtree.
    /// </summary>
    public bool RemoveEntryByKey(int key)
    {
        for (int i = 0; i < entries.Count; i++)
        {
            if (entries[i].GetKey() == key)
            {
                entries.RemoveAt(i);
                children.RemoveAt(i);
                // Only an index left past the end is pulled back by one; removing an earlier entry
                // keeps the index, which then points at the following entry. Example: three
                // entries, index 2, one removed gives index 1.
                if (selectedIndex > 0 && selectedIndex >= entries.Count) selectedIndex--;
                return true;
            }
            if (children[i].RemoveEntryByKey(key))
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// This and GetSelectedEntryAtLevel walk the selected path and return null at a node without
    /// children, even when its level matches.
    /// </summary>
    public List<Card> GetSelectedCardsAtLevel(int targetLevel)
    {
        if (children.Count == 0) return null;
        if (children.Count <= selectedIndex) return null;
        if (children[selectedIndex] == null) return null;
        if (targetLevel == GetLevel())
        {
            return entries[selectedIndex].GetCards();
        }
        return children[selectedIndex].GetSelectedCardsAtLevel(targetLevel);
    }

    public CardLabel GetSelectedEntryAtLevel(int targetLevel)
    {
        int current = GetCurrentIndex();
        if (children.Count == 0) return null;
        if (children.Count <= current) return null;
        if (children[current] == null) return null;
        if (targetLevel == GetLevel())
        {
            return entries[current];
        }
        return children[current].GetSelectedEntryAtLevel(targetLevel);
    }

    /// <summary>
    /// Changes the child under every matching entry, not just the first, and descends only into
    /// children that have entries; the mode is stored but nothing is laid out again.
    /// </summary>
    public void SetLayoutByKey(int key, MenuNode.LayoutMode mode)
    {
        for (int i = 0; i < entries.Count; i++)
        {
            if (entries[i].GetKey() == key)
            {
                children[i].layoutMode = mode;
            }
            if (children[i].GetEntryCount() > 0)
            {
                children[i].SetLayoutByKey(key, mode);
            }
        }
    }
}
