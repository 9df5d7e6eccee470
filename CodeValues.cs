internal sealed class CodeValues
{
    /// <summary>
    /// Timed-effect codes from 0 to 13; they are static fields rather than constants, so each can
    /// be reassigned at run time.
    /// </summary>
    public static int Steal = 0;
    public static int Oil = 1;
    public static int Warp = 2;
    public static int Anchor = 3;
    public static int Magnet = 4;
    public static int Ghost = 5;
    public static int Held = 6;
    public static int Heavy = 7;
    public static int Stun = 8;
    public static int Shield = 9;
    public static int Crash = 10;
    public static int Pickup = 11;
    public static int Blocked = 12;
    public static int Guard = 13;
}
