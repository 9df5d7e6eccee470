internal sealed class CodeValues
{
    /// <summary>
    /// Fixed numeric codes from 0 to 13; they are static fields rather than constants, so each can
    /// be reassigned at run time.
    /// </summary>
    public static int CodeZero = 0;
    public static int CodeOne = 1;
    public static int CodeTwo = 2;
    public static int CodeThree = 3;
    public static int CodeFour = 4;
    public static int CodeFive = 5;
    public static int CodeSix = 6;
    public static int CodeSeven = 7;
    public static int CodeEight = 8;
    public static int CodeNine = 9;
    public static int CodeTen = 10;
    public static int CodeEleven = 11;
    public static int CodeTwelve = 12;
    public static int CodeThirteen = 13;
}
