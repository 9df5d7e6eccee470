/*
 * Medium and Large are computed once from Unit at type initialization, giving 25 and 30.
 */
using Microsoft.Win32;

internal sealed class Dimensions
{
    public static int Unit = 5;
    public static int Medium = 5 * Unit;
    public static int Large = 6 * Unit;
}

public sealed class Grid
{
    public int[,] Cells;
}
