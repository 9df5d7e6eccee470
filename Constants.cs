/// <summary>
/// Holds integer constants: comparison results as signed values, and status codes in three numeric
/// groups.
/// </summary>
sealed class SortOrder
{
    /// <summary>
    /// Positive, zero and negative match the sign convention of CompareTo results.
    /// </summary>
    public static int Greater = 1;
    public static int Equal = 0;
    public static int Less = -1;
}

sealed class StatusCodes
{
    public static int Idle = 0;
    public static int Running = 1;
    public static int Paused = 2;
    public static int Stopped = 3;
    public static int Failed = 4;
    public static int Cancelled = 5;

    /// <summary>
    /// Starts a second group at 10, leaving 6 through 9 unassigned.
    /// </summary>
    public static int Pending = 10;
    public static int Queued = 11;
    public static int Retrying = 12;
    public static int Waiting = 13;
    public static int Blocked = 14;
    public static int Skipped = 15;

    /// <summary>
    /// Starts a third group at 50, leaving 16 through 49 unassigned.
    /// </summary>
    public static int Archived = 50;
    public static int Exported = 51;
    public static int Imported = 52;
    public static int Validated = 53;
    public static int Rejected = 54;
    public static int Expired = 55;
}
