/*
 * Reorders a page list in place: each method copies the pages into a new list, sorts the copy with
 * a cached comparison delegate, writes the result back over the caller's list and returns that
 * same list.
 */
using System;
using System.Collections.Generic;

public sealed partial class ListSorter
{
    public List<Page> SortAscending(List<Page> pages)
    {
        int i;
        List<Page> sorted = new List<Page>();

        for (i = 0; i < pages.Count; i++)
        {
            sorted.Add(pages[i]);
        }

        // The delegate is created on the first ascending sort and stored in a static field, so
        // later calls reuse it; List.Sort is not stable, so pages that compare equal may change
        // order.
        sorted.Sort(ComparerCache.AscendingComparison ?? (ComparerCache.AscendingComparison = new Comparison<Page>(ComparerCache.Instance.CompareAscending)));

        for (i = 0; i < pages.Count; i++)
        {
            pages[i] = sorted[i];
        }
        return pages;
    }

    public List<Page> SortDescending(List<Page> pages)
    {
        int i;
        List<Page> sorted = new List<Page>();

        for (i = 0; i < pages.Count; i++)
        {
            sorted.Add(pages[i]);
        }

        sorted.Sort(ComparerCache.DescendingComparison ?? (ComparerCache.DescendingComparison = new Comparison<Page>(ComparerCache.Instance.CompareDescending)));

        for (i = 0; i < pages.Count; i++)
        {
            pages[i] = sorted[i];
        }
        return pages;
    }

    [Serializable]
    private sealed partial class ComparerCache
    {
        public static Comparison<Page> AscendingComparison;
        public static Comparison<Page> DescendingComparison;
        public static readonly ListSorter.ComparerCache Instance = new ListSorter.ComparerCache();
    }
}
