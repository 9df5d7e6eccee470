using System;
using System.Windows.Forms;
using System.Speech.Synthesis;

/// <summary>
/// Each URL joins a prefix from Strings with a string fetched by number from StringTable, and
/// RecordPageUrl also adds Suffix.CultureFolder between them.
/// </summary>
internal sealed class ResourceKeys
{
    public static string BaseUrl = Strings.MainUrl + StringTable.Lookup(96630126);
    public static string RecordPageUrl = Strings.BaseUrl + Suffix.CultureFolder + StringTable.Lookup(96630142);
    public static string ReportUrl = Strings.BaseUrl + StringTable.Lookup(96629492);
    /// <summary>
    /// BackupUrl uses the same StringTable entry as BaseUrl, so the two can differ only by their
    /// Strings prefix.
    /// </summary>
    public static string BackupUrl = Strings.BackupUrl + StringTable.Lookup(96630126);
}

public sealed partial class StateTracker
{
    public Status Source;
    public bool WasBlocked;
    public bool HasItemsPrev;
    public bool WasFar;
    public int ChangeCount;
    public bool ActiveFlag;
    public int LastWallSide;
    public bool WasFinished;
    public bool WasPositive;
    public bool WasLowHealth;
    public int CommentSlot;
    public int LastPlace;
    public int PreviousPlace;
    public int LastSteeringTier;
    public int LastLevel;
    public int LastTickMs;
    public int LastTurnSegment;
    public PendingAction PendingAction;
    private int lastSegment;
    public Session CurrentSession;
    public CellState CurrentCellState;
    public bool Started;
    public bool IdleFlag = true;
    public int TileSoundHandle = -1;
    public int CellSoundHandle = -1;

    /// <summary>
    /// Reports On on the call where Source.InSlipstream turns true and Off where it turns false, otherwise
    /// None; the first call reports only if InSlipstream differs from false.
    /// </summary>
    public StateTracker.ChangeKind DetectBlockedChange()
    {
        StateTracker.ChangeKind ret = StateTracker.ChangeKind.None;
        bool isBlocked = false;

        if (this.Source.InSlipstream == true) isBlocked = true;

        if (isBlocked != this.WasBlocked)
        {
            if (isBlocked == true)     ret = StateTracker.ChangeKind.On;
            else ret = StateTracker.ChangeKind.Off;
        }

        this.WasBlocked = isBlocked;
        return ret;
    }

    public StateTracker.ChangeKind DetectItemChange()
    {
        StateTracker.ChangeKind ret = StateTracker.ChangeKind.None;
        bool hasItems = false;

        if (this.Source.ItemCount > 0) hasItems = true;

        if (hasItems != this.HasItemsPrev)
        {
            if (hasItems == true)     ret = StateTracker.ChangeKind.On;
            else ret = StateTracker.ChangeKind.Off;
        }

        this.HasItemsPrev = hasItems;
        return ret;
    }

    /// <summary>
    /// Only ever reports On or None, so a segment change is reported without saying which way it
    /// moved.
    /// </summary>
    public StateTracker.ChangeKind SetSegment(int segment)
    {
        StateTracker.ChangeKind ret = StateTracker.ChangeKind.None;
        if(this.lastSegment != segment)
        {
            ret = StateTracker.ChangeKind.On;
            this.lastSegment = segment;
        }
        return ret;
    }

    /// <summary>
    /// IdleFlag starts true, so the first poll with ActivityCount &gt; 0 reports Off even though no earlier
    /// idle reading was taken.
    /// </summary>
    public StateTracker.ChangeKind DetectIdleChange()
    {
        StateTracker.ChangeKind ret = StateTracker.ChangeKind.None;
        bool isIdle = true;

        if (this.Source.ActivityCount > 0) isIdle = false;

        if (isIdle != this.IdleFlag)
        {
            if (isIdle == true)     ret = StateTracker.ChangeKind.On;
            else ret = StateTracker.ChangeKind.Off;
        }

        this.IdleFlag = isIdle;
        return ret;
    }

    /// <summary>
    /// Threshold is strictly greater than 2: a value of 2 counts as not large, 3 as large.
    /// </summary>
    public StateTracker.ChangeKind DetectFarChange(int distance)
    {
        StateTracker.ChangeKind ret = StateTracker.ChangeKind.None;
        bool isFar = false;

        if (distance > 2) isFar = true;

        if (isFar != this.WasFar)
        {
            if (isFar == true)     ret = StateTracker.ChangeKind.On;
            else ret = StateTracker.ChangeKind.Off;
        }

        this.WasFar = isFar;
        return ret;
    }

    /// <summary>
    /// A WallContact of 1 returns Off on every call without updating LastWallSide, so a later 2 or 3 is
    /// compared with the side seen before the 1.
    /// </summary>
    public StateTracker.ChangeKind DetectWallSideChange()
    {
        StateTracker.ChangeKind ret = StateTracker.ChangeKind.None;
        int side = 0;

        if (this.Source.WallContact == 1)
        {
            return StateTracker.ChangeKind.Off;
        }
        side = this.Source.WallContact;

        if (side != this.LastWallSide)
        {
            // A change to any side other than 2 or 3 still updates LastWallSide but reports None.
            if (side == 2)    ret = StateTracker.ChangeKind.Right;
            if (side == 3)    ret = StateTracker.ChangeKind.Left;
        }

        this.LastWallSide = side;
        return ret;
    }

