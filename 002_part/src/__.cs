using System;
using System.Windows.Forms;
using System.Speech.Synthesis;

/// <summary>
/// Each path joins a prefix from Strings with a string fetched by number from StringTable, and
/// ConfigPath also adds Suffix.vv between them.
/// </summary>
internal sealed class ResourceKeys
{
    public static string BasePath = Strings.MainUrl + StringTable.lt(96630126);
    public static string ConfigPath = Strings.BaseUrl + Suffix.CultureFolder + StringTable.lt(96630142);
    public static string LogPath = Strings.BaseUrl + StringTable.lt(96629492);
    /// <summary>
    /// BackupPath uses the same StringTable entry as BasePath, so the two can differ only by their
    /// Strings prefix.
    /// </summary>
    public static string BackupPath = Strings.BackupUrl + StringTable.lt(96630126);
}

public sealed partial class StateTracker
{
    public Status Source;
    public bool LoadedPrev;
    public bool HasItemsPrev;
    public bool LargeCountFlag;
    public int ChangeCount;
    public bool ActiveFlag;
    public int LastMode;
    public bool LastToggle;
    public bool WasZeroFlag;
    public bool WasLowFlag;
    public int SelectedIndex;
    public int LastValue;
    public int PreviousValue;
    public int ClampedTier;
    public int ClampedLevel;
    public int LastTickMs;
    public int LastCountValue;
    public PendingAction PendingAction;
    private int lastStep;
    public Session CurrentSession;
    public CellState CurrentProfile;
    public bool Started;
    public bool IdleFlag = true;
    public int FirstIndex = -1;
    public int SecondIndex = -1;

