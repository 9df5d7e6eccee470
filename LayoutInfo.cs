/*
 * Plain data record with no behavior, pairing a Layout owner with size, range and flag values and
 * a card list.
 */
using System;
using System.Collections.Generic;
using Layout = GameScreenBase.Layout;

public sealed class LayoutInfo
{
    public int Priority;
    public Layout Owner;
    public int Width;
    public int Height;
    public int Rank;
    public int MinValue;
    public int MaxValue;
    public int Offset;
    public int Flags;
    public List<Card> Items;
}