    /// <summary>
    /// Read-and-reset: the count is cleared in Source, so a second call returns 0 until EventCount is
    /// incremented again.
    /// </summary>
    public int TakeCount()
    {
        int count = Source.EventCount;
        Source.EventCount = 0;
        return count;
    }

    /// <summary>
    /// When onlyNewSegment is true, an unchanged Info.Index returns None and skips the turn check; when false, the
    /// turn is always reported.
    /// </summary>
    public StateTracker.ChangeKind DetectTurn(ItemRecord record, bool onlyNewSegment)
    {
        int segment = record.Info.Index;

        if (onlyNewSegment == true)
        {
            if (this.LastTurnSegment == segment)
            {
                return StateTracker.ChangeKind.None;
            }
            else this.LastTurnSegment = segment;
        }

        if (record.Info.Turn == InputKind.Right)   return StateTracker.ChangeKind.Right;
        else if (record.Info.Turn == InputKind.Left)   return StateTracker.ChangeKind.Left;
        else return StateTracker.ChangeKind.Other;
    }

    public StateTracker.ChangeKind DetectActiveChange()
    {
        if (this.Source.WindActive == 0)
        {
            if (this.ActiveFlag == true)
            {
                this.ActiveFlag = false;
                return StateTracker.ChangeKind.Off;
            }
            else
            {
                return StateTracker.ChangeKind.None;
            }
        }
        else
        {
            if (this.ActiveFlag == false)
            {
                this.ActiveFlag = true;
                return StateTracker.ChangeKind.On;
            }
            else
            {
                return StateTracker.ChangeKind.None;
            }
        }
    }

    /// <summary>
    /// Returns true once when ItemCount becomes positive and then false until ItemCount drops back to 0;
    /// WasPositive is true while ItemCount is positive.
    /// </summary>
    public bool DetectFirstPositive()
    {
        if (this.Source.ItemCount == 0)
        {
            this.WasPositive = false;
            return false;
        }
        if (this.WasPositive == true) return false;

        this.WasPositive = true;
        return this.WasPositive;
    }

    /// <summary>
    /// tier keeps its incoming value unless a threshold overrides it; the StepsWithSteering check runs last, so
    /// tier 2 wins when both StepsWithoutSteering &gt; 10 and StepsWithSteering &gt; 1.
    /// </summary>
    public bool DetectSteeringTier(ref int tier)
    {
        if (this.Source.StepsWithoutSteering > 10)
        {
            tier = 1;
        }
        if (this.Source.StepsWithSteering > 1)
        {
            tier = 2;
        }
        // Zero means no tier and is never stored, so LastSteeringTier keeps its last nonzero value.
        if (tier == 0) return false;
        if (this.LastSteeringTier == tier) return false;

        this.LastSteeringTier = tier;
        if (tier > 0) return true;
        return false;
    }

    /// <summary>
    /// Same pattern as DetectSteeringTier with a single threshold: LevelCount above 20 forces level 1.
    /// </summary>
    public bool DetectLevel(ref int level)
    {
        if (this.Source.LevelCount > 20)
        {
            level = 1;
        }
        if (level == 0) return false;
        if (this.LastLevel == level) return false;

        this.LastLevel = level;
        if (level > 0) return true;
        return false;
    }

    /// <summary>
    /// Fires once when Durability falls to 5 or below and re-arms only after it rises above 5 again.
    /// </summary>
    public bool DetectLowHealth()
    {
        if (this.Source.Durability > 5)
        {
            this.WasLowHealth = false;
            return false;
        }

        if (this.WasLowHealth == true) return false;

        this.WasLowHealth = true;
        return this.WasLowHealth;
    }

    public bool FinishedChanged()
    {
        if (this.Source.Finished == this.WasFinished)
        {
            return false;
        }

        this.WasFinished = this.Source.Finished;
        return true;
    }

    public bool MarkStarted()
    {
        if (this.Started == true)
        {
            return false;
        }

        this.Started = true;
        return true;
    }

    /// <summary>
    /// PreviousPlace keeps the place held before the latest change, so both are available to a
    /// caller after a true return.
    /// </summary>
    public bool DetectPlaceChange()
    {
        if (this.Source.Place == this.LastPlace)
        {
            return false;
        }
        this.PreviousPlace = this.LastPlace;
        this.LastPlace = this.Source.Place;
        return true;
    }

    public bool SetCommentSlot(int slot)
    {
        if (this.CommentSlot == slot)
        {
            return false;
        }

        this.CommentSlot = slot;
        return true;
    }

    /// <summary>
    /// Allows at most one true per 500 ms. The subtraction stays correct across TickCount wrapping
    /// from int.MaxValue to int.MinValue.
    /// </summary>
    public bool ThrottleElapsed()
    {
        int nowTime = System.Environment.TickCount;

        if ((uint)(nowTime - this.LastTickMs) < 500)
        {
            return false;
        }
        else this.LastTickMs = nowTime;

        return true;
    }

    public void SetPendingAction(PendingAction action)
    {
        this.PendingAction = action;
    }

    /// <summary>
    /// Taking the action clears it, so each pending action is returned at most once.
    /// </summary>
    public PendingAction TakePendingAction()
    {
        PendingAction ret = this.PendingAction;
        this.PendingAction = null;

        return ret;
    }

    /// <summary>
    /// Compares by value, as Session is an enum; passing the same session again returns false.
    /// </summary>
    public bool SetSession(Session session)
    {
        if (session == CurrentSession) return false;
        CurrentSession = session;
        return true;
    }

    public bool SetCellState(CellState cell)
    {
        if (cell == CurrentCellState) return false;
        CurrentCellState = cell;
        return true;
    }
}