    /// <summary>
    /// Reports On on the call where Source.bjl turns true and Off where it turns false, otherwise
    /// None; the first call reports only if bjl differs from false.
    /// </summary>
    public StateTracker.ChangeKind DetectLoadChange()
    {
        StateTracker.ChangeKind ret = StateTracker.ChangeKind.None;
        bool isLoaded = false;

        if (this.Source.InSlipstream == true) isLoaded = true;

        if (isLoaded != this.LoadedPrev)
        {
            if (isLoaded == true)     ret = StateTracker.ChangeKind.On;
            else ret = StateTracker.ChangeKind.Off;
        }

        this.LoadedPrev = isLoaded;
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
    /// Only ever reports On or None, so a step change is reported without saying which way it
    /// moved.
    /// </summary>
    public StateTracker.ChangeKind SetStep(int nowStep)
    {
        StateTracker.ChangeKind ret = StateTracker.ChangeKind.None;
        if(this.lastStep != nowStep)
        {
            ret = StateTracker.ChangeKind.On;
            this.lastStep = nowStep;
        }
        return ret;
    }

    /// <summary>
    /// IdleFlag starts true, so the first poll with biw &gt; 0 reports Off even though no earlier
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
    public StateTracker.ChangeKind UpdateFlagFromValue(int value)
    {
        StateTracker.ChangeKind ret = StateTracker.ChangeKind.None;
        bool isLarge = false;

        if (value > 2) isLarge = true;

        if (isLarge != this.LargeCountFlag)
        {
            if (isLarge == true)     ret = StateTracker.ChangeKind.On;
            else ret = StateTracker.ChangeKind.Off;
        }

        this.LargeCountFlag = isLarge;
        return ret;
    }

    /// <summary>
    /// A bku of 1 returns Off on every call without updating LastMode, so a later 2 or 3 is
    /// compared with the mode seen before the 1.
    /// </summary>
    public StateTracker.ChangeKind DetectModeChange()
    {
        StateTracker.ChangeKind ret = StateTracker.ChangeKind.None;
        int mode = 0;

        if (this.Source.WallContact == 1)
        {
            return StateTracker.ChangeKind.Off;
        }
        mode = this.Source.WallContact;

        if (mode != this.LastMode)
        {
            // A change to any mode other than 2 or 3 still updates LastMode but reports None.
            if (mode == 2)    ret = StateTracker.ChangeKind.Right;
            if (mode == 3)    ret = StateTracker.ChangeKind.Left;
        }

        this.LastMode = mode;
        return ret;
    }

    /// <summary>
    /// Read-and-reset: the count is cleared in Source, so a second call returns 0 until bjg is
    /// incremented again.
    /// </summary>
    public int TakeCount()
    {
        int count = Source.EventCount;
        Source.EventCount = 0;
        return count;
    }

    /// <summary>
    /// When mode is true, an unchanged bvd returns None and skips the kind check; when false, the
    /// kind is always reported.
    /// </summary>
    public StateTracker.ChangeKind GetItemChange(ItemRecord record, bool mode)
    {
        int nowValue = record.Info.Index;

        if (mode == true)
        {
            if (this.LastCountValue == nowValue)
            {
                return StateTracker.ChangeKind.None;
            }
            else this.LastCountValue = nowValue;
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
    /// Returns true once when biu becomes positive and then false until biu drops back to 0;
    /// despite its name, WasZeroFlag is true while biu is positive.
    /// </summary>
    public bool DetectFirstPositive()
    {
        if (this.Source.ItemCount == 0)
        {
            this.WasZeroFlag = false;
            return false;
        }
        if (this.WasZeroFlag == true) return false;

        this.WasZeroFlag = true;
        return this.WasZeroFlag;
    }

    /// <summary>
    /// newNum keeps its incoming value unless a threshold overrides it; the bjb check runs last, so
    /// tier 2 wins when both bja &gt; 10 and bjb &gt; 1.
    /// </summary>
    public bool ClampToTier(ref int newNum)
    {
        if (this.Source.StepsWithoutSteering > 10)
        {
            newNum = 1;
        }
        if (this.Source.StepsWithSteering > 1)
        {
            newNum = 2;
        }
        // Zero means no tier and is never stored, so ClampedTier keeps its last nonzero value.
        if (newNum == 0) return false;
        if (this.ClampedTier == newNum) return false;

        this.ClampedTier = newNum;
        if (newNum > 0) return true;
        return false;
    }

    /// <summary>
    /// Same pattern as ClampToTier with a single threshold: bjc above 20 forces level 1.
    /// </summary>
    public bool ClampToLevel(ref int newNum2)
    {
        if (this.Source.LevelCount > 20)
        {
            newNum2 = 1;
        }
        if (newNum2 == 0) return false;
        if (this.ClampedLevel == newNum2) return false;

        this.ClampedLevel = newNum2;
        if (newNum2 > 0) return true;
        return false;
    }

    /// <summary>
    /// Fires once when bkt falls to 5 or below and re-arms only after it rises above 5 again.
    /// </summary>
    public bool DetectLowChange()
    {
        if (this.Source.Durability > 5)
        {
            this.WasLowFlag = false;
            return false;
        }

        if (this.WasLowFlag == true) return false;

        this.WasLowFlag = true;
        return this.WasLowFlag;
    }

    public bool ToggleChanged()
    {
        if (this.Source.Finished == this.LastToggle)
        {
            return false;
        }

        this.LastToggle = this.Source.Finished;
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
    /// PreviousValue keeps the value held before the latest change, so both are available to a
    /// caller after a true return.
    /// </summary>
    public bool AdvanceValue()
    {
        if (this.Source.Place == this.LastValue)
        {
            return false;
        }
        this.PreviousValue = this.LastValue;
        this.LastValue = this.Source.Place;
        return true;
    }

    public bool SetSelectedIndex(int nowNum)
    {
        if (this.SelectedIndex == nowNum)
        {
            return false;
        }

        this.SelectedIndex = nowNum;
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
    /// Compares by reference, as shown for Session; passing the same instance again returns false.
    /// </summary>
    public bool SetSession(Session session)
    {
        if (session == CurrentSession) return false;
        CurrentSession = session;
        return true;
    }

    public bool SetProfile(CellState profile)
    {
        if (profile == CurrentProfile) return false;
        CurrentProfile = profile;
        return true;
    }
}
