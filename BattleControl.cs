/*
 * Runs one race screen. StartRace builds the field from StageMode and RaceRule, using the track,
 * effects and simulation objects that Initialize creates. OnTick then calls Step for each frame:
 * it moves cars (host or offline only), updates looped sounds, logs and commentary. Timed work is
 * posted as Layout events, and ProcessEvents carries it out later; its Command codes chain
 * countdowns, turns, menus and tutorial steps. Keys pass FilterTutorialKey and then HandleKey,
 * which acts on the current ScreenState. A host sends snapshots, sounds, speech and log lines, and
 * clients decode them in OnDataReceived and only draw.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

public sealed partial class BattleControl : GameScreenBase

    {
    #region フィールド

    /// <summary>
    /// Holds every car. On clients it is passed by ref to NetworkCodec.DecodeVehicles and
    /// DecodeOrder, so read the field itself after a packet arrives rather than a reference kept
    /// from earlier.
    /// </summary>
    public TrafficSimulation Battlefield;
    /// <summary>
    /// Track items and moving targets live here. StartRace places them, ApplySelectedItem drops and
    /// launches them, Step advances them, and ResolveTarget consumes them.
    /// </summary>
    public EffectBoard Effects;
    /// <summary>
    /// Loaded from the course catalog by StartRace and LoadCourse. It is passed by ref to
    /// NetworkCodec.DecodeCells on clients.
    /// </summary>
    private TrackBoard Track;
    private BoardView ui;
    /// <summary>
    /// Chooses the lineup branch in StartRace. HandleKey also checks it for the Free-stage finish,
    /// and Comment checks it to stay silent during tutorials.
    /// </summary>
    public StageKind StageMode;
    /// <summary>
    /// Applied after the course loads: Monochrome blackens rivals, the item rules scatter defaults,
    /// Solid and the Mixed rules fill the field to ten, and Timed adds a Quit option to menus.
    /// </summary>
    public RuleKind RaceRule;
    /// <summary>
    /// Reset from InitialElapsedTime by ResetElapsed, and read by Render and AnnounceTime.
    /// </summary>
    public int ElapsedTime;
    /// <summary>
    /// Starts as the playerNumber given to StartRace and is then replaced by SelectVehicle's
    /// result. It is compared with car ids to decide which car is local. Key packets cast it to
    /// byte, which keeps only the low eight bits.
    /// </summary>
    public int CurrentVehicleId;
    public int std0速度;
    /// <summary>
    /// Set to the number of codes just before spawning, and passed as the field size to every
    /// SpawnVehicle call.
    /// </summary>
    public int StartingVehicleCount;
    /// <summary>
    /// Latch for StopVehicleSounds. SetupSounds and UpdateVehicleSound clear it.
    /// </summary>
    private bool VehicleSoundsStopped;
    /// <summary>
    /// Cleared by RestartTurn. NextTurn sends it as value3 of command 2/5, and ProcessEvents hands
    /// that value to RunLineup.
    /// </summary>
    private int シーケンスキー移動退避時間;
    /// <summary>
    /// Copied from the player's FinishTime when a Finished or Retired menu is closed, just before
    /// EndRound.
    /// </summary>
    public int PlayerFinishTime;
    /// <summary>
    /// A value of 0 means no end deadline is armed. Step sets it to 3000 ms after ShouldEnd first
    /// reports true.
    /// </summary>
    public int RaceEndTime;
    /// <summary>
    /// Only cup stages overwrite the 1 set at race start. It becomes each car's Level and the
    /// number of rounds in PlaceDefaultEffects.
    /// </summary>
    private int LevelNumber = 1;
    private Location push_offset_location;
    /// <summary>
    /// Started in Initialize at rate 100. ResetCounter resets it on each clock tick, and
    /// CounterSteps reads it.
    /// </summary>
    private TickCounter StepCounter;
    /// <summary>
    /// Compared by IsState and replaced by SetState, which first copies it into PreviousState.
    /// </summary>
    private ScreenState CurrentState;
    /// <summary>
    /// A one-step history. RestoreState copies it back into CurrentState when a menu closes.
    /// </summary>
    private ScreenState PreviousState;
    /// <summary>
    /// The page shown while in the Setup state. HandleKey moves between Main, ItemSelect,
    /// TargetSelect and System.
    /// </summary>
    private InputMode MenuMode;
    /// <summary>
    /// Roster of network entries. StartRace turns up to ten of them into cars, using ColorIndex for
    /// colour, and OnRemoteKey maps ClientId to VehicleId.
    /// </summary>
    public List<TripleInt> NetworkRoster;
    /// <summary>
    /// Items received from the host. When it is not empty, StartRace places these items and skips
    /// the default scatter.
    /// </summary>
    public List<RangeInfo> ItemPlacements;
    /// <summary>
    /// Encodes host snapshots and decodes them on clients. Changed(0, data) lets SyncClients send
    /// the clock only when it differs.
    /// </summary>
    private PacketCodec NetworkCodec;
    /// <summary>
    /// Stamped with Environment.TickCount when a Timer event runs and when PostCommand posts a
    /// clear outside skipping.
    /// </summary>
    private int 通信無視時刻;
    /// <summary>
    /// Set at the end of Step to now plus the returned delay. A client's Step returns early until
    /// this time passes.
    /// </summary>
    private int 次ループ判定時刻;
    private int[] プレーヤー順;
    /// <summary>
    /// True after Initialize. While set, PlayMusic records the track without playing it.
    /// StartCountdown and the player's finish clear it.
    /// </summary>
    private bool MusicSuppressed;
    /// <summary>
    /// Reset to false when a menu choice is confirmed or cancelled, when leaving Menu, and on each
    /// ClearScreen event.
    /// </summary>
    private bool DowndedCarIsMine;
    /// <summary>
    /// The starting value ResetElapsed copies into ElapsedTime at race start.
    /// </summary>
    public int InitialElapsedTime;
    /// <summary>
    /// The last track PlayMusic was asked for. A repeat request for the same track returns at once.
    /// </summary>
    private MusicTrack CurrentMusic;
    /// <summary>
    /// Makes Collides test ui.Overlaps on the cars' Bounds instead of Position.IsNear.
    /// </summary>
    public bool CollideByBounds;
    /// <summary>
    /// TickCount of the last spoken line. Comment stays quiet until 3000 ms after it.
    /// </summary>
    private int LastSpeechTime;
    public int StartLevel = 1;
    /// <summary>
    /// In cup stages it sets the course size for Cup2 to Cup4, the rival code when below 10, and
    /// the full ten-car field at 10 or more. It is also passed to every Configure call.
    /// </summary>
    public int OpponentCount = 1;
    /// <summary>
    /// When true, Collides rejects every pair, so no car collides.
    /// </summary>
    private bool CollisionsDisabled;
    /// <summary>
    /// Set by StartRace. It changes the Start and Result headers, the champion sound on a win, and
    /// the finish speech variant.
    /// </summary>
    private bool FinalStage;
    /// <summary>
    /// Stays 0 in an offline race. Step sets it to 1 while a networked player is wrecked, and to 2
    /// when the race is closed locally or by command 9. HandleKey opens the network result menu
    /// only at 2.
    /// </summary>
    private int NetworkEndFlag;
    /// <summary>
    /// Chooses the countdown picture DrawHighlight draws each frame. None draws nothing.
    /// </summary>
    private HighlightKind CountdownHighlight;
    /// <summary>
    /// Black after Initialize, then set by SelectColor. Free and cup stages give it to the player's
    /// car.
    /// </summary>
    private Direction PlayerColor;
    /// <summary>
    /// Log entries as card lists, kept in parallel with LogTimes at the same index. ShowMenu lists
    /// them newest first.
    /// </summary>
    private List<List<Card>> LogEntries;
    /// <summary>
    /// The clock time for each entry in LogEntries. On clients it comes from the code field of
    /// COMM_LOG packets.
    /// </summary>
    private List<int> LogTimes;
    /// <summary>
    /// Time of the last sync window. Step sends host snapshots only when more than 50 ms have
    /// passed since it.
    /// </summary>
    private int LastSyncTime;
    /// <summary>
    /// When set on a client, the next Step returns 0 at once and clears the flag.
    /// </summary>
    private bool SkipNextClientStep;
    /// <summary>
    /// Disposed in Dispose together with the control.
    /// </summary>
    private System.ComponentModel.IContainer components;
    /// <summary>
    /// Created in InitializeComponent and given to ui as its ScreenPanel in Initialize.
    /// </summary>
    private LayerPanel UILayer;

    #endregion
    #region communication

    /// <summary>
    /// COMM_DATA is a channel, and the COMM_DATA_ values are codes within it. COMM_DATA and
    /// COMM_DATA_TARGETS can both be 3 because OnDataReceived tests the channel first and the code
    /// second.
    /// </summary>
    public int COMM_DATA = 3;
    public int COMM_DATA_VEHICLES = 1;
    public int COMM_DATA_ORDER = 2;
    public int COMM_DATA_TARGETS = 3;
    public int COMM_DATA_EFFECTS = 4;
    public int COMM_DATA_FINISH = 5;
    public int COMM_DATA_TIME = 6;
    public int COMM_DATA_CELLS = 7;
    public int COMM_DATA_RESERVED = 8;
    /// <summary>
    /// COMM_KEY through COMM_LOG are further channels. COMM_KEY_ENTER is the only key code, and
    /// COMM_LOG packets carry the clock time in their code field.
    /// </summary>
    public int COMM_KEY = 4;
    public int COMM_KEY_ENTER = 1;
    public int COMM_EVENT = 5;
    public int COMM_SOUND = 6;
    public int COMM_SPEECH = 7;
    public int COMM_MESSAGE = 8;
    public int COMM_COMMAND = 9;
    public int COMM_LOG = 10;

    #endregion

    /// <summary>
    /// NetworkRoster and ItemPlacements are created here rather than in Initialize, so anything
    /// added to them before Initialize runs is kept for StartRace.
    /// </summary>
    public BattleControl()
        {
        InitializeComponent();

        this.NetworkRoster = new List<TripleInt>();
        this.ItemPlacements = new List<RangeInfo>();
        this.StepCounter = new TickCounter();
        }

    private void BattleControl_Load(object sender, EventArgs e)
        {
        }

    /// <summary>
    /// Creates the track, effects, simulation, codec and view objects, and resets the race fields.
    /// StartRace and Step rely on the objects built here.
    /// </summary>
    public void Initialize()
        {
        // The player-order table holds up to 32 entries.
        this.プレーヤー順 = new int[32];
        InitBase();
        this.ui = new BoardView();
        this.ui.basePath = AppSettings.Theme;
        this.CurrentState = ScreenState.None;
        this.PreviousState = ScreenState.None;
        this.MenuMode = InputMode.None;
        // The menu mode ends up as Main. The None assignment just before it is overwritten.
        this.MenuMode = InputMode.Main;
        this.Mode = GameScreenBase.PlayMode.Realtime;
        this.PlayerColor = Direction.Black;
        this.NetworkCodec = new PacketCodec();
        this.Volume = 100;
        this.Track = new TrackBoard();
        this.Effects = new EffectBoard();
        this.Battlefield = new TrafficSimulation();
        this.CurrentMusic = MusicTrack.Stop;
        // Music requests made before StartCountdown are recorded in CurrentMusic but not played.
        this.MusicSuppressed = true;
        // UILayer from InitializeComponent is handed over before InitializeLayout runs.
        this.ui.ScreenPanel = UILayer;
        this.ui.InitializeLayout(this);
        this.StepCounter.Start();
        // The step counter runs at a rate of 100.
        this.StepCounter.SetRate(100);
        // A RaceEndTime of 0 lets Step arm a new end deadline.
        this.RaceEndTime = 0;
        this.LevelNumber = 1;
        this.push_offset_location = new Location();
        }

    /// <summary>
    /// Indexes outside 1 to 7 fall back to Black.
    /// </summary>
    public Direction ColorForIndex(int index)
        {
        // Each index is tested on its own and at most one test matches. Index 5 gives Red, and
        // index 1 also gives Black, so index 1 cannot be told apart from an out-of-range index.
        Direction result = Direction.Black;

        if(index == 1)
            result = Direction.Black;
        if(index == 2)
            result = Direction.Silver;
        if(index == 3)
            result = Direction.White;
        if(index == 4)
            result = Direction.Purple;
        if(index == 5)
            result = Direction.Red;
        if(index == 6)
            result = Direction.Yellow;
        if(index == 7)
            result = Direction.Blue;

        return result;
        }

    /// <summary>
    /// This only sets PlayerColor. StartRace reads it for Free and cup stages, so it has to be
    /// called before StartRace to take effect there.
    /// </summary>
    public void SelectColor(int index)
        {
        this.PlayerColor = ColorForIndex(index);
        }

    /// <summary>
    /// Builds three parallel lists, codes, controls and colors, one entry per car at the same
    /// index, from StageMode. It then selects and loads the course, lets RaceRule rewrite or top up
    /// the lists, and spawns one car per code. Control values used here are 1 for the first car, 0
    /// for computer rivals, 2 for remote network cars and 3 for extra Free-stage cars. It ends by
    /// choosing the opening: the demo timer, a tutorial step, or the Start menu.
    /// </summary>
    public void StartRace(int playerNumber)
        {
        int index;
        List<int> codes;
        List<Direction> colors;
        List<int> controls;
        // level and size choose the catalog course. Free and tutorial stages use level 999, and
        // size stays 1 unless a Free or cup branch changes it.
        int level = 1;
        Route route;
        int size = 1;
        codes = new List<int>();
        controls = new List<int>();
        colors = new List<Direction>();
        RangeInfo range;
        // Gets the roster position of each network car, and is copied onto the cars after
        // spawning.
        List<int> seats = new List<int>();
        this.FinalStage = false;
        this.LogEntries = new List<List<Card>>();
        this.LogTimes = new List<int>();
        this.TutorialStage = TutorialStep.None;
        this.LevelNumber = 1;
        ResetElapsed();
        this.CurrentVehicleId = playerNumber;
        int carLimit;
        Direction color;
        Route vehicle;
        // The Free stages differ only in rival count and size. Free1 is the player alone on size
        // 1, Free2 adds one Black rival with control 3, and Free3 and Free4 keep that rival on
        // sizes 2 and 3.
        if(StageMode == StageKind.Free1)
            {
            codes.Add(1);
            controls.Add(1);
            colors.Add(this.PlayerColor);
            level = 999;
            size = 1;
            }
        else if(StageMode == StageKind.Free2)
            {
            codes.Add(1);
            controls.Add(1);
            colors.Add(this.PlayerColor);
            codes.Add(2);
            controls.Add(3);
            colors.Add(Direction.Black);
            level = 999;
            size = 1;
            }
        else if(StageMode == StageKind.Free3)
            {
            codes.Add(1);
            controls.Add(1);
            colors.Add(this.PlayerColor);
            codes.Add(2);
            controls.Add(3);
            colors.Add(Direction.Black);
            level = 999;
            size = 2;
            }
        else if(StageMode == StageKind.Free4)
            {
            codes.Add(1);
            controls.Add(1);
            colors.Add(this.PlayerColor);
            codes.Add(2);
            controls.Add(3);
            colors.Add(Direction.Black);
            level = 999;
            size = 3;
            }
        else if(StageMode == StageKind.TutorialIntro)
            {
            // Tutorial stages use Black rather than PlayerColor and keep size 1. Setting
            // TutorialStage here makes StartRace run that step instead of showing the Start menu.
            codes.Add(1);
            controls.Add(1);
            colors.Add(Direction.Black);
            level = 999;
            TutorialStage = TutorialStep.Intro;
            }
        else if(StageMode == StageKind.TutorialSteer)
            {
            codes.Add(1);
            controls.Add(1);
            colors.Add(Direction.Black);
            level = 999;
            TutorialStage = TutorialStep.Steer;
            }
        else if(StageMode == StageKind.TutorialColors)
            {
            codes.Add(1);
            controls.Add(1);
            colors.Add(Direction.Black);
            level = 999;
            TutorialStage = TutorialStep.Colors;
            }
        else if(StageMode == StageKind.TutorialPass)
            {
            // From this stage on, the tutorials add a second car with code 2 and control 0, also
            // Black.
            codes.Add(1);
            controls.Add(1);
            codes.Add(2);
            controls.Add(0);
            colors.Add(Direction.Black);
            colors.Add(Direction.Black);
            TutorialStage = TutorialStep.Pass;
            level = 999;
            }
        else if(StageMode == StageKind.TutorialTiles)
            {
            codes.Add(1);
            controls.Add(1);
            codes.Add(2);
            controls.Add(0);
            colors.Add(Direction.Black);
            colors.Add(Direction.Black);
            TutorialStage = TutorialStep.Tiles;
            level = 999;
            }
        else if(StageMode == StageKind.TutorialPaint)
            {
            codes.Add(1);
            controls.Add(1);
            codes.Add(2);
            controls.Add(0);
            colors.Add(Direction.Black);
            colors.Add(Direction.Black);
            level = 999;
            TutorialStage = TutorialStep.Paint;
            }
        else if(StageMode == StageKind.TutorialFree)
            {
            codes.Add(1);
            controls.Add(1);
            codes.Add(2);
            controls.Add(0);
            colors.Add(Direction.Black);
            colors.Add(Direction.Black);
            TutorialStage = TutorialStep.Free;
            level = 999;
            }
        else if(StageMode == StageKind.Cup1 || StageMode == StageKind.Cup2 || StageMode == StageKind.Cup3 || StageMode == StageKind.Cup4)
            {
            // Every cup stage puts the player first, with code 1, control 1 and PlayerColor.
            codes.Add(1);
            controls.Add(1);
            colors.Add(this.PlayerColor);
            if(StageMode == StageKind.Cup1)
                {
                level = 1;
                size = 1;
                // Ten or more opponents on Cup1 marks the final stage.
                if(OpponentCount >= 10)
                    {
                    FinalStage = true;
                    }
                }
            else
                {
                // Cup2 to Cup4 take the course size from OpponentCount. Cup3 with OpponentCount 4
                // selects level 3, size 4, and it is the final stage when level 3, size 5 does not
                // exist.
                level = 2;
                if(StageMode == StageKind.Cup3)
                    {
                    level = 3;
                    }
                if(StageMode == StageKind.Cup4)
                    {
                    level = 4;
                    }
                size = OpponentCount;
                // With no catalog entry at size + 1 there is no next stage, so this one is marked as the
                // final stage.
                if(!CourseCatalog.Current.Exists(level, size + 1))
                    {
                    FinalStage = true;
                    }
                }
            // Only cup stages copy their level into LevelNumber. Every other stage keeps 1, so its
            // cars get Level 1 and PlaceDefaultEffects runs a single round.
            LevelNumber = level;
            // With fewer than 10 opponents only one rival is added, and its code is OpponentCount
            // + 1.
            if(OpponentCount < 10)
                {
                // With OpponentCount 4 the single rival gets code 5 and whatever colour
                // ColorForCode returns for 5.
                codes.Add(OpponentCount + 1);
                controls.Add(0);
                Direction opponentColor = Battlefield.ColorForCode(OpponentCount + 1);
                colors.Add(opponentColor);
                }
            else
                {
                // Inside this branch OpponentCount is at least 10, so carLimit stays 10 and codes
                // 2 to 10 are added, nine rivals in all.
                carLimit = 10;
                if(!FinalStage && OpponentCount < 10)
                    {
                    carLimit = OpponentCount;
                    }
                index = 2;
                // Codes 2 up to carLimit are added, one for each computer rival.
                for(; index <= carLimit; index++)
                    {
                    codes.Add(index);
                    controls.Add(0);
                    }
                index = 1;
                // Colours are appended from index 1, so the car with code k gets ColorForCode(k)
                // and colors stays the same length as codes.
                for(; index < codes.Count; index++)
                    {
                    Direction opponentColor = Battlefield.ColorForCode(index + 1);
                    colors.Add(opponentColor);
                    }
                }
            }
        else if(StageMode == StageKind.Network)
            {
            index = 0;
            // At most 10 network entries become cars. The first is controlled locally (1) and the
            // rest remotely (2).
            for(; index < NetworkRoster.Count && index < 10; index++)
                {
                TripleInt entry = NetworkRoster[index];
                // codes.Count + 1 numbers the network cars 1, 2, 3 in roster order.
                codes.Add(codes.Count + 1);
                if(index == 0)
                    {
                    controls.Add(1);
                    }
                else
                    {
                    controls.Add(2);
                    }
                // The roster position is kept so each car can carry its seat, which ReleaseSeat
                // compares against.
                seats.Add(index);
                // A network car's colour comes from its entry's ColorIndex.
                colors.Add(ColorForIndex(entry.ColorIndex));
                }
            index = 0;
            for(; index < ItemPlacements.Count; index++)
                {
                range = ItemPlacements[index];
                // Items sent from the host are placed before the course loads, using the received
                // fields.
                Effects.Place((ItemKind)range.Kind, range.Segment, range.Lane, range.Along, range.Damage);
                }
            }
        // Network games keep the host's course choice, so the catalog is only reselected offline.
        if(StageMode != StageKind.Network)
            {
            CourseCatalog.Current.Select(level, size);
            CourseCatalog.Current.SetRule(RaceRule);
            }
        // The layout is loaded in every mode, from whichever course the catalog holds at this
        // point.
        Track.LoadLayout(CourseCatalog.Current.Layout());
        if(RaceRule == RuleKind.Monochrome)
            {
            // Monochrome leaves index 0, the player, in its own colour and turns every rival
            // black.
            index = 1;
            for(; index < colors.Count; index++)
                {
                colors[index] = Direction.Black;
                }
            }
        else if(RaceRule != RuleKind.Plain)
            {
            // ItemHunt only scatters default items and keeps the stage's own lineup and colours.
            if(RaceRule == RuleKind.ItemHunt)
                {
                if(ItemPlacements.Count == 0)
                    {
                    PlaceDefaultEffects();
                    }
                }
            else if(RaceRule == RuleKind.Solid || RaceRule == RuleKind.Mixed || RaceRule == RuleKind.MixedItems)
                {
                if(AppSettings.AutoPilot)
                    {
                    // Auto-pilot stretches the lap count to 100.
                    Track.Settings.LapCount = 100;
                    }
                // Existing rivals are renumbered so codes run 1, 2, 3 without gaps. A cup rival
                // with code 5 becomes code 2, and under Solid it also turns Black.
                index = 1;
                for(; index < codes.Count; index++)
                    {
                    if(RaceRule == RuleKind.Solid)
                        {
                        colors[index] = Direction.Black;
                        }
                    codes[index] = index + 1;
                    }
                // The field is topped up to ten cars. Free stages give the added cars control 3,
                // and the others get 0.
                index = codes.Count;
                for(; index < 10; index++)
                    {
                    codes.Add(index + 1);
                    if(StageMode == StageKind.Free1 || StageMode == StageKind.Free2 || StageMode == StageKind.Free3 || StageMode == StageKind.Free4)
                        {
                        controls.Add(3);
                        }
                    else
                        {
                        controls.Add(0);
                        }
                    }
                // This appends after the stage's colours, so colors ends longer than codes. The
                // spawn loop reads only the first codes.Count entries: the stage's own cars keep
                // their colours and the added cars take the random ones in order.
                index = 1;
                for(; index < codes.Count; index++)
                    {
                    color = Battlefield.RandomColor();
                    if(RaceRule == RuleKind.Solid)
                        {
                        color = Direction.Black;
                        }
                    colors.Add(color);
                    }
                // Default items are placed only when none were received from the host.
                if(ItemPlacements.Count == 0)
                    {
                    if(RaceRule == RuleKind.ItemHunt || RaceRule == RuleKind.MixedItems)
                        {
                        PlaceDefaultEffects();
                        }
                    }
                }
            }
        // The track is attached to the simulation, effects and view only after the rule changes
        // and before any car is spawned.
        Battlefield.AttachTrack(Track);
        Effects.Attach(Track);
        ui.SetBoard(Track);
        StartingVehicleCount = 0;
        // LapCount is copied after the auto-pilot override, so an auto-pilot race runs 100 laps.
        Track.LapCount = Track.Settings.LapCount;
        AppSettings.SoundPlayer.SetListener(0, 0, 1);
        // StartingVehicleCount carries the car count into every SpawnVehicle call.
        StartingVehicleCount = codes.Count;
        index = 0;
        for(; index < StartingVehicleCount; index++)
            {
            // Each car's name comes from name group 1 at its code. FillName and FillTextName later
            // read the same group by car id.
            string name = AppSettings.Texts.Catalog().Names().Text(1, codes[index]);
            // SpawnVehicle gets the full car count and five times the segment count, along with
            // the code, name and colour.
            route = Battlefield.SpawnVehicle(StartingVehicleCount, Track.GetSegmentCount() * 5, codes[index], name, colors[index]);
            // Under the item rules every car gets a throttle of 30 followed by Brake before its
            // control mode is set.
            if(RaceRule == RuleKind.ItemHunt || RaceRule == RuleKind.MixedItems)
                {
                route.SetThrottle(30);
                route.Brake();
                }
            // ControlMode, Level and Configure are set before the car's state is first synced.
            // Configure gets the lap count, segment count and OpponentCount, the same values
            // TryWarp passes later.
            route.ControlMode = controls[index];
            route.Level = LevelNumber;
            route.RefreshColor();
            route.Reset();
            route.Configure(Track.LapCount, Track.GetSegmentCount(), OpponentCount);
            ui.SyncPiece(route.GetState());
            // Spawn delays rise in steps of three cars, because the integer division runs before
            // the multiply. Indexes 0 to 2 get 0, 3 to 5 get 20, 6 to 8 get 40, and index 9 gets
            // 60.
            int delay = index / 3 * 20;
            route.Delay(delay);
            }
        // Only yellow rivals get the striped style. The loop starts at 1, so the car at index 0
        // keeps its style even when it is yellow.
        index = 1;
        for(; index < codes.Count; index++)
            {
            vehicle = Battlefield.VehicleAt(index);
            if(vehicle.GetColor() == Direction.Yellow)
                {
                vehicle.Appearance.Style = VehicleStyle.Striped;
                }
            }
        index = 0;
        // Only network stages fill seats, so this loop does nothing offline. Car index i takes
        // roster position i.
        for(; index < seats.Count; index++)
            {
            Battlefield.VehicleAt(index).Seat = seats[index];
            }
        ui.OnInitialize();
        // CurrentVehicleId is replaced by whatever SelectVehicle returns, which may differ from
        // playerNumber.
        CurrentVehicleId = Battlefield.SelectVehicle(playerNumber);
        if(AppSettings.AutoPilot && Battlefield.VehicleCount() > 1)
            {
            // Auto-pilot hands the player's own car to the computer, but only when there are
            // rivals.
            Battlefield.CurrentVehicle().ControlMode = 0;
            }
        ui.selectedId = CurrentVehicleId;
        // One label per car, in VehicleList order, coloured with that car's brush.
        foreach(Route listed in Battlefield.VehicleList())
            {
            ui.AddLabel(AppSettings.Texts.Catalog().Names().Text(1, listed.GetId()), listed.GetState().Brush);
            }
        ui.LayoutDone = true;
        ui.SyncPiecesFrom(Battlefield.Vehicles);
        // Realtime mode sets Racing first, so the demo and tutorial openings below leave the state
        // at Racing.
        if(Mode == GameScreenBase.PlayMode.Realtime)
            {
            SetState(ScreenState.Racing);
            }
        // Demo mode starts the timer at once, with no menu or countdown.
        if(AppSettings.DemoMode)
            {
            Post(Layout.Timer, 2, 1, 1, 0);
            return;
            }
        // Tutorials run their first step instead of showing the start menu.
        if(TutorialStage != TutorialStep.None)
            {
            RunTutorialStep(TutorialStage, 0);
            return;
            }
        // Setting Ready before ShowMenu matters for two reasons. ShowMenu refuses to rebuild while
        // already in Menu, and its SetState(Menu) records Ready as the previous state. Closing the
        // Start menu therefore restores Ready, and HandleKey then starts the countdown.
        SetState(ScreenState.Ready);
        ShowMenu(MenuKind.Start);
        }

    /// <summary>
    /// Lets callers outside the class read whether StartRace marked this race as the final stage.
    /// </summary>
    public bool IsFinalStage()
        {
        return FinalStage;
        }

    /// <summary>
    /// The player's car gets engine, skid, wind and tire loops. The skid, wind and tire loops start
    /// paused. Other cars get only engine and wind, the wind quieter.
    /// </summary>
    private void SetupSounds()
        {
        // The horn handle stored by command 2/0 during the countdown is released before any car's
        // loops are rebuilt.
        ReleaseSound(Battlefield.CurrentVehicleState().HornSound);
        for(int index = 0; index < Battlefield.VehicleCount(); index++)
            {
            Route vehicle = Battlefield.VehicleAt(index);
            // Only the current vehicle gets the full set of four loops.
            if(Battlefield.VehicleAt(index) == Battlefield.CurrentVehicle())
                {
                ReleaseSound(vehicle.GetState().EngineSound);
                ReleaseSound(vehicle.GetState().SkidSound);
                ReleaseSound(vehicle.GetState().WindSound);
                ReleaseSound(vehicle.GetState().TireSound);
                // Old handles are released before new ones are stored, so no loop is left running
                // without an owner.
                Battlefield.StateAt(index).EngineSound = PlayLooped(SoundEffect.Engine);
                Battlefield.StateAt(index).SkidSound = PlayLooped(SoundEffect.Skid, true);
                Battlefield.StateAt(index).WindSound = PlayLooped(SoundEffect.Wind, true);
                Battlefield.StateAt(index).TireSound = PlayLooped(SoundEffect.Tires, true);
                SetVolume(Battlefield.StateAt(index).SkidSound, 40);
                SetVolume(Battlefield.StateAt(index).TireSound, 40);
                SetVolume(Battlefield.StateAt(index).EngineSound, 30);
                SetVolume(Battlefield.StateAt(index).WindSound, 60);
                }
            else
                {
                ReleaseSound(vehicle.GetState().EngineSound);
                ReleaseSound(vehicle.GetState().WindSound);
                // A rival's engine loop uses that car's own EngineKind and is set looping through
                // SoundPlayer.Loop.
                Battlefield.StateAt(index).EngineSound = PlayLooped(Battlefield.StateAt(index).EngineKind);
                AppSettings.SoundPlayer.Loop(Battlefield.StateAt(index).EngineSound);
                Battlefield.StateAt(index).WindSound = PlayLooped(SoundEffect.Wind, true);
                SetVolume(Battlefield.StateAt(index).WindSound, 20);
                SetVolume(Battlefield.StateAt(index).EngineSound, 40);
                }
            }
        // Clearing the latch lets StopVehicleSounds stop these new loops the next time the race
        // leaves Racing.
        VehicleSoundsStopped = false;
        // Commit(1) changes nothing that is heard: volumes apply at once, and positions are ignored.
        AppSettings.SoundPlayer.Commit(1);
        }

    /// <summary>
    /// PlaceDefaultEffects calls this once for each item to choose its segment argument.
    /// </summary>
    private int RandomSegment()
        {
        // The segment is a percentage of the segment length, clamped to the range 2 to length
        // minus 5. For example, with a length of 40 a roll of 99 gives 39, which is clamped to 35,
        // and a roll of 3 gives 1, which is raised to 2.
        int segment = Track.GetSegmentLength() * KeyMap.Random(100) / 100;
        if(segment < 2)
            {
            segment = 2;
            }
        // The upper clamp runs last, so when the length is under 7 it wins and the result can fall
        // below 2.
        if(segment > Track.GetSegmentLength() - 5)
            {
            segment = Track.GetSegmentLength() - 5;
            }
        return segment;
        }

    /// <summary>
    /// Each round places seven items: traps in lanes 1 and 4, a spike in lane 1 with damage 3, and
    /// boosters in lanes 1, 3, 2 and 4 with damage 1. There are LevelNumber rounds, so a Cup4 race
    /// gets 28 items and any non-cup stage gets 7. Every item rolls its own segment, so several can
    /// share one.
    /// </summary>
    private void PlaceDefaultEffects()
        {
        int round;
        int rounds = LevelNumber;
        round = 0;
        for(; round < rounds; round++)
            {
            int segment = RandomSegment();
            Effects.Place(ItemKind.Trap, segment, 1, 0, 0);
            segment = RandomSegment();
            Effects.Place(ItemKind.Trap, segment, 4, 0, 0);
            segment = RandomSegment();
            Effects.Place(ItemKind.Spike, segment, 1, 0, 3);
            segment = RandomSegment();
            Effects.Place(ItemKind.Booster, segment, 1, 0, 1);
            segment = RandomSegment();
            Effects.Place(ItemKind.Booster, segment, 3, 0, 1);
            segment = RandomSegment();
            Effects.Place(ItemKind.Booster, segment, 2, 0, 1);
            segment = RandomSegment();
            Effects.Place(ItemKind.Booster, segment, 4, 0, 1);
            }
        }

    /// <summary>
    /// Step calls this for every car on each racing frame. For the player it plays the engine and
    /// sets its pitch from speed. For a rival it sets level, pan and pitch from its distance and
    /// standing relative to the player, and can stop the loops entirely. It returns true only when
    /// a far change has just begun.
    /// </summary>
    private bool UpdateVehicleSound(Route vehicle)
        {
        VehicleSoundsStopped = false;
        Route player = Battlefield.CurrentVehicle();
        Status state = vehicle.GetState();
        int engine = state.EngineSound;
        int wind = state.WindSound;
        int speed = vehicle.Speed();
        // A finished race or Silent mode forces speed to 0, which only affects the player's engine
        // pitch.
        if(IsState(ScreenState.Finished))
            {
            speed = 0;
            }
        if(Mode == GameScreenBase.PlayMode.Silent)
            {
            speed = 0;
            }
        int distance = Track.MeasureSignedDistance(vehicle, player);
        // Loudness falls off linearly over five units on either side of the player. A distance of
        // 2 or -2 gives 0.6, 5 gives 0, and 6 gives -0.2, which the caller treats as out of
        // earshot.
        float level = (5f - distance) / 5f;
        if(distance < 0)
            {
            level = (5f + distance) / 5f;
            }
        float pitch = distance;
        // pan is whichever side of the player SideFromCurrentVehicle reports for this car.
        int pan = Battlefield.SideFromCurrentVehicle(vehicle.GetPosition());
        if(vehicle.GetStanding() > player.GetStanding())
            {
            pitch = -pitch;
            }
        // The pitch offset is a tenth of the distance, with its sign flipped when this car ranks
        // behind the player. A distance of 3 gives 1.3, or 0.7 when flipped.
        pitch = 1f + pitch / 10f;
        StateTracker.ChangeKind change;
        if(vehicle == player)
            {
            // The player's engine gets no level or pan here, and its pitch is the raw speed rather
            // than the distance-based value.
            AppSettings.SoundPlayer.Play(player.GetState().EngineSound);
            AppSettings.SoundPlayer.SetPitch(engine, speed);
            }
        else
            {
            StateTracker.ChangeKind flag = vehicle.Sounds.DetectFarChange(distance);
            // When this change begins, both loops are stopped and true is returned early, so the
            // bump and wind handling below is skipped for this car on this pass.
            if(flag == StateTracker.ChangeKind.On)
                {
                StopSound(engine);
                StopSound(wind);
                return true;
                }
            // A negative level means the car is beyond the five-unit range, so its loops are
            // stopped rather than played at zero volume.
            if(level < 0f)
                {
                StopSound(engine);
                StopSound(wind);
                return false;
                }
            AppSettings.SoundPlayer.Play(engine);
            SetLevel(engine, level);
            AppSettings.SoundPlayer.SetPan(engine, pan);
            AppSettings.SoundPlayer.SetPitch(engine, pitch);
            }
        // An active-state change swaps a rival between its wind and engine loops: On plays wind
        // and stops the engine, and Off does the reverse. The player's engine is never stopped
        // here.
        change = vehicle.Sounds.DetectActiveChange();
        if(change == StateTracker.ChangeKind.On)
            {
            AppSettings.SoundPlayer.Play(wind);
            if(vehicle != player)
                {
                StopSound(engine);
                }
            }
        else if(change == StateTracker.ChangeKind.Off)
            {
            StopSound(wind);
            if(vehicle != player)
                {
                AppSettings.SoundPlayer.Play(engine);
                }
            }
        // A rival's wind loop follows the same level, pan and pitch as its engine.
        if(vehicle != player)
            {
            SetLevel(wind, level);
            AppSettings.SoundPlayer.SetPan(wind, pan);
            AppSettings.SoundPlayer.SetPitch(wind, pitch);
            }
        // Rivals beyond earshot return earlier, so their Bumped flag stays set until they come
        // within five units, and the bump plays then.
        if(vehicle.GetState().Bumped)
            {
            vehicle.GetState().Bumped = false;
            int bump = Play(SoundEffect.Bump);
            SetLevel(bump, level);
            AppSettings.SoundPlayer.SetPan(bump, pan);
            AppSettings.SoundPlayer.SetPitch(bump, pitch);
            }
        return false;
        }

    /// <summary>
    /// Without directional sound only the first cue plays, as a spoken word. Otherwise up to two
    /// panned tones play 400 ms apart.
    /// </summary>
    private int PlayCues(InputKind first, InputKind second, int start)
        {
        // The return value is the delay after the last queued cue, so callers can chain further
        // events after it.
        int delay = start;
        if(!HasDirectionalSound())
            {
            if(first == InputKind.Straight)
                {
                // A Sound event hands its third value to PlayPanned as the pan, so Equal means
                // centred. The spoken cues carry their direction in the word itself.
                Queue(Layout.Sound, SoundEffect.CueStraight, SortOrder.Equal, delay);
                }
            else if(first == InputKind.Right)
                {
                Queue(Layout.Sound, SoundEffect.CueRight, SortOrder.Equal, delay);
                }
            else if(first == InputKind.Left)
                {
                Queue(Layout.Sound, SoundEffect.CueLeft, SortOrder.Equal, delay);
                }
            return delay;
            }
        // For first Right and second Left from 0: a right tone at 0, a left tone at 400, and 800
        // is returned.
        for(int index = 0; index < 2; index++)
            {
            InputKind kind = InputKind.None;
            if(index == 0)
                {
                kind = first;
                }
            else
                {
                kind = second;
                }
            if(kind != InputKind.None)
                {
                if(kind == InputKind.Straight)
                    {
                    // Straight plays the double cue centred. The SoundAtVolume event passes 3 to
                    // PlayAtVolume as the volume.
                    Queue(Layout.SoundAtVolume, SoundEffect.CueDouble, 3, delay);
                    }
                else
                    {
                    // Less, Equal and Greater serve as left, centre and right pan, the same values
                    // PlaySound uses for its left and right turn sounds.
                    int pan = SortOrder.Equal;
                    if(kind == InputKind.Right)
                        {
                        pan = SortOrder.Greater;
                        }
                    if(kind == InputKind.Left)
                        {
                        pan = SortOrder.Less;
                        }
                    Queue(Layout.Sound, SoundEffect.Cue, pan, delay);
                    }
                // Delay is added only for cues that actually play, so None leaves no gap.
                delay += 400;
                }
            }
        return delay;
        }

    /// <summary>
    /// Schedules the whole race opening from start and returns LastSpeechTime, a TickCount, rather
    /// than the final delay. For start 0 and three laps: start music at 0, slot count at 3000, lap
    /// count at 6000, countdown intro at 8000, then ScheduleCountdown from 8000, which ends with
    /// the timer at 14000.
    /// </summary>
    private int StartCountdown(int start)
        {
        int delay = start;
        if(Skipping)
            {
            return delay;
            }
        int now = Environment.TickCount;
        List<Card> lines = null;
        // Clearing the flag lets PlayMusic actually start the start track that is queued next.
        MusicSuppressed = false;
        Queue(Layout.Music, MusicTrack.Start, delay);
        // Start music is followed by the slot count at 3000 ms, then the lap count (only with more
        // than one lap), and then the countdown.
        delay += 3000;
        lines = FillNumber(VoiceLines(9, 1, 1), Track.GetTotalSlots());
        Queue(Layout.Speak, lines, delay);
        delay += 3000;
        if(Track.LapCount > 1)
            {
            lines = FillNumber(VoiceLines(9, 1, 2), Track.LapCount);
            Queue(Layout.Speak, lines, delay);
            delay += 2000;
            }
        lines = VoiceLines(9, 2, 1);
        Queue(Layout.Speak, lines, delay);
        delay = ScheduleCountdown(delay);
        // Command 8 with Realtime sets Mode and the Racing state at the same moment the
        // countdown's timer event starts the clock.
        Queue(Layout.Command, 8, (int)GameScreenBase.PlayMode.Realtime, delay);
        // The time of the last spoken line is set to now, which holds commentary off for three
        // seconds.
        LastSpeechTime = now;
        return LastSpeechTime;
        }

    /// <summary>
    /// The countdown runs in 1000 ms steps: 3, 2, 1, Go, then a clear. The timer starts last, so
    /// the race clock begins 1000 ms after Go.
    /// </summary>
    private int ScheduleCountdown(int start)
        {
        int delay = start;
        if(Skipping)
            {
            return delay;
            }
        ui.SetSingleLine(string.Empty);
        // Command 2/0 sounds the horn and stores its handle as the player's HornSound. SetupSounds
        // releases it when the timer starts.
        Post(Layout.Command, 2, 0, delay);
        Queue(Layout.Speak, 9, 2, 1, delay);
        // After this gap the beeps land at start + 2000, + 3000 and + 4000, Go at + 5000, and the
        // clear and timer at + 6000, which is returned.
        delay += 2000;
        Post(Layout.Sound, SoundEffect.CountBeep, delay);
        Post(Layout.ClearScreen, 0, delay);
        Post(Layout.Picture, Picture.Three, delay);
        delay += 1000;
        Post(Layout.Sound, SoundEffect.CountBeep, delay);
        Post(Layout.Picture, Picture.Two, delay);
        delay += 1000;
        Post(Layout.Sound, SoundEffect.CountBeep, delay);
        Post(Layout.Picture, Picture.One, delay);
        delay += 1000;
        Post(Layout.Sound, SoundEffect.CountGo, delay);
        Post(Layout.Picture, Picture.Go, delay);
        delay += 1000;
        Post(Layout.ClearScreen, 0, delay);
        // Timer value 2 starts AppSettings.Clock and builds the car loops through SetupSounds.
        Post(Layout.Timer, 2, 1, 1, delay);
        return delay;
        }

    private void ClearTexts(int start)
        {
        if(Skipping)
            {
            return;
            }
        ui.ShowFlashText(string.Empty, 0);
        ui.SetSingleLine(string.Empty);
        }

    private void ClearText(int start, int value)
        {
        ui.ShowFlashText(string.Empty, 0);
        }

    public override void OnInitialize()
        {
        }

    /// <summary>
    /// Each tick runs one Step with redraw on. The delay Step returns is not used here, but Step
    /// stores it in 次ループ判定時刻 itself.
    /// </summary>
    public override void OnTick()
        {
        Step(true);
        }

    public override void OnActivate()
        {
        }

    public override void OnDeactivate()
        {
        }

    public override void OnClose()
        {
        }

    /// <summary>
    /// Drains every queued event and acts on its Layout kind. NextEvent fills the value, lines and
    /// payload variables on each pass. skip marks an event to drop, and most kinds honour it before
    /// doing anything.
    /// </summary>
    public override void ProcessEvents()
        {
        int value1, value2;
        Layout kind = Layout.None;
        value1 = 0;
        value2 = 0;
        List<Card> lines;
        bool skip;
        int value3 = 0;
        object payload;
        StateMessage message;
        string spoken, said, saidOther, narrated;
        int extra1 = 0;
        int extra2 = 0;
        lines = null;
        skip = false;
        payload = null;
        // In Silent mode the player's engine loop is stopped on every drain, before any event
        // runs.
        if(Mode == GameScreenBase.PlayMode.Silent)
            {
            StopSound(Battlefield.CurrentVehicleState().EngineSound);
            }
        while(NextEvent(ref kind, ref value1, ref value2, ref value3, ref extra1, ref extra2, ref lines, ref payload, ref skip))
            {
            // While skipping, only Command events run. All other queued events are discarded.
            if(Skipping && kind != Layout.Command)
                {
                continue;
                }
            if(kind == Layout.Picture)
                {
                if(skip)
                    {
                    continue;
                    }
                // Only positive picture ids are shown, but the screen is redrawn either way.
                if(value1 >= 0 && value1 != 0)
                    {
                    ui.ShowIconInRect(0, (IconKind)value1, Rectangle.Empty);
                    }
                ui.RenderFrame();
                }
            if(kind == Layout.ClearScreen)
                {
                ui.ClearOverlay(-1);
                ui.ClearMessages();
                ui.ShowMainText(string.Empty);
                DowndedCarIsMine = false;
                ui.RenderFrame();
                }
            if(kind == Layout.Speak)
                {
                // Speak events are dropped for the whole tutorial while Narrate still runs, so
                // lessons reach the screen only through Narrate.
                if(skip || TutorialStage > TutorialStep.None)
                    {
                    continue;
                    }
                // A Speak posted with numbers instead of cards is looked up as voice lines from
                // value1 to value3.
                if(lines == null)
                    {
                    lines = VoiceLines(value1, value2, value3);
                    }
                spoken = AppSettings.Voices.Compose(lines);
                ui.ShowMainText(spoken);
                }
            if(kind == Layout.Say)
                {
                // Say is dropped in Silent mode. RunTutorialStep turns that mode on through
                // command 8, and command 100/3 later restores Realtime.
                if(skip || Mode == GameScreenBase.PlayMode.Silent)
                    {
                    continue;
                    }
                if(lines == null)
                    {
                    lines = MessageLines(value1, value2);
                    }
                said = AppSettings.Texts.Compose(lines);
                ui.ShowFlashText(said, 5);
                }
            if(kind == Layout.SayOther)
                {
                if(skip || Mode == GameScreenBase.PlayMode.Silent)
                    {
                    continue;
                    }
                if(lines == null)
                    {
                    lines = MessageLines(value1, value2);
                    }
                // SayOther renders its cards with Texts.Format rather than Compose.
                saidOther = AppSettings.Texts.Format(lines);
                ui.ShowFlashText(saidOther, 5);
                }
            if(kind == Layout.Narrate)
                {
                if(skip)
                    {
                    continue;
                    }
                if(lines == null)
                    {
                    lines = MessageLines(value1, value2);
                    }
                narrated = AppSettings.Texts.Compose(lines);
                ui.ShowMainText(narrated);
                }
            if(kind == Layout.Timer)
                {
                if(skip)
                    {
                    continue;
                    }
                // Only value 2 starts the clock and the sound loops. Every Timer event stamps
                // 通信無視時刻.
                if(value1 == 2)
                    {
                    AppSettings.Clock.Start();
                    SetupSounds();
                    }
                通信無視時刻 = Environment.TickCount;
                }
            if(kind == Layout.Music)
                {
                // Music is stopped even for a skipped event, so the old track never keeps playing.
                AppSettings.MusicChannel.StopAll();
                if(skip)
                    {
                    continue;
                    }
                PlayMusic((MusicTrack)value1);
                }
            if(kind == Layout.Sound)
                {
                if(skip)
                    {
                    continue;
                    }
                // For Sound events value2 is the pan. For SoundAtVolume it is the volume, and
                // PlaySound replays the existing handle in value1.
                PlayPanned((SoundEffect)value1, value2);
                }
            if(kind == Layout.SoundAtVolume)
                {
                if(skip)
                    {
                    continue;
                    }
                PlayAtVolume((SoundEffect)value1, value2);
                }
            if(kind == Layout.PlaySound)
                {
                if(skip)
                    {
                    continue;
                    }
                AppSettings.SoundPlayer.Play(value1);
                }
            if(kind == Layout.Draw)
                {
                // Draw value 1 carries a car snapshot and value 2 a target snapshot. Values 3 and
                // 4 carry an id in value2 and pass 0 or 1 to RemovePiece, for cars and targets
                // respectively.
                if(value1 == 1)
                    {
                    if(payload == null)
                        {
                        continue;
                        }
                    // The payload goes through CloneMessage before it is used.
                    message = (StateMessage)CloneMessage(payload);
                    ui.SyncPiece(message.Status);
                    }
                if(value1 == 2)
                    {
                    if(payload == null)
                        {
                        continue;
                        }
                    message = (StateMessage)CloneMessage(payload);
                    if(message.Target != null)
                        {
                        ui.SyncSecondaryPiece(message.Target);
                        }
                    }
                if(value1 == 3)
                    {
                    ui.RemovePiece(0, value2);
                    }
                if(value1 == 4)
                    {
                    ui.RemovePiece(1, value2);
                    }
                }
            if(kind == Layout.Menu)
                {
                // ShowMenu does nothing when a menu is already open, so a duplicate Menu event is
                // harmless.
                ShowMenu((MenuKind)value1);
                }
            if(kind == Layout.Command)
                {
                // Command codes: 1 and 4 show value2 as text; 2 dispatches turn steps; 5 clears
                // painted cells; 6 pauses; 7 sets the state; 8 sets the play mode; 9 sets the
                // network end flag; 20 runs the result commentary; 100 drives tutorial steps.
                if(value1 == 1)
                    {
                    ui.SetSingleLine(value2.ToString());
                    }
                if(value1 == 2)
                    {
                    // Command 2 subcodes: 0 horn, 1 RestartTurn, 2 end of turn, 3 back to Racing,
                    // 4 menu page 1, 5 RunLineup with value3.
                    if(value2 == 0)
                        {
                        Battlefield.CurrentVehicleState().HornSound = Play(SoundEffect.Horn);
                        }
                    if(value2 == 1)
                        {
                        RestartTurn(0);
                        }
                    if(value2 == 2)
                        {
                        if(Mode == GameScreenBase.PlayMode.Realtime)
                            {
                            OnTurnEnd(0);
                            }
                        else
                            {
                            NextTurn(0);
                            }
                        }
                    // Demo mode ignores subcodes 3 to 5.
                    if(!AppSettings.DemoMode)
                        {
                        if(value2 == 3)
                            {
                            SetState(ScreenState.Racing);
                            ShowMenuPage(0);
                            }
                        if(value2 == 4)
                            {
                            ShowMenuPage(1);
                            }
                        if(value2 == 5)
                            {
                            RunLineup(0, value3);
                            }
                        }
                    }
                if(value1 == 4)
                    {
                    ui.SetSingleLine(value2.ToString());
                    }
                if(value1 == 5 && value2 == 1)
                    {
                    // Cells painted by PaintArea carry a tag, and this clears every cell with the
                    // tag in value3.
                    Track.ClearCellsByTag(value3);
                    }
                if(value1 == 6)
                    {
                    if(value2 == 1)
                        {
                        SetPaused(true);
                        }
                    ShowMenuPage(0);
                    }
                if(value1 == 7)
                    {
                    SetState((ScreenState)value2);
                    }
                if(value1 == 8)
                    {
                    Mode = (GameScreenBase.PlayMode)value2;
                    if(Mode == GameScreenBase.PlayMode.Realtime)
                        {
                        SetState(ScreenState.Racing);
                        }
                    }
                if(value1 == 9)
                    {
                    // The host's BroadcastCommand(9, ...) sends this when it closes a network
                    // race.
                    NetworkEndFlag = 2;
                    }
                if(value1 == 20)
                    {
                    // Step posts this 3000 ms after the player finishes.
                    CommentResult();
                    }
                if(value1 == 100)
                    {
                    if(value2 == 1)
                        {
                        // value3 is the step number that QueueTutorial or RunTutorialStep posted.
                        RunTutorialStep(value3, 0);
                        }
                    if(value2 == 2)
                        {
                        // PlayLesson posts this after its last line, which lifts
                        // FilterTutorialKey's lock.
                        TutorialLocked = false;
                        }
                    if(value2 == 3)
                        {
                        Mode = GameScreenBase.PlayMode.Realtime;
                        SetState(ScreenState.Racing);
                        // The loops are rebuilt because RunTutorialStep stopped every car's sounds
                        // at the start of the step.
                        SetupSounds();
                        if(Battlefield.CurrentVehicle().LastAction() == 0 || Battlefield.CurrentVehicle().LastAction() == 4)
                            {
                            AppSettings.SoundPlayer.Play(Battlefield.CurrentVehicleState().SkidSound);
                            }
                        }
                    }
                }
            }
        }

    private void RefreshVehicles(int segment)
        {
        ui.SyncPieces(Battlefield.Vehicles);
        }

    /// <summary>
    /// CancelPending runs before the Speak is posted, so the retire line itself survives the
    /// cancel.
    /// </summary>
    private void ShowRetired(int value, int start)
        {
        int delay = start;
        CancelPending();
        Post(Layout.Speak, 2, 3, 1, delay);
        delay += 2000;
        SetState(ScreenState.Retired);
        }

    private void PostCommand(int delay, int code)
        {
        // Shorthand overloads that default value and extra to 1.
        PostCommand(delay, code, 1);
        }

    private void PostCommand(int delay, int code, int value)
        {
        PostCommand(delay, code, value, 1);
        }

    /// <summary>
    /// The screen is cleared before the command, except while skipping.
    /// </summary>
    private void PostCommand(int delay, int code, int value, int extra)
        {
        if(!Skipping)
            {
            // 通信無視時刻 is stamped only when the clear is actually posted.
            通信無視時刻 = Environment.TickCount;
            Post(Layout.ClearScreen, 0, delay);
            }
        Post(Layout.Command, code, value, extra, delay);
        }

    private void BattleControl_Paint(object sender, PaintEventArgs e)
        {
        Render();
        }

    /// <summary>
    /// Render does nothing until the screen is loaded and visible.
    /// </summary>
    private void Render()
        {
        if(!Loaded)
            {
            return;
            }
        if(!this.Visible)
            {
            return;
            }
        // The elapsed time and the player's Energy and Fuel are written into elapsedTime,
        // progressValue and progressMax before the frame.
        ui.elapsedTime = ElapsedTime;
        ui.progressValue = Battlefield.CurrentVehicle().GetState().Energy;
        ui.progressMax = Battlefield.CurrentVehicle().GetState().Fuel;
        // The track cursor follows the player's segment and lap count.
        Track.SetCursor(Battlefield.CurrentVehicle().GetState().GetPosition().Segment, Battlefield.CurrentVehicle().GetState().Laps);
        // The vehicle strip is redrawn only when the view needs to scroll.
        if(ui.ConsumeChanged())
            {
            RefreshVehicles(Battlefield.CurrentVehicle().GetState().GetPosition().Segment);
            }
        ui.RenderFrame();
        }

    public override void OnResized()
        {
        // Resize events that arrive before Loaded are ignored.
        if(!Loaded)
            {
            return;
            }
        ui.ApplyLayout(this.Size);
        }

    /// <summary>
    /// Modes 0 and 30 both choose between themes 11 and 12.
    /// </summary>
    private int PickTheme(int mode)
        {
        // Modes 0 and 30 build the same two-entry list. The pick is clamped to the last index, so
        // a roll of 2 or more still yields 12.
        List<int> themes = new List<int>();
        if(mode == 0)
            {
            themes.Add(11);
            themes.Add(12);
            }
        if(mode == 30)
            {
            themes.Add(11);
            themes.Add(12);
            }
        int index = RandomInt(themes.Count);
        if(index >= themes.Count)
            {
            index = themes.Count - 1;
            }
        return themes[index];
        }

    /// <summary>
    /// MenuLines, NameLines, NumberLines, MessageLines, TutorialLines and MessageText read the text
    /// catalog used for menus, Say and Narrate. VoiceLines, VoiceNumber and VoiceNames read the
    /// voice catalog used by Speak events.
    /// </summary>
    private List<Card> MenuLines(int group, int index)
        {
        return AppSettings.Texts.Catalog().Menus().Lines(group, index);
        }

    private List<Card> NameLines(int group, int index)
        {
        return AppSettings.Texts.Catalog().Names().Lines(group, index);
        }

    private List<Card> NumberLines(int value)
        {
        return AppSettings.Texts.Catalog().Number(value);
        }

    private List<Card> MessageLines(int group, int index)
        {
        return AppSettings.Texts.Catalog().Messages().Lines(group, index);
        }

    private List<Card> TutorialLines(int group, int index)
        {
        return AppSettings.Texts.Catalog().Lessons().Lines(group, index);
        }

    private string MessageText(int group, int index)
        {
        return AppSettings.Texts.Catalog().Messages().Text(group, index);
        }

    private List<Card> VoiceLines(int group, int index, int variant)
        {
        return AppSettings.Voices.Catalog().Messages().Lines(group, index, variant);
        }

    private List<Card> VoiceNumber(int value)
        {
        return AppSettings.Voices.Catalog().Number(value);
        }

    private List<Card> VoiceNames(int group, int index)
        {
        return AppSettings.Voices.Catalog().Names().Lines(group, index);
        }

    /// <summary>
    /// Lanes 0 to 4 map to name lines 1 to 5 of group 400. Any other lane gets no lane word.
    /// </summary>
    private List<Card> DescribePosition(Location position, int laps)
        {
        List<Card> lines = new List<Card>();
        int lane = position.GetLane();
        lines.AddRange(NameLines(3, 3));
        lines.AddRange(NumberLines(Battlefield.ProgressAt(position, laps)));
        lines.AddRange(NumberLines(position.Along));
        if(lane == 0)
            {
            lines.AddRange(NameLines(400, 1));
            }
        if(lane == 1)
            {
            lines.AddRange(NameLines(400, 2));
            }
        if(lane == 2)
            {
            lines.AddRange(NameLines(400, 3));
            }
        if(lane == 3)
            {
            lines.AddRange(NameLines(400, 4));
            }
        if(lane == 4)
            {
            lines.AddRange(NameLines(400, 5));
            }
        return lines;
        }

    /// <summary>
    /// Kinds not listed here map to 0, which callers treat as having no message.
    /// </summary>
    private int ItemMessageIndex(ItemKind item)
        {
        // The index falls in three bands, 1 to 15, 20 to 22 and 30 to 32. It is reused as the line
        // index in message groups 42, 100 and 120, in voice groups 100 and 101, and with
        // NameLines(9, ...) for item names.
        int index = 0;
        if(item == ItemKind.Shield)
            {
            index = 1;
            }
        if(item == ItemKind.Boost)
            {
            index = 2;
            }
        if(item == ItemKind.Heavy)
            {
            index = 3;
            }
        if(item == ItemKind.Missile)
            {
            index = 4;
            }
        if(item == ItemKind.Mine)
            {
            index = 5;
            }
        if(item == ItemKind.Paint)
            {
            index = 6;
            }
        if(item == ItemKind.Swap)
            {
            index = 7;
            }
        if(item == ItemKind.Anchor)
            {
            index = 8;
            }
        if(item == ItemKind.Warp)
            {
            index = 9;
            }
        if(item == ItemKind.Curse)
            {
            index = 10;
            }
        if(item == ItemKind.Magnet)
            {
            index = 11;
            }
        if(item == ItemKind.Ghost)
            {
            index = 12;
            }
        if(item == ItemKind.Oil)
            {
            index = 13;
            }
        if(item == ItemKind.Shockwave)
            {
            index = 14;
            }
        if(item == ItemKind.Steal)
            {
            index = 15;
            }
        if(item == ItemKind.Crash)
            {
            index = 20;
            }
        if(item == ItemKind.Reset)
            {
            index = 21;
            }
        if(item == ItemKind.Bomb)
            {
            index = 22;
            }
        if(item == ItemKind.Trap)
            {
            index = 30;
            }
        if(item == ItemKind.Spike)
            {
            index = 31;
            }
        if(item == ItemKind.Booster)
            {
            index = 32;
            }
        return index;
        }

    private List<Card> ItemNameLines(ItemKind item)
        {
        int index = ItemMessageIndex(item);
        return NameLines(9, index);
        }

    /// <summary>
    /// Adds menu entries under 選択画面.選択1 for the Start, Status, Result or Wreck kinds, then enters
    /// the Menu state. Which sections appear (header, player rows, upcoming items, log, course
    /// list, options) depends on the kind. It returns false when a menu was already open and true
    /// otherwise.
    /// </summary>
    private bool ShowMenu(MenuKind menu)
        {
        // A menu that is already open is not rebuilt.
        if(IsState(ScreenState.Menu))
            {
            return false;
            }
        int index;
        Route vehicle;
        LayoutSlot slot;
        Route player;
        List<Route> listed;
        List<Card> cueLines, positionLines;
        List<Target> targets;
        int finishedCount;
        List<Card> lapLines;
        int role;
        List<Card> tileLines;
        List<Card> menuLines = new List<Card>();
        CancelPending();
        // Opening a menu pauses the race clock and cancels pending events.
        Battlefield.SortAll();
        AppSettings.Clock.Pause();
        ui.ClearScreen(選択画面.選択1);
        ui.ClearMessages();
        Log(StringTable.Get(96624920), 0, false);
        Battlefield.CurrentVehicleColor();
        // The running and finished lists are read once, so the rows show the order at the moment
        // the menu opens.
        List<Route> pending = Battlefield.GetRunningVehicles();
        List<Route> finished = Battlefield.GetFinishedVehicles();
        Target target;
        Session tile;
        List<Route> all = Battlefield.VehicleList();
        player = Battlefield.CurrentVehicle();
        // Other menu kinds add no entries and go straight to collecting cards and entering Menu.
        if(menu == MenuKind.Start || menu == MenuKind.Status || menu == MenuKind.Result || menu == MenuKind.Wreck)
            {
            if(menu == MenuKind.Start)
                {
                // lapLines stays empty when the course has no lap count, so the header then has no
                // laps.
                lapLines = new List<Card>();
                if(Track.LapCount > 0)
                    {
                    lapLines = NameLines(16, Track.LapCount);
                    }
                if(FinalStage)
                    {
                    AddMenuItem(選択画面.選択1, LayoutSlot.Root, LayoutSlot.Header, NameLines(300, 1), NameLines(3, 1), NumberLines(Track.GetSegmentCount()), lapLines);
                    }
                else
                    {
                    AddMenuItem(選択画面.選択1, LayoutSlot.Root, LayoutSlot.Header, MenuLines(1, 1), NameLines(3, 1), NumberLines(Track.GetSegmentCount()), lapLines);
                    }
                }
            else if(menu == MenuKind.Result)
                {
                // A winner sees 15, 1 on the final stage and 15, 2 otherwise. Anyone else sees
                // their place followed by 15, 3.
                if(player.GetStanding() == 1)
                    {
                    if(FinalStage)
                        {
                        AddMenuItem(選択画面.選択1, LayoutSlot.Root, LayoutSlot.Header, NameLines(15, 1));
                        }
                    else
                        {
                        AddMenuItem(選択画面.選択1, LayoutSlot.Root, LayoutSlot.Header, NameLines(15, 2));
                        }
                    }
                else
                    {
                    AddMenuItem(選択画面.選択1, LayoutSlot.Root, LayoutSlot.Header, NameLines(2, player.GetPlace()), NameLines(15, 3));
                    }
                }
            else if(menu == MenuKind.Wreck)
                {
                // Both wreck lines appear when durability and fuel are both below 1.
                if(player.GetState().Durability < 1)
                    {
                    AddMenuItem(選択画面.選択1, LayoutSlot.Root, LayoutSlot.Header, NameLines(15, 4));
                    }
                if(player.GetState().Fuel < 1)
                    {
                    AddMenuItem(選択画面.選択1, LayoutSlot.Root, LayoutSlot.Header, NameLines(15, 5));
                    }
                }
            else if(Track.LapCount > 0 && Track.LapCount - player.GetLaps() > 0)
                {
                AddMenuItem(選択画面.選択1, LayoutSlot.Root, LayoutSlot.Header, NameLines(2, player.GetStanding()), TimeLines(AppSettings.Clock.Now()), NameLines(16, Track.LapCount - player.GetLaps()), NumberLines(Track.GetSegmentCount() - player.GetSegment()));
                }
            else
                {
                AddMenuItem(選択画面.選択1, LayoutSlot.Root, LayoutSlot.Header, NameLines(2, player.GetStanding()), TimeLines(AppSettings.Clock.Now()), NameLines(3, 2), NumberLines(Track.GetSegmentCount() - player.GetSegment()));
                }
            if(menu == MenuKind.Start)
                {
                AddMenuItem(選択画面.選択1, LayoutSlot.Root, LayoutSlot.Players, MenuLines(1, 6));
                }
            else
                {
                AddMenuItem(選択画面.選択1, LayoutSlot.Root, LayoutSlot.Players, MenuLines(1, 4));
                }
            SetLayout(選択画面.選択1, LayoutSlot.Players, MenuNode.LayoutMode.Vertical);
            // The result menu has no course list and no options section.
            if(menu != MenuKind.Result)
                {
                AddMenuItem(選択画面.選択1, LayoutSlot.Root, LayoutSlot.Course, MenuLines(1, 5));
                }
            SetLayout(選択画面.選択1, LayoutSlot.Header, MenuNode.LayoutMode.Vertical);
            SetLayout(選択画面.選択1, LayoutSlot.Info, MenuNode.LayoutMode.Vertical);
            if(menu != MenuKind.Result)
                {
                SetLayout(選択画面.選択1, LayoutSlot.Course, MenuNode.LayoutMode.Vertical);
                }
            // The items section is added only when at least one target lies ahead of the player.
            targets = Effects.Ahead(player.GetPosition());
            if(targets.Count > 0)
                {
                AddMenuItem(選択画面.選択1, LayoutSlot.Root, LayoutSlot.Items, MenuLines(1, 7));
                SetLayout(選択画面.選択1, LayoutSlot.Items, MenuNode.LayoutMode.VerticalNested);
                index = 0;
                // At most 30 upcoming targets are listed.
                for(; index < targets.Count && index < 30; index++)
                    {
                    target = targets[index];
                    Location position = target.Position;
                    List<Card> whereLines = DescribePosition(position, player.GetLaps());
                    List<Card> nameLines = ItemNameLines(target.Kind);
                    AddMenuItem(選択画面.選択1, LayoutSlot.Items, LayoutSlot.Item, nameLines, whereLines);
                    }
                }
            if(menu != MenuKind.Start)
                {
                AddMenuItem(選択画面.選択1, LayoutSlot.Root, LayoutSlot.Log, MenuLines(1, 11));
                SetLayout(選択画面.選択1, LayoutSlot.Log, MenuNode.LayoutMode.VerticalNested);
                }
            if(menu != MenuKind.Result)
                {
                AddMenuItem(選択画面.選択1, LayoutSlot.Root, LayoutSlot.Options, MenuLines(1, 10));
                SetLayout(選択画面.選択1, LayoutSlot.Options, MenuNode.LayoutMode.VerticalNested);
                }
            listed = new List<Route>();
            finishedCount = 0;
            // The Start menu lists every car in VehicleList order. The other kinds list finished
            // cars first, then running ones, and finishedCount marks where the finished rows end.
            if(menu == MenuKind.Start)
                {
                listed.AddRange(all);
                }
            else
                {
                index = 0;
                for(; index < finished.Count; index++)
                    {
                    listed.Add(finished[index]);
                    finishedCount++;
                    }
                index = 0;
                for(; index < pending.Count; index++)
                    {
                    listed.Add(pending[index]);
                    }
                }
            index = 0;
            for(; index < listed.Count; index++)
                {
                vehicle = listed[index];
                // Player rows use consecutive layout slots starting at 21, one per listed car.
                slot = (LayoutSlot)(21 + index);
                Location position = vehicle.GetPosition();
                positionLines = DescribePosition(position, vehicle.GetLaps());
                // Retired cars show a retired label instead of a position, except on the result
                // menu.
                if(vehicle.IsParked() && menu != MenuKind.Result)
                    {
                    positionLines = NameLines(9, 8);
                    }
                if(menu == MenuKind.Start)
                    {
                    // Roles are 1 for the first row and 2 for later rows, and any human car gets
                    // 3, which overrides both. A human car in row 2 gets 3.
                    role = 1;
                    if(index > 0)
                        {
                        role = 2;
                        }
                    if(vehicle.IsHuman())
                        {
                        role = 3;
                        }
                    AddMenuItem(選択画面.選択1, LayoutSlot.Players, slot, NameLines(1, vehicle.GetId()), NameLines(8, role), positionLines);
                    }
                else if(finishedCount > index)
                    {
                    AddMenuItem(選択画面.選択1, LayoutSlot.Players, slot, NameLines(2, index + 1), NameLines(1, vehicle.GetId()), TimeLines(vehicle.State.FinishTime));
                    }
                else if(vehicle.GetDurability() < 1)
                    {
                    AddMenuItem(選択画面.選択1, LayoutSlot.Players, slot, NameLines(12, 1), NameLines(1, vehicle.GetId()), positionLines);
                    }
                else
                    {
                    AddMenuItem(選択画面.選択1, LayoutSlot.Players, slot, NameLines(2, index + 1), NameLines(1, vehicle.GetId()), positionLines);
                    }
                if(vehicle.GetColor() == Direction.Black)
                    {
                    AddMenuItem(選択画面.選択1, slot, LayoutSlot.Root, NameLines(5, 1));
                    }
                if(vehicle.GetColor() == Direction.Silver)
                    {
                    AddMenuItem(選択画面.選択1, slot, LayoutSlot.Root, NameLines(5, 2));
                    }
                if(vehicle.GetColor() == Direction.White)
                    {
                    AddMenuItem(選択画面.選択1, slot, LayoutSlot.Root, NameLines(5, 3));
                    }
                if(vehicle.GetColor() == Direction.Purple)
                    {
                    AddMenuItem(選択画面.選択1, slot, LayoutSlot.Root, NameLines(5, 4));
                    }
                if(vehicle.GetColor() == Direction.Red)
                    {
                    AddMenuItem(選択画面.選択1, slot, LayoutSlot.Root, NameLines(5, 5));
                    }
                if(vehicle.GetColor() == Direction.Yellow)
                    {
                    AddMenuItem(選択画面.選択1, slot, LayoutSlot.Root, NameLines(5, 6));
                    }
                if(vehicle.GetColor() == Direction.Blue)
                    {
                    AddMenuItem(選択画面.選択1, slot, LayoutSlot.Root, NameLines(5, 7));
                    }
                // Durability below 1 gives 10, 2, durability 1 or 2 gives 10, 1, and 3 or more is
                // spoken as the number. Fuel follows the same pattern with 30 as the low mark.
                if(vehicle.GetDurability() < 1)
                    {
                    AddMenuItem(選択画面.選択1, slot, LayoutSlot.Root, NameLines(6, 1), NameLines(10, 2));
                    }
                else if(vehicle.GetDurability() < 3)
                    {
                    AddMenuItem(選択画面.選択1, slot, LayoutSlot.Root, NameLines(6, 1), NameLines(10, 1));
                    }
                else
                    {
                    AddMenuItem(選択画面.選択1, slot, LayoutSlot.Root, NameLines(6, 1), NumberLines(vehicle.GetDurability()));
                    }
                if(vehicle.GetFuel() < 1)
                    {
                    AddMenuItem(選択画面.選択1, slot, LayoutSlot.Root, NameLines(6, 2), NameLines(11, 2));
                    }
                else if(vehicle.GetFuel() < 30)
                    {
                    AddMenuItem(選択画面.選択1, slot, LayoutSlot.Root, NameLines(6, 2), NameLines(11, 1));
                    }
                else
                    {
                    AddMenuItem(選択画面.選択1, slot, LayoutSlot.Root, NameLines(6, 2), NumberLines(vehicle.GetFuel()));
                    }
                if(vehicle.Score() < 0)
                    {
                    AddMenuItem(選択画面.選択1, slot, LayoutSlot.Root, NameLines(6, 3), NameLines(15, 5));
                    }
                else
                    {
                    AddMenuItem(選択画面.選択1, slot, LayoutSlot.Root, NameLines(6, 3), NumberLines(vehicle.Score()));
                    }
                if(vehicle.GetState().Flagged)
                    {
                    AddMenuItem(選択画面.選択1, slot, LayoutSlot.Root, NameLines(13, 1));
                    }
                if(vehicle.GetState().Invincible > 0)
                    {
                    AddMenuItem(選択画面.選択1, slot, LayoutSlot.Root, NameLines(13, 2));
                    }
                if(vehicle.GetState().HasEffect(CodeValues.Steal))
                    {
                    AddMenuItem(選択画面.選択1, slot, LayoutSlot.Root, NameLines(13, 3));
                    }
                if(vehicle.GetState().HasEffect(CodeValues.Warp))
                    {
                    AddMenuItem(選択画面.選択1, slot, LayoutSlot.Root, NameLines(13, 4));
                    }
                if(vehicle.GetState().HasEffect(CodeValues.Guard))
                    {
                    AddMenuItem(選択画面.選択1, slot, LayoutSlot.Root, NameLines(13, 5));
                    }
                // Each occupied item slot adds the item's name and its count.
                foreach(PendingAction action in vehicle.ItemSlots)
                    {
                    if(action.Kind != ItemKind.None)
                        {
                        List<Card> itemLines = ItemNameLines(action.Kind);
                        AddMenuItem(選択画面.選択1, slot, LayoutSlot.Root, itemLines, NumberLines(action.Count));
                        }
                    }
                }
            if(menu != MenuKind.Result)
                {
                index = player.GetPosition().Segment;
                // The course list runs from the player's segment and includes the first goal tile,
                // then stops.
                for(; index < Track.GetSegmentCount(); index++)
                    {
                    cueLines = null;
                    tileLines = null;
                    // Turns other than straight, right or left leave cueLines null.
                    InputKind turn = Track.GetLookaheadTurn(index, 1);
                    tile = Track.GetLookaheadTile(index, 1);
                    if(turn == InputKind.Straight)
                        {
                        cueLines = NameLines(4, 1);
                        }
                    if(turn == InputKind.Right)
                        {
                        cueLines = NameLines(4, 2);
                        }
                    if(turn == InputKind.Left)
                        {
                        cueLines = NameLines(4, 3);
                        }
                    // The tile's numeric value is the name line index in group 7.
                    int tileIndex = (int)tile;
                    tileLines = NameLines(7, tileIndex);
                    if(index == player.GetPosition().Segment)
                        {
                        AddMenuItem(選択画面.選択1, LayoutSlot.Course, LayoutSlot.Root, MenuLines(11, 2), cueLines, tileLines);
                        }
                    else
                        {
                        AddMenuItem(選択画面.選択1, LayoutSlot.Course, LayoutSlot.Root, cueLines, tileLines);
                        }
                    if(tile == Session.Goal)
                        {
                        break;
                        }
                    }
                }
            // The log is listed newest first.
            index = LogEntries.Count - 1;
            for(; index > -1; index--)
                {
                List<Card> logLines = LogEntries[index];
                List<Card> timeLines = TimeLines(LogTimes[index]);
                AddMenuItem(選択画面.選択1, LayoutSlot.Log, LayoutSlot.Root, logLines, timeLines);
                }
            // Retry is always offered. Quit is offered only under the Timed rule.
            AddMenuItem(選択画面.選択1, LayoutSlot.Options, LayoutSlot.Retry, MenuLines(8, 2));
            if(RaceRule == RuleKind.Timed)
                {
                AddMenuItem(選択画面.選択1, LayoutSlot.Options, LayoutSlot.Quit, MenuLines(8, 3));
                }
            }
        menuLines = ui.GetCurrentCards();
        AppSettings.Texts.Compose(menuLines);
        // While skipping, the menu contents are built but the screen state is not switched to
        // Menu.
        if(Skipping)
            {
            return true;
            }
        SetState(ScreenState.Menu);
        return true;
        }

    private void SetLayout(選択画面 screen, LayoutSlot slot, MenuNode.LayoutMode mode)
        {
        ui.SetLayoutByKey(screen, (int)slot, mode);
        }

    private void AddMenuItem(選択画面 screen, LayoutSlot parent, LayoutSlot slot, List<Card> first)
        {
        ui.AddEntry(選択画面.選択1, (int)parent, (int)slot, first);
        }

    private void AddMenuItem(選択画面 screen, LayoutSlot parent, LayoutSlot slot, List<Card> first, List<Card> second)
        {
        ui.AddEntry(選択画面.選択1, (int)parent, (int)slot, first, second);
        }

    private void AddMenuItem(選択画面 screen, LayoutSlot parent, LayoutSlot slot, List<Card> first, List<Card> second, List<Card> third)
        {
        ui.AddEntry(選択画面.選択1, (int)parent, (int)slot, first, second, third);
        }

    private void AddMenuItem(選択画面 screen, LayoutSlot parent, LayoutSlot slot, List<Card> first, List<Card> second, List<Card> third, List<Card> fourth)
        {
        ui.AddEntry(選択画面.選択1, (int)parent, (int)slot, first, second, third, fourth);
        }

    /// <summary>
    /// Adds a Players entry named after each car under parent, skipping the current vehicle.
    /// </summary>
    private void AddOpponents(LayoutSlot parent)
        {
        for(int index = 0; index < Battlefield.VehicleCount(); index++)
            {
            Route vehicle = Battlefield.VehicleAt(index);
            if(vehicle != Battlefield.CurrentVehicle())
                {
                AddMenuItem(選択画面.選択1, parent, LayoutSlot.Players, NameLines(1, vehicle.GetId()));
                }
            }
        }

    /// <summary>
    /// Keyboard input has no pointer position, so -1 is passed for both coordinates.
    /// </summary>
    public override void OnKeyDown(Keys key)
        {
        HandleKey(key, false, -1, -1);
        }

    /// <summary>
    /// Keys go through the tutorial filter first. A Busy screen swallows the key and cancels
    /// pending events.
    /// </summary>
    private void HandleKey(Keys key, bool repeated, int x, int y)
        {
        List<Card> lines;
        int selected = -1;
        Route player;
        bool confirmed, endTurn;
        int digit;
        // The 500 ms gap before the end-of-turn command posted below.
        int delay = 500;
        player = Battlefield.CurrentVehicle();
        // Pending text is cancelled on every key, including keys the tutorial filter then drops.
        AppSettings.Texts.Cancel();
        if(!FilterTutorialKey(key))
            {
            return;
            }
        if(IsState(ScreenState.Busy))
            {
            CancelPending();
            return;
            }
        // A wrecked player opens the wreck menu with Enter. Other keys match no state below and do
        // nothing.
        if(IsState(ScreenState.Wrecked) && KeyMap.IsEnter(key))
            {
            ShowMenu(MenuKind.Wreck);
            return;
            }
        if(IsState(ScreenState.Finished) && KeyMap.IsEnter(key))
            {
            // Free stages end the round with 0 on Enter, without a result menu.
            if(StageMode == StageKind.Free1 || StageMode == StageKind.Free2 || StageMode == StageKind.Free3 || StageMode == StageKind.Free4)
                {
                EndRound(0);
                return;
                }
            // A network game holds the result menu until the end flag is 2.
            if(IsNetworkGame() && NetworkEndFlag != 2)
                {
                return;
                }
            ShowMenu(MenuKind.Result);
            return;
            }
        confirmed = false;
        if(IsState(ScreenState.Menu))
            {
            lines = null;
            CancelPending();
            // Home and End move with a step of -1, PageUp and PageDown with 5, Up and Down with
            // the default, and Left and Right change level. When any of these returns null,
            // Console.Beep plays a 100 Hz tone for 100 ms instead of speech.
            if(KeyMap.IsHome(key))
                {
                lines = ui.MoveSelection(0, -1);
                if(lines != null)
                    {
                    Queue(Layout.Say, lines, 0);
                    }
                if(lines == null)
                    {
                    Console.Beep(100, 100);
                    }
                return;
                }
            if(KeyMap.IsEnd(key))
                {
                lines = ui.MoveSelection(1, -1);
                if(lines != null)
                    {
                    Queue(Layout.Say, lines, 0);
                    }
                if(lines == null)
                    {
                    Console.Beep(100, 100);
                    }
                return;
                }
            if(KeyMap.IsPageUp(key))
                {
                lines = ui.MoveSelection(0, 5);
                if(lines != null)
                    {
                    Queue(Layout.Say, lines, 0);
                    }
                if(lines == null)
                    {
                    Console.Beep(100, 100);
                    }
                return;
                }
            if(KeyMap.IsPageDown(key))
                {
                lines = ui.MoveSelection(1, 5);
                if(lines != null)
                    {
                    Queue(Layout.Say, lines, 0);
                    }
                if(lines == null)
                    {
                    Console.Beep(100, 100);
                    }
                return;
                }
            if(KeyMap.IsDown(key))
                {
                lines = ui.MoveSelection(1);
                if(lines != null)
                    {
                    Queue(Layout.Say, lines, 0);
                    }
                if(lines == null)
                    {
                    Console.Beep(100, 100);
                    }
                return;
                }
            if(KeyMap.IsUp(key))
                {
                lines = ui.MoveSelection(0);
                if(lines != null)
                    {
                    Queue(Layout.Say, lines, 0);
                    }
                if(lines == null)
                    {
                    Console.Beep(100, 100);
                    }
                return;
                }
            if(KeyMap.IsLeft(key))
                {
                lines = ui.ChangeLevel(0);
                if(lines != null)
                    {
                    Queue(Layout.Say, lines, 0);
                    }
                if(lines == null)
                    {
                    Console.Beep(100, 100);
                    }
                return;
                }
            if(KeyMap.IsRight(key))
                {
                lines = ui.ChangeLevel(1);
                if(lines != null)
                    {
                    Queue(Layout.Say, lines, 0);
                    }
                if(lines == null)
                    {
                    Console.Beep(100, 100);
                    }
                return;
                }
            if(KeyMap.IsEnter(key))
                {
                DowndedCarIsMine = false;
                // The selected key is read before ReleaseScreen is called.
                selected = ui.GetSelectedKey();
                ui.ReleaseScreen();
                // Menu id 72 ends the round directly. In a network game a first-place car counts
                // as a win, and anything else counts as a loss.
                if(selected == (int)LayoutSlot.Retry)
                    {
                    // In a network game a first-place car ends with 1. Everyone else, and every
                    // offline game, ends with -1.
                    if(IsNetworkGame())
                        {
                        if(Battlefield.CurrentVehicle().GetPlace() == 1)
                            {
                            EndRound(1);
                            return;
                            }
                        EndRound(-1);
                        return;
                        }
                    EndRound(-1);
                    return;
                    }
                confirmed = true;
                }
            if(KeyMap.IsCancel(key))
                {
                DowndedCarIsMine = false;
                selected = ui.GetSelectedKey();
                ui.ReleaseScreen();
                confirmed = true;
                }
            if(confirmed)
                {
                // Cancel and Enter both go back to the state that was current before the menu
                // opened, and the branches below act on that state.
                RestoreState();
                // RestoreState has just put back the state that the menu replaced, so the tests
                // below see that state.
                if(IsState(ScreenState.Wrecked))
                    {
                    EndRound(-1);
                    return;
                    }
                // PlayerFinishTime is stored before EndRound. A winner ends with 1; any other
                // place ends with 0 in a network game and -1 offline.
                if(IsState(ScreenState.Finished) || IsState(ScreenState.Retired))
                    {
                    PlayerFinishTime = Battlefield.CurrentVehicle().State.FinishTime;
                    if(Battlefield.CurrentVehicle().GetPlace() == 1)
                        {
                        EndRound(1);
                        return;
                        }
                    if(IsNetworkGame())
                        {
                        EndRound(0);
                        return;
                        }
                    EndRound(-1);
                    return;
                    }
                // Closing the Start menu brings back Ready, and the countdown starts here. Online
                // play waits for Commands.Start, and OnCommand also answers that command with
                // StartCountdown.
                if(IsState(ScreenState.Ready))
                    {
                    if(AppSettings.Network.IsOnline() && !WaitFor(Commands.Start))
                        {
                        return;
                        }
                    StartCountdown(0);
                    return;
                    }
                // While online, resuming waits for command 10. If it has not arrived, the menu
                // state is kept.
                if(AppSettings.Network.IsOnline() && !WaitFor(10))
                    {
                    SetState(ScreenState.Menu);
                    return;
                    }
                // Any other state resumes the race. OnCommand(10) resumes too when the awaited
                // command arrives.
                Resume();
                return;
                }
            }
        if(IsState(ScreenState.Setup))
            {
            CancelPending();
            // In Setup, Left and Up move back and Right and Down move forward, with no speech.
            if(KeyMap.IsLeft(key) || KeyMap.IsUp(key))
                {
                ui.MoveSelection(0);
                return;
                }
            if(KeyMap.IsRight(key) || KeyMap.IsDown(key))
                {
                ui.MoveSelection(1);
                return;
                }
            digit = KeyMap.DigitOf(key);
            // A digit in the main menu is taken as the selection and treated as Enter. The menu's
            // own selection then replaces it.
            if(digit > -1 && MenuMode == InputMode.Main)
                {
                selected = digit;
                key = Keys.Return;
                }
            if(KeyMap.IsEnter(key))
                {
                DowndedCarIsMine = false;
                selected = ui.GetSelectedKey();
                ui.ReleaseScreen();
                if(MenuMode == InputMode.Main)
                    {
                    // On the Main page, key 20 opens the system page, keys below 10 pick an item
                    // and return to Racing, and anything else opens the item page. The key goes
                    // into Selection[0] for the following pages.
                    if(selected == 20)
                        {
                        ShowMenuPage(3);
                        MenuMode = InputMode.System;
                        }
                    else if(selected < 10)
                        {
                        // SetHeading is called with the heading the car already has.
                        Battlefield.CurrentVehicle().SelectItem(selected);
                        Battlefield.CurrentVehicle().SetHeading(Battlefield.CurrentVehicle().State.Heading);
                        SetState(ScreenState.Racing);
                        }
                    else
                        {
                        ShowMenuPage(2);
                        MenuMode = InputMode.ItemSelect;
                        }
                    Selection[0] = selected;
                    return;
                    }
                if(MenuMode == InputMode.ItemSelect)
                    {
                    Selection[0] = selected;
                    // On the item page, 100 goes back, 4 opens the target page, and any other key
                    // uses item slot key − 1.
                    if(selected == 100)
                        {
                        MenuMode = InputMode.Main;
                        ShowMenuPage(0);
                        return;
                        }
                    if(selected == 4)
                        {
                        MenuMode = InputMode.TargetSelect;
                        ShowMenuPage(3);
                        return;
                        }
                    UseItem(player, selected - 1);
                    MenuMode = InputMode.Main;
                    ShowMenuPage(0);
                    return;
                    }
                if(MenuMode == InputMode.TargetSelect)
                    {
                    Selection[1] = selected;
                    if(selected == 100)
                        {
                        MenuMode = InputMode.ItemSelect;
                        ShowMenuPage(2);
                        return;
                        }
                    // Menu ids are one-based, and item slots and vehicle ids are zero-based, hence
                    // the minus one.
                    Battlefield.CurrentVehicle().ItemSlots[Selection[0] - 1].Target = Battlefield.FindVehicleById(selected - 1);
                    UseItem(player, Selection[0] - 1);
                    MenuMode = InputMode.Main;
                    ShowMenuPage(0);
                    return;
                    }
                if(MenuMode == InputMode.System)
                    {
                    // The system page stays open only when key 42 is confirmed with Yes. The
                    // dialog's default button is the second one.
                    if(selected == 42 && MessageBox.Show(AppSettings.GetMessage(4, 1), string.Empty, MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) == DialogResult.Yes)
                        {
                        return;
                        }
                    MenuMode = InputMode.Main;
                    ShowMenuPage(0);
                    return;
                    }
                }
            return;
            }
        if(IsState(ScreenState.Racing))
            {
            endTurn = false;
            // Help and pause keys are consumed with no action while racing.
            if(KeyMap.IsHelp(key))
                {
                return;
                }
            if(KeyMap.IsPause(key))
                {
                return;
                }
            if(KeyMap.IsReplay(key))
                {
                AnnounceAll();
                return;
                }
            if(KeyMap.IsRanking(key))
                {
                AnnounceRanking();
                return;
                }
            if(Mode == GameScreenBase.PlayMode.Realtime)
                {
                // A client sends Enter to the host and forwards every other key rather than
                // steering locally.
                if(StageMode == StageKind.Network && IsClient())
                    {
                    if(key == Keys.Return)
                        {
                        Send(COMM_KEY, COMM_KEY_ENTER, (byte)CurrentVehicleId);
                        return;
                        }
                    ForwardKey(key);
                    return;
                    }
                // A host or offline player steers locally with the keys HandleVehicleKey knows.
                HandleVehicleKey(player, key);
                return;
                }
            // In turn-based play Enter ends the turn. Other keys go to the digit scan keys first,
            // then to HandleExtraKey.
            if(key == Keys.Return)
                {
                endTurn = true;
                }
            else
                {
                if(!HandleDigitKey(key))
                    {
                    HandleExtraKey(key);
                    }
                // A heading below 1 after a digit or extra key ends the turn, just as Enter does.
                if((int)Battlefield.CurrentVehicle().State.Heading < 1)
                    {
                    endTurn = true;
                    }
                }
            if(endTurn)
                {
                Log(StringTable.Get(96624997), 0, true);
                ui.SyncPiece(Battlefield.CurrentVehicle().State);
                SetState(ScreenState.Busy);
                // The turn ends by posting command 2/2 after the 500 ms delay. ProcessEvents then
                // routes it to OnTurnEnd or NextTurn depending on the mode.
                Post(Layout.Command, 2, 2, 0, delay);
                }
            return;
            }
        }

    /// <summary>
    /// In a network game that ends while a menu is open, the screen waits for command 10
    /// afterwards.
    /// </summary>
    private void EndRound(int result)
        {
        base.EndRound(result);
        if(IsNetworkGame() && IsState(ScreenState.Menu))
            {
            WaitFor(10);
            }
        }

    /// <summary>
    /// Step(false, false) runs one pass without redraw, so computer cars skip DecideAction. On a
    /// host or offline it also sets 次ループ判定時刻 1000 ms ahead.
    /// </summary>
    private void Resume()
        {
        SetState(ScreenState.Racing);
        // The race clock, held while the menu was open, runs on.
        AppSettings.Clock.Start();
        SetupSounds();
        Step(false, false);
        }

    /// <summary>
    /// Returns start + 2000, the slot the spoken minutes take in the schedule.
    /// </summary>
    public int AnnounceTime(int start)
        {
        int delay = start;
        // Integer division drops the remainder, so 1250 becomes 2.
        int minutes = ElapsedTime / 600;
        Post(Layout.Speak, 100, 1, minutes, delay);
        delay += 2000;
        return delay;
        }

    private void BattleControl_MouseMove(object sender, MouseEventArgs e)
        {
        }

    private void BattleControl_MouseUp(object sender, MouseEventArgs e)
        {
        if(IsBusy())
            {
            return;
            }
        if(Locked)
            {
            return;
            }
        // A mouse click is handled as a Space key press unless the screen is busy or locked.
        OnKeyDown(Keys.Space);
        }

    public void ApplyData(int code, int value, int[] data)
        {
        }

    /// <summary>
    /// Codes 62 to 65 steer, 66 jumps, and 67 to 70 use whatever item sits in slots 0 to 3.
    /// </summary>
    private bool HandleAction(int action)
        {
        Route player = Battlefield.CurrentVehicle();
        // Steering here uses the band count of the player's segment, while HandleVehicleKey passes
        // the row count.
        int bands = Track.GetBandCount(player.GetSegment());
        if(action == 63)
            {
            player.Steer(Steer.Left, bands);
            }
        if(action == 62)
            {
            player.Steer(Steer.Right, bands);
            }
        if(action == 65)
            {
            player.Steer(Steer.LeftFast, bands);
            }
        if(action == 64)
            {
            player.Steer(Steer.RightFast, bands);
            }
        // UseItemOfKind looks the kind up again through FindItem, so the slot used is whichever
        // one FindItem returns for that kind.
        if(action == 67)
            {
            UseItemOfKind(player, player.ItemSlots[0].Kind);
            }
        if(action == 68)
            {
            UseItemOfKind(player, player.ItemSlots[1].Kind);
            }
        if(action == 69)
            {
            UseItemOfKind(player, player.ItemSlots[2].Kind);
            }
        if(action == 70)
            {
            UseItemOfKind(player, player.ItemSlots[3].Kind);
            }
        if(action == 66)
            {
            TryJump(player);
            }
        // Every action code, known or not, returns true.
        return true;
        }

    /// <summary>
    /// Positions are scaled by 10 for the sound player.
    /// </summary>
    private void SetListener(Location position)
        {
        // Across, Layer and Along go to the three sound axes in that order, so Across 3 becomes
        // 30.
        AppSettings.SoundPlayer.SetListenerPosition(position.Across * 10, position.Layer * 10, position.Along * 10);
        }

    /// <summary>
    /// Same ×10 scaling as SetListener, applied to one sound handle.
    /// </summary>
    private void SetSoundPosition(int sound, Location position)
        {
        AppSettings.SoundPlayer.SetPosition(sound, position.Across * 10, position.Layer * 10, position.Along * 10);
        }

    /// <summary>
    /// OnTick's entry point, which always passes false for automatic.
    /// </summary>
    private int Step(bool redraw)
        {
        return Step(redraw, false);
        }

    /// <summary>
    /// Runs one frame and returns a delay in ms, or -1 when the frame is frozen and 0 when a client
    /// skips it. In order, it throttles host syncs, handles frozen states and the network end,
    /// updates each car's effects, sounds and logs, and runs one simulation pass on a host or
    /// offline while clients only draw. It then plays drift and engine sounds, rebuilds the labels,
    /// resolves contacts, renders, celebrates the player's finish and runs the commentary.
    /// </summary>
    private int Step(bool redraw, bool automatic)
        {
        Route player;
        List<Card> lines;
        int delay, drift;
        Target target;
        Status state;
        int pan;
        int now = Environment.TickCount;
        delay = 0;
        Steer steer;
        int direction, index, loops;
        TrafficSimulation.MoveResult result;
        InputKind cue;
        SoundEffect effect;
        int loop;
        Location destination;
        Route runner;
        int place;
        // Running cars are listed before the pass moves anyone, so the homing checks below use the
        // order from the start of the frame.
        List<Route> pending = Battlefield.GetRunningVehicles();
        lines = null;
        player = Battlefield.CurrentVehicle();
        if(IsClient() && SkipNextClientStep)
            {
            // The flag drops exactly one Step and is cleared on the way out.
            SkipNextClientStep = false;
            return 0;
            }
        // Host snapshots go out at most once per 50 ms, however often Step runs.
        if(LastSyncTime + 50 < now)
            {
            if(IsHost())
                {
                SyncClients();
                }
            // LastSyncTime advances on clients too, though only a host sends. With LastSyncTime
            // 1000, a Step at 1049 sends nothing and one at 1051 sends.
            LastSyncTime = now;
            }
        // Outside racing and finished, engine loops are silenced and the frame is only drawn.
        if(!IsState(ScreenState.Racing) && !IsState(ScreenState.Finished))
            {
            StopVehicleSounds();
            ReleaseSound(player.Sounds.CellSoundHandle);
            ReleaseSound(player.Sounds.TileSoundHandle);
            if(redraw)
                {
                Render();
                }
            // Returning here leaves 次ループ判定時刻 unchanged.
            return -1;
            }
        if(IsHost() || NetworkEndFlag == 2)
            {
            // The end deadline is set only once, while RaceEndTime is still 0. The race is then
            // closed 3000 ms after ShouldEnd first reports true, which gives clients a final sync.
            if(RaceEndTime == 0 && ShouldEnd())
                {
                // If ShouldEnd is first true at 50000, this sets 53000, and the first Step at or
                // after 53000 closes the race.
                RaceEndTime = now + 3000;
                }
            if(RaceEndTime > 0 && RaceEndTime <= now)
                {
                SyncClients();
                // Setting this to 2 is what lets the Finished-state Enter key reach the result
                // menu in a network game.
                NetworkEndFlag = 2;
                // Retired is neither Racing nor Finished, so later Steps stop at the state check
                // above and this block does not run again.
                SetState(ScreenState.Retired);
                ShowMenu(MenuKind.Result);
                // Command 9 makes clients set the same flag to 2, so their result menus unlock
                // too.
                BroadcastCommand(9, 0, 0, 0);
                }
            }
        // An offline wreck freezes the frame. Online, the race keeps running.
        if(IsState(ScreenState.Wrecked) && !AppSettings.Network.IsOnline())
            {
            StopVehicleSounds();
            ReleaseSound(player.Sounds.CellSoundHandle);
            ReleaseSound(player.Sounds.TileSoundHandle);
            if(redraw)
                {
                Render();
                }
            return -1;
            }
        // With no active cars left, the clock stops and the player's loops are released.
        if(Battlefield.CountActive() == 0)
            {
            AppSettings.Clock.Stop();
            StopVehicleSounds();
            ReleaseSound(player.Sounds.CellSoundHandle);
            ReleaseSound(player.Sounds.TileSoundHandle);
            }
        int engine;
        StateTracker.ChangeKind loadChange;
        int tires;
        bool champion;
        Session tile;
        CellState cell;
        SoundEffect cellEffect;
        List<int> expired;
        if(IsState(ScreenState.Finished))
            {
            // The finish commentary is posted only once, the first time progress is marked.
            if(player.Progress.MarkStarted())
                {
                // Command 20 runs CommentResult 3000 ms later.
                Post(Layout.Command, 20, 0, 0, 3000);
                champion = false;
                if(StageMode == StageKind.Cup1 || StageMode == StageKind.Cup2 || StageMode == StageKind.Cup3 || StageMode == StageKind.Cup4)
                    {
                    if(!FinalStage && player.GetPlace() == 1)
                        {
                        champion = true;
                        }
                    }
                if(champion)
                    {
                    Post(Layout.Speak, 70, 20, 1, 6000);
                    }
                else
                    {
                    Post(Layout.Speak, 70, 20, 2, 6000);
                    }
                }
            }
        else
            {
            // Effects on the track are updated from the race clock only while the race has not
            // finished.
            Effects.Update(AppSettings.Clock.Now());
            // The player's wreck is checked before the per-car loop.
            if(player.GetState().Durability < 1 || player.GetState().Fuel < 1)
                {
                // In a network game a wreck is logged once, while the flag is still 0, and the car
                // keeps running instead of switching to the Wrecked state.
                if(IsNetworkGame())
                    {
                    if(NetworkEndFlag == 0)
                        {
                        if(player.GetState().Durability < 1)
                            {
                            lines = FillTextName(MessageLines(40, 2), player);
                            AddLog(lines);
                            }
                        if(player.GetState().Fuel < 1)
                            {
                            lines = FillTextName(MessageLines(40, 3), player);
                            AddLog(lines);
                            }
                        }
                    NetworkEndFlag = 1;
                    }
                else
                    {
                    SetState(ScreenState.Wrecked);
                    StopAllSounds();
                    // The lose sound and speech come at once. The lose music and the wreck picture
                    // follow at 2000 ms.
                    Queue(Layout.Sound, SoundEffect.Lose, 0);
                    Queue(Layout.Music, MusicTrack.Lose, 2000);
                    if(player.GetState().Durability < 1)
                        {
                        Queue(Layout.Speak, 70, 6, 1, 0);
                        Queue(Layout.Picture, Picture.Wrecked, 2000);
                        lines = FillTextName(MessageLines(40, 2), player);
                        AddLog(lines);
                        }
                    if(player.GetState().Fuel < 1)
                        {
                        Queue(Layout.Speak, 70, 5, 1, 0);
                        Queue(Layout.Picture, Picture.NoFuel, 2000);
                        lines = FillTextName(MessageLines(40, 3), player);
                        AddLog(lines);
                        }
                    // Once Wrecked, the offline freeze check above returns on every later Step.
                    return -1;
                    }
                }
            if(AppSettings.Clock.Ticked())
                {
                // Each tick of the race clock resets the step counter.
                ResetCounter();
                }
            int clock = AppSettings.Clock.Now();
            UpdateTargetSounds();
            foreach(Route vehicle in Battlefield.VehicleList())
                {
                // Effects expire before the sound update, so a car whose effect just ended loses
                // that loop in the same frame.
                ExpireEffects(vehicle);
                UpdateVehicleSound(vehicle);
                vehicle.GetState().Update(clock);
                // Each car's wreck or out-of-fuel line is logged once, and never after it has
                // finished.
                if(!vehicle.GetState().Announced && !vehicle.GetState().Finished)
                    {
                    if(vehicle.GetState().Durability < 1)
                        {
                        lines = FillTextName(MessageLines(40, 2), vehicle);
                        AddLog(lines);
                        vehicle.GetState().Announced = true;
                        }
                    else if(vehicle.GetState().Fuel < 1)
                        {
                        lines = FillTextName(MessageLines(40, 3), vehicle);
                        AddLog(lines);
                        vehicle.GetState().Announced = true;
                        }
                    else if(player == vehicle)
                        {
                        state = vehicle.GetState();
                        Track.GetSegment(vehicle.GetSegment());
                        // A turn cue is played only when the player enters a new segment, based on
                        // the segment after it.
                        if(player.Sounds.SetSegment(player.GetSegment()) == StateTracker.ChangeKind.On)
                            {
                            // GetSegmentWrapped lets the cue on the last segment look at the first
                            // one.
                            ItemRecord record = Track.GetSegmentWrapped(player.GetSegment() + 1);
                            StateTracker.ChangeKind turn = player.Sounds.DetectTurn(record, false);
                            cue = InputKind.Straight;
                            if(turn == StateTracker.ChangeKind.Right)
                                {
                                cue = InputKind.Right;
                                }
                            if(turn == StateTracker.ChangeKind.Left)
                                {
                                cue = InputKind.Left;
                                }
                            PlayCues(cue, InputKind.None, 0);
                            }
                        target = Effects.FindNear(state.GetPosition(), 10);
                        if(target != null)
                            {
                            // The warning is panned by lane. A target in lane 1 with the player in
                            // lane 3 gives SortOrder.Less.
                            direction = SortOrder.Equal;
                            if(target.Position.GetLane() < state.Position.GetLane())
                                {
                                direction = SortOrder.Less;
                                }
                            if(target.Position.GetLane() > state.Position.GetLane())
                                {
                                direction = SortOrder.Greater;
                                }
                            // A mine warns only when it is in the same segment and further along
                            // in rows. Missiles and traps are also rate-limited by the throttle
                            // check.
                            if(target.Kind == ItemKind.Mine && target.Position.Segment == state.Position.Segment && target.Position.Along > state.Position.Along)
                                {
                                PlayPanned(SoundEffect.Warning, direction);
                                }
                            if(target.Kind == ItemKind.Missile && target.ChasedCar == Battlefield.CurrentVehicle() && vehicle.Sounds.ThrottleElapsed())
                                {
                                PlayPanned(SoundEffect.Warning, direction);
                                }
                            if(target.Kind == ItemKind.Trap && vehicle.Sounds.ThrottleElapsed())
                                {
                                PlayPanned(SoundEffect.Warning, direction);
                                }
                            }
                        tile = Track.GetSegmentTile(state.GetPosition().Segment);
                        cell = Track.GetCellStateDefault(state.GetPosition().Segment, 0, state.GetPosition().GetLane());
                        // SetSession and SetCellState return true only when the tile or cell
                        // differs from the last one seen, so loops change only on transitions.
                        if(vehicle.Sounds.SetSession(tile))
                            {
                            effect = TileSound(tile);
                            // A bump tile only releases the old loop and starts no new one.
                            if(effect == SoundEffect.TileBump)
                                {
                                ReleaseSound(vehicle.Sounds.TileSoundHandle);
                                }
                            else if(effect != SoundEffect.None)
                                {
                                ReleaseSound(vehicle.Sounds.TileSoundHandle);
                                vehicle.Sounds.TileSoundHandle = PlayLooped(effect);
                                // Tile loops run at volume 20.
                                SetVolume(vehicle.Sounds.TileSoundHandle, 20);
                                }
                            }
                        if(vehicle.Sounds.SetCellState(cell))
                            {
                            if(vehicle.Sounds.CellSoundHandle > -1)
                                {
                                ReleaseSound(vehicle.Sounds.CellSoundHandle);
                                }
                            cellEffect = CellSound(cell);
                            if(cellEffect != SoundEffect.None)
                                {
                                // The hazard loop is started with the paused flag set.
                                vehicle.Sounds.CellSoundHandle = PlayLooped(cellEffect, true);
                                }
                            }
                        StateTracker.ChangeKind laneChange = vehicle.Sounds.DetectWallSideChange();
                        if(laneChange == StateTracker.ChangeKind.Right)
                            {
                            // Only the local player's car rumbles on a lane change. The sound
                            // plays for any car processed here.
                            if(vehicle.GetId() == CurrentVehicleId)
                                {
                                // Left and right lane changes swap which pair of arguments carries
                                // the 8000 value.
                                AppSettings.Rumble.Vibrate(0, 0, 200, 8000, 200);
                                }
                            PlayPanned(SoundEffect.LaneChange, SortOrder.Greater);
                            }
                        if(laneChange == StateTracker.ChangeKind.Left)
                            {
                            if(vehicle.GetId() == CurrentVehicleId)
                                {
                                AppSettings.Rumble.Vibrate(0, 8000, 200, 0, 200);
                                }
                            PlayPanned(SoundEffect.LaneChange, SortOrder.Less);
                            }
                        }
                    }
                }
            }
        Battlefield.SortBy(0);
        loops = CounterSteps();
        // The counter's step count is read, which keeps its state consistent, but it is then
        // overridden, so exactly one simulation pass runs per Step.
        loops = 1;
        if(TutorialStage != TutorialStep.None)
            {
            loops = 1;
            }
        // Clients only draw the state received from the host. They never run the simulation.
        if(IsClient())
            {
            foreach(Route vehicle in Battlefield.SortedVehicleList())
                {
                // A colour received from the host that differs from the drawn one is repainted
                // first.
                if(vehicle.GetState().Color != vehicle.GetState().DrawnColor)
                    {
                    Recolor(vehicle, vehicle.GetState().Color);
                    }
                delay = DrawVehicle(vehicle, delay);
                if(vehicle.IsFinished())
                    {
                    // A finished car's piece is removed with a Draw 3 event after it is drawn.
                    Queue(Layout.Draw, 3, vehicle.GetId(), 0, 0, delay);
                    }
                }
            // Clients hold back the rest of the frame until the time stored at the end of the
            // previous Step.
            if(次ループ判定時刻 > 0 && 次ループ判定時刻 > now)
                {
                return -1;
                }
            delay = 200;
            }
        else
            {
            foreach(Route vehicle in Battlefield.VehicleList())
                {
                // Dirty cars are passed to ui.SyncPiece before the pass moves them.
                if(vehicle.IsDirty())
                    {
                    ui.SyncPiece(vehicle.State);
                    }
                }
            // Slipstreams are relinked before each pass, so ordering decisions use current positions.
            for(loop = 0; loop < loops; loop++)
                {
                Battlefield.LinkSlipstreams();
                foreach(Route vehicle in Battlefield.SortedVehicleList())
                    {
                    // Out-of-race and stopped cars are neither moved nor drawn.
                    if(!vehicle.IsOutOfRace() && !vehicle.IsStopped())
                        {
                        if(vehicle.IsAutomatic())
                            {
                            // Computer decisions and item use happen only on redraw steps, so the
                            // pass that Resume runs leaves them out.
                            if(redraw)
                                {
                                if(!automatic)
                                    {
                                    // A normal step sets AiFlag to 1 on every automatic car before
                                    // any decision.
                                    vehicle.GetState().AiFlag = 1;
                                    }
                                // The player's car is driven by the computer only under
                                // auto-pilot.
                                if(vehicle != Battlefield.CurrentVehicle() || AppSettings.AutoPilot)
                                    {
                                    Battlefield.DecideAction(vehicle);
                                    ApplySelectedItem(vehicle, 0);
                                    if(vehicle.WarpRequested)
                                        {
                                        TryWarp(vehicle, 0);
                                        }
                                    }
                                }
                            }
                        result = TrafficSimulation.MoveResult.None;
                        if(vehicle.GetState().HasEffect(CodeValues.Steal))
                            {
                            // With the Steal effect a car moves on roughly one tick in three.
                            if(RandomInt(3) == 0)
                                {
                                result = Battlefield.ScanAhead(vehicle);
                                }
                            }
                        else
                            {
                            result = Battlefield.ScanAhead(vehicle);
                            }
                        delay = DrawVehicle(vehicle, delay);
                        // IsFinished is checked after OnFinished, so the piece removal follows
                        // whatever state OnFinished leaves.
                        if(result == TrafficSimulation.MoveResult.Finished)
                            {
                            OnFinished(vehicle);
                            if(vehicle.IsFinished())
                                {
                                Queue(Layout.Draw, 3, vehicle.GetId(), 0, 0, delay);
                                }
                            }
                        // An automatic step that stops the player's car opens the menu.
                        if(vehicle == Battlefield.CurrentVehicle() && result == TrafficSimulation.MoveResult.Stopped)
                            {
                            if(automatic)
                                {
                                Post(Layout.Menu, (int)MenuKind.Status, 1, 0, delay);
                                }
                            }
                        // ShakeRequest and CrashRequest are one-shot. Each is cleared right after
                        // it is handled.
                        if(vehicle.GetState().ShakeRequest == 1)
                            {
                            ShakeVehicle(vehicle, 0, 1);
                            vehicle.GetState().ShakeRequest = 0;
                            }
                        if(vehicle.GetState().CrashRequest)
                            {
                            SpinVehicle(vehicle, delay);
                            vehicle.GetState().CrashRequest = false;
                            }
                        }
                    }
                Route first;
                foreach(Target moving in Effects.Targets())
                    {
                    // A chased car's position overrides a stored Destination, and a target with
                    // neither gets a null destination.
                    destination = null;
                    if(pending.Count > 0)
                        {
                        first = pending[0];
                        // A moving target within 3 segments of the first running car is halted
                        // before it is advanced.
                        if(Track.GetShortestSpan(first.GetPosition().Segment, moving.Position.Segment) < 3)
                            {
                            moving.Halt();
                            }
                        }
                    if(moving.Destination != null && moving.Destination.Segment > -1)
                        {
                        destination = moving.Destination;
                        }
                    if(moving.ChasedCar != null)
                        {
                        destination = moving.ChasedCar.GetState().GetPosition();
                        }
                    // A homing target with no chased car chases the first-placed car, but
                    // only while it is still behind that car.
                    if(moving.Mode == TargetMode.Homing && moving.ChasedCar == null)
                        {
                        runner = Battlefield.FindByPlace(1);
                        if(runner != null && moving.Position.Segment < runner.GetPosition().Segment)
                            {
                            moving.ChasedCar = runner;
                            }
                        }
                    if(Effects.Advance(Battlefield, moving, destination))
                        {
                        // Only targets that Advance reports as moved are drawn, and each one adds
                        // 500 ms to delay.
                        delay = DrawTarget(moving, delay);
                        }
                    }
                expired = Effects.Expired();
                for(index = 0; index < expired.Count; index++)
                    {
                    // Expired targets are removed from the view at once, with no accumulated
                    // delay.
                    delay = 0;
                    Queue(Layout.Draw, 4, expired[index], 0, 0, delay);
                    }
                }
            }
        drift = player.DriftLevel();
        // A drift level of -1 skips every drift sound and leaves the skid loop in its last state.
        if(drift > -1)
            {
            pan = SortOrder.Equal;
            steer = player.SteerDirection();
            if(steer == Steer.Right || steer == Steer.RightFast || steer == Steer.RightDrift)
                {
                pan = SortOrder.Greater;
                }
            else if(steer == Steer.Left || steer == Steer.LeftFast || steer == Steer.LeftDrift)
                {
                pan = SortOrder.Less;
                }
            // The drift sound plays only above speed 1, at volume 10, panned toward the steering
            // side.
            if(player.Speed() > 1)
                {
                PlayAtVolume(SoundEffect.Drift, pan, 10);
                }
            // Drift levels 0 and 4 keep the skid loop on. Levels 1 to 3 play a turn sound instead,
            // with a softer right sound when there is no directional sound.
            if(drift == 0 || drift == 4)
                {
                AppSettings.SoundPlayer.Play(Battlefield.CurrentVehicleState().SkidSound);
                }
            else
                {
                StopSound(Battlefield.CurrentVehicleState().SkidSound);
                if(HasDirectionalSound())
                    {
                    if(drift == 1)
                        {
                        PlayAtVolume(SoundEffect.TurnLeft, pan, 30);
                        }
                    if(drift == 2)
                        {
                        PlayAtVolume(SoundEffect.TurnStraight, SortOrder.Equal, 30);
                        }
                    if(drift == 3)
                        {
                        PlayAtVolume(SoundEffect.TurnRight, pan, 30);
                        }
                    }
                else
                    {
                    if(drift == 1)
                        {
                        PlayAtVolume(SoundEffect.TurnLeft, pan, 30);
                        }
                    if(drift == 2)
                        {
                        PlayAtVolume(SoundEffect.TurnStraight, SortOrder.Equal, 30);
                        }
                    if(drift == 3)
                        {
                        PlayAtVolume(SoundEffect.TurnRightSoft, pan, 30);
                        }
                    }
                }
            }
        engine = player.GetState().EngineSound;
        // Engine pan is centred on Across 12 and spans twelve units to each side. Across 18
        // gives 0.5, Across 0 gives -1, and Across 24 gives 1.
        AppSettings.SoundPlayer.SetPan(engine, (player.GetPosition().Across - 12) / 12f);
        // Engine pitch is the raw speed.
        AppSettings.SoundPlayer.SetPitch(engine, player.Speed());
        // A change in the blocked state starts or stops the tire loop.
        loadChange = player.Sounds.DetectBlockedChange();
        tires = Battlefield.CurrentVehicleState().TireSound;
        if(loadChange == StateTracker.ChangeKind.On)
            {
            AppSettings.SoundPlayer.Play(tires);
            }
        else if(loadChange == StateTracker.ChangeKind.Off)
            {
            StopSound(tires);
            }
        // The display list uses sort key 1 after the simulation used key 0.
        Battlefield.SortBy(1);
        ui.ClearLabels();
        // The first label is the race clock. Finished cars follow in green with their finish
        // times, then running cars with their brush and progress.
        ui.AddLabel(FormatTime(AppSettings.Clock.Now()), Brushes.Black);
        foreach(Route finished in Battlefield.GetFinishedVehicles())
            {
            ui.AddLabel(finished.DisplayName() + StringTable.Get(96625008) + FormatTime(finished.State.FinishTime), Brushes.Green);
            }
        foreach(Route running in Battlefield.GetRunningVehicles())
            {
            ui.AddLabel(running.DisplayName() + StringTable.Get(96625008) + Battlefield.ProgressOf(running).ToString(), running.GetState().Brush);
            }
        DrawHighlight();
        DrawExtras();
        // Only a host or offline game resolves contacts, and only on redraw steps. Each car starts
        // at delay 0, and the delays returned are dropped.
        if(!IsClient())
            {
            if(!redraw)
                {
                delay = 1000;
                }
            else
                {
                delay = 100;
                foreach(Route vehicle in Battlefield.SortedVehicleList())
                    {
                    ResolveContacts(vehicle, 0);
                    }
                }
            }
        if(redraw && loops > 0)
            {
            Render();
            }
        // The next-frame time is taken from this delay: 1000 ms when not redrawing, 100 ms on a
        // host redraw, and 200 ms on a client.
        次ループ判定時刻 = delay + now;
        // CheckFinished reports the player's finish once. Sounds are stopped before the result
        // cues are queued, and clearing MusicSuppressed lets the Win or Lose track queued at 2000
        // ms play.
        if(Battlefield.CommentWatcher.CheckFinished(player))
            {
            MusicSuppressed = false;
            StopAllSounds();
            lines = FillTextName(MessageLines(16, 1), player);
            AddLog(lines);
            place = player.GetPlace();
            if(place == 1)
                {
                Queue(Layout.Speak, 70, 3, 1, 0);
                Queue(Layout.Sound, SoundEffect.Win, 0);
                Queue(Layout.Music, MusicTrack.Win, 2000);
                Queue(Layout.Picture, Picture.Win, 2000);
                if(FinalStage)
                    {
                    Queue(Layout.Sound, SoundEffect.Champion, 4000);
                    }
                lines = FillTextName(MessageLines(9, 100), player);
                AddLog(lines);
                }
            else
                {
                Queue(Layout.Sound, SoundEffect.Lose, 0);
                // Third place speaks 70, 3, 3 and logs message 9, 3.
                Queue(Layout.Speak, 70, 3, place, 0);
                Queue(Layout.Music, MusicTrack.Lose, 2000);
                Queue(Layout.Picture, Picture.Lose, 2000);
                lines = FillTextName(MessageLines(9, place), player);
                AddLog(lines);
                }
            StopSound(Battlefield.CurrentVehicle().GetState().EngineSound);
            }
        // A Silenced value other than 0 mutes the per-frame commentary but not the event updates.
        if(Battlefield.CurrentVehicle().GetState().Silenced == 0)
            {
            Comment();
            }
        // UpdateCommentary runs even when Silenced mutes Comment.
        UpdateCommentary();
        return delay;
        }

    public override void OnScheduled(Layout kind, int value1, int value2, int value3, int value4, int value5, object payload, int delay)
        {
        }

    private void SetLevel(int sound, float level)
        {
        AppSettings.SoundPlayer.SetLevel(sound, level);
        }

    private void SetVolume(int sound, int volume)
        {
        AppSettings.SoundPlayer.SetVolume(sound, volume);
        }

    /// <summary>
    /// Centred playback at the given volume.
    /// </summary>
    private int PlayAtVolume(SoundEffect effect, int volume)
        {
        return PlayAtVolume(effect, SortOrder.Equal, volume);
        }

    /// <summary>
    /// The volume is set after PlaySound has applied its default of 80, so the caller's value wins.
    /// </summary>
    private int PlayAtVolume(SoundEffect effect, int pan, int volume)
        {
        int sound = PlayPanned(effect, pan);
        SetVolume(sound, volume);
        return sound;
        }

    private int Play(SoundEffect effect)
        {
        return PlayPanned(effect, SortOrder.Equal);
        }

    private int PlayPanned(SoundEffect effect, int pan)
        {
        return PlaySound(effect, pan, false, false);
        }

    /// <summary>
    /// Looped sounds are always centred. This overload starts them unpaused.
    /// </summary>
    private int PlayLooped(SoundEffect effect)
        {
        return PlaySound(effect, SortOrder.Equal, true, false);
        }

    /// <summary>
    /// The paused flag passes through to PlaySoundFile. SetupSounds starts the skid, wind and tire
    /// loops this way.
    /// </summary>
    private int PlayLooped(SoundEffect effect, bool paused)
        {
        return PlaySound(effect, SortOrder.Equal, true, paused);
        }

    /// <summary>
    /// Returns the sound-file key for an effect, or an empty string for any effect not listed, such
    /// as the turn sounds that PlaySound maps itself. TileBump and Chime20 read the same table
    /// entry, and Win and Lose read the same entries PlayMusic uses for those tracks.
    /// </summary>
    public string SoundKey(SoundEffect effect)
        {
        string key = string.Empty;
        if(effect == SoundEffect.Tires)
            {
            key = StringTable.Get(96625016);
            }
        if(effect == SoundEffect.Brake)
            {
            key = StringTable.Get(96624969);
            }
        if(effect == SoundEffect.Horn)
            {
            key = StringTable.Get(96624981);
            }
        if(effect == SoundEffect.Engine)
            {
            key = StringTable.Get(96625067);
            }
        if(effect == SoundEffect.Clap)
            {
            key = StringTable.Get(96625076);
            }
        if(effect == SoundEffect.Crash)
            {
            key = StringTable.Get(96625024);
            }
        if(effect == SoundEffect.Bump)
            {
            key = StringTable.Get(96625043);
            }
        if(effect == SoundEffect.Cheer)
            {
            key = StringTable.Get(96625121);
            }
        if(effect == SoundEffect.Start)
            {
            key = StringTable.Get(96625137);
            }
        if(effect == SoundEffect.Drift)
            {
            key = StringTable.Get(96625149);
            }
        if(effect == SoundEffect.Collision)
            {
            key = StringTable.Get(96625100);
            }
        if(effect == SoundEffect.Skid)
            {
            key = StringTable.Get(96625115);
            }
        if(effect == SoundEffect.Fail)
            {
            key = StringTable.Get(96624677);
            }
        if(effect == SoundEffect.Blocked)
            {
            key = StringTable.Get(96624692);
            }
        if(effect == SoundEffect.Boost)
            {
            key = StringTable.Get(96624641);
            }
        if(effect == SoundEffect.Shield)
            {
            key = StringTable.Get(96624658);
            }
        if(effect == SoundEffect.Heavy)
            {
            key = StringTable.Get(96624671);
            }
        if(effect == SoundEffect.Mine)
            {
            key = StringTable.Get(96624747);
            }
        if(effect == SoundEffect.Missile)
            {
            key = StringTable.Get(96624758);
            }
        if(effect == SoundEffect.Barrier)
            {
            key = StringTable.Get(96624707);
            }
        if(effect == SoundEffect.Reset)
            {
            key = StringTable.Get(96624719);
            }
        if(effect == SoundEffect.Stun)
            {
            key = StringTable.Get(96624735);
            }
        if(effect == SoundEffect.Oil)
            {
            key = StringTable.Get(96624809);
            }
        if(effect == SoundEffect.Ghost)
            {
            key = StringTable.Get(96624824);
            }
        if(effect == SoundEffect.Swap)
            {
            key = StringTable.Get(96624774);
            }
        if(effect == SoundEffect.Magnet)
            {
            key = StringTable.Get(96624787);
            }
        if(effect == SoundEffect.Shockwave)
            {
            key = StringTable.Get(96624796);
            }
        if(effect == SoundEffect.Anchor)
            {
            key = StringTable.Get(96624876);
            }
        if(effect == SoundEffect.Steal)
            {
            key = StringTable.Get(96624892);
            }
        if(effect == SoundEffect.Teleport)
            {
            key = StringTable.Get(96624843);
            }
        if(effect == SoundEffect.Warp)
            {
            key = StringTable.Get(96624852);
            }
        if(effect == SoundEffect.Spin)
            {
            key = StringTable.Get(96625443);
            }
        if(effect == SoundEffect.Fanfare)
            {
            key = StringTable.Get(96625454);
            }
        if(effect == SoundEffect.Win)
            {
            key = StringTable.Get(96625461);
            }
        if(effect == SoundEffect.Lose)
            {
            key = StringTable.Get(96625411);
            }
        if(effect == SoundEffect.Grab)
            {
            key = StringTable.Get(96625422);
            }
        if(effect == SoundEffect.Warning)
            {
            key = StringTable.Get(96625434);
            }
        if(effect == SoundEffect.LaneChange)
            {
            key = StringTable.Get(96625508);
            }
        if(effect == SoundEffect.Pickup)
            {
            key = StringTable.Get(96625524);
            }
        if(effect == SoundEffect.Wind)
            {
            key = StringTable.Get(96625475);
            }
        if(effect == SoundEffect.Cue)
            {
            key = StringTable.Get(96625485);
            }
        if(effect == SoundEffect.CueDouble)
            {
            key = StringTable.Get(96625501);
            }
        if(effect == SoundEffect.Chime1)
            {
            key = StringTable.Get(96625586);
            }
        if(effect == SoundEffect.Chime2)
            {
            key = StringTable.Get(96625592);
            }
        if(effect == SoundEffect.Chime3)
            {
            key = StringTable.Get(96625542);
            }
        if(effect == SoundEffect.Chime4)
            {
            key = StringTable.Get(96625548);
            }
        if(effect == SoundEffect.Chime5)
            {
            key = StringTable.Get(96625562);
            }
        if(effect == SoundEffect.Chime6)
            {
            key = StringTable.Get(96625632);
            }
        if(effect == SoundEffect.Chime7)
            {
            key = StringTable.Get(96625646);
            }
        if(effect == SoundEffect.Chime8)
            {
            key = StringTable.Get(96625652);
            }
        if(effect == SoundEffect.Chime9)
            {
            key = StringTable.Get(96625661);
            }
        if(effect == SoundEffect.Chime10)
            {
            key = StringTable.Get(96625610);
            }
        if(effect == SoundEffect.Chime11)
            {
            key = StringTable.Get(96625619);
            }
        if(effect == SoundEffect.Chime12)
            {
            key = StringTable.Get(96625624);
            }
        if(effect == SoundEffect.Chime13)
            {
            key = StringTable.Get(96625185);
            }
        if(effect == SoundEffect.Chime14)
            {
            key = StringTable.Get(96625198);
            }
        if(effect == SoundEffect.Chime15)
            {
            key = StringTable.Get(96625207);
            }
        if(effect == SoundEffect.Chime16)
            {
            key = StringTable.Get(96625213);
            }
        if(effect == SoundEffect.Chime17)
            {
            key = StringTable.Get(96625163);
            }
        if(effect == SoundEffect.Chime18)
            {
            key = StringTable.Get(96625169);
            }
        if(effect == SoundEffect.Chime19)
            {
            key = StringTable.Get(96625183);
            }
        if(effect == SoundEffect.Chime20)
            {
            key = StringTable.Get(96625253);
            }
        if(effect == SoundEffect.Chime21)
            {
            key = StringTable.Get(96625267);
            }
        if(effect == SoundEffect.TileBump)
            {
            key = StringTable.Get(96625253);
            }
        if(effect == SoundEffect.TileSand)
            {
            key = StringTable.Get(96625273);
            }
        if(effect == SoundEffect.TileIce)
            {
            key = StringTable.Get(96625223);
            }
        if(effect == SoundEffect.TileWarp)
            {
            key = StringTable.Get(96625233);
            }
        if(effect == SoundEffect.TileSpring)
            {
            key = StringTable.Get(96625247);
            }
        if(effect == SoundEffect.TileWater)
            {
            key = StringTable.Get(96625323);
            }
        if(effect == SoundEffect.TileGrass)
            {
            key = StringTable.Get(96625335);
            }
        if(effect == SoundEffect.TileMud)
            {
            key = StringTable.Get(96625286);
            }
        if(effect == SoundEffect.CountBeep)
            {
            key = StringTable.Get(96625302);
            }
        if(effect == SoundEffect.CountGo)
            {
            key = StringTable.Get(96625376);
            }
        if(effect == SoundEffect.CueStraight)
            {
            key = StringTable.Get(96625394);
            }
        if(effect == SoundEffect.CueRight)
            {
            key = StringTable.Get(96625405);
            }
        if(effect == SoundEffect.CueLeft)
            {
            key = StringTable.Get(96625353);
            }
        if(effect == SoundEffect.Menu)
            {
            key = StringTable.Get(96625364);
            }
        if(effect == SoundEffect.Lesson)
            {
            key = StringTable.Get(96625952);
            }
        if(effect == SoundEffect.Champion)
            {
            key = StringTable.Get(96625971);
            }
        if(effect == SoundEffect.Ambient1)
            {
            key = StringTable.Get(96625922);
            }
        if(effect == SoundEffect.Ambient4)
            {
            key = StringTable.Get(96625938);
            }
        if(effect == SoundEffect.Ambient6)
            {
            key = StringTable.Get(96625948);
            }
        if(effect == SoundEffect.Ambient3)
            {
            key = StringTable.Get(96626025);
            }
        if(effect == SoundEffect.Ambient7)
            {
            key = StringTable.Get(96626043);
            }
        if(effect == SoundEffect.Ambient5)
            {
            key = StringTable.Get(96625994);
            }
        if(effect == SoundEffect.Ambient2)
            {
            key = StringTable.Get(96626010);
            }
        if(effect == SoundEffect.TrapHum)
            {
            key = StringTable.Get(96626085);
            }
        if(effect == SoundEffect.CoinHum)
            {
            key = StringTable.Get(96626097);
            }
        if(effect == SoundEffect.Guard)
            {
            key = StringTable.Get(96626109);
            }
        if(effect == SoundEffect.BoosterHum)
            {
            key = StringTable.Get(96626062);
            }
        return key;
        }

    /// <summary>
    /// Resolves the key, lets the turn sounds replace both key and pan, then starts the sound and
    /// returns its handle, or 0 when there is no key.
    /// </summary>
    private int PlaySound(SoundEffect effect, int pan, bool looped, bool paused)
        {
        int sound = 0;
        string key = SoundKey(effect);
        // Turn cues override the caller's pan and reuse chime sound files, so their direction
        // comes only from the pan.
        if(effect == SoundEffect.TurnLeftSoft)
            {
            // TurnLeft and TurnRight read the same entry and differ only by pan. The soft pair
            // shares another entry, and TurnStraight a third, always centred.
            pan = SortOrder.Less;
            key = StringTable.Get(96625253);
            }
        if(effect == SoundEffect.TurnLeft)
            {
            pan = SortOrder.Less;
            key = StringTable.Get(96625185);
            }
        if(effect == SoundEffect.TurnStraight)
            {
            pan = SortOrder.Equal;
            key = StringTable.Get(96625632);
            }
        if(effect == SoundEffect.TurnRight)
            {
            pan = SortOrder.Greater;
            key = StringTable.Get(96625185);
            }
        if(effect == SoundEffect.TurnRightSoft)
            {
            pan = SortOrder.Greater;
            key = StringTable.Get(96625253);
            }
        // An effect with no key returns handle 0, which StopSound and ReleaseSound both ignore.
        if(key != string.Empty)
            {
            if(looped)
                {
                // Looped sounds take the paused flag instead of the pan, so a loop is never panned
                // here.
                sound = PlaySoundFile(key, paused);
                }
            else
                {
                sound = PlaySoundFile(key, pan);
                }
            // Every played sound starts at volume 80. Callers that want another level set it
            // afterwards.
            SetVolume(sound, 80);
            }
        return sound;
        }

    private void StopAllSounds()
        {
        AppSettings.SoundPlayer.StopAll();
        }

    public void StopSound(int sound)
        {
        // Handles below 1 mean no sound, so they are skipped.
        if(sound < 1)
            {
            return;
            }
        AppSettings.SoundPlayer.Stop(sound);
        }

    /// <summary>
    /// Same guard as StopSound: handle 0 from PlaySound and -1 from ApplyEffect are both skipped.
    /// </summary>
    public void ReleaseSound(int sound)
        {
        if(sound < 1)
            {
            return;
            }
        AppSettings.SoundPlayer.Release(sound);
        }

    public bool IsRetired()
        {
        if(IsState(ScreenState.Retired))
            {
            return true;
            }
        return false;
        }

    private void ResetElapsed()
        {
        ElapsedTime = InitialElapsedTime;
        }

    private int RandomInt(int max)
        {
        return KeyMap.Random(max);
        }

    /// <summary>
    /// Resets every car, relinks slipstreams, re-sorts and clears シーケンスキー移動退避時間, then posts command
    /// 2/2 at once. Outside realtime that leads to NextTurn.
    /// </summary>
    private void RestartTurn(int start)
        {
        SetState(ScreenState.Busy);
        Battlefield.ResetAll();
        Battlefield.LinkSlipstreams();
        Battlefield.SortAll();
        シーケンスキー移動退避時間 = 0;
        Post(Layout.Command, 2, 2, 0, 0);
        }

    private void OnTurnEnd(int start)
        {
        }

    /// <summary>
    /// Starts the next car's turn, and forms a loop with RunLineup. For a computer car NextTurn
    /// posts 2/5, RunLineup moves the car and posts 2/2, and 2/2 calls NextTurn again, until
    /// AdvanceLineup returns null.
    /// </summary>
    private void NextTurn(int start)
        {
        int delay = start;
        // A null lineup means every car has had its turn, so the lineup is closed.
        Route vehicle = Battlefield.AdvanceLineup();
        if(vehicle == null)
            {
            FinishLineup(delay, false);
            return;
            }
        int id = vehicle.State.Id;
        bool blocked = false;
        // blocked adds a slipstream note to the turn announcement.
        blocked = Battlefield.IsInSlipstream(vehicle);
        Post(Layout.Music, MusicTrack.Stop, delay);
        Battlefield.ResetMatching(vehicle);
        List<Card> lines;
        // The player's own turn ends in command 2/3, which sets the Racing state. A computer turn
        // ends in 2/5, which runs its moves.
        if(id == CurrentVehicleId)
            {
            lines = FillTextName(MessageLines(10, 1), vehicle);
            Queue(Layout.Say, lines, delay);
            // From start 0, the turn line is at 0, the slipstream note at 1500, and command 2/3 at
            // 1500, or at 3500 when the note is included.
            delay += 1500;
            if(blocked)
                {
                Post(Layout.Say, 11, 1, 1, delay);
                delay += 2000;
                }
            ScheduleNext(delay);
            Post(Layout.Command, 2, 3, 0, delay);
            return;
            }
        List<Card> otherLines = FillTextName(MessageLines(10, 2), vehicle);
        Queue(Layout.SayOther, otherLines, delay);
        delay += 1500;
        if(blocked)
            {
            Post(Layout.SayOther, 11, 1, 1, delay);
            delay += 2000;
            }
        Post(Layout.Command, 2, 5, シーケンスキー移動退避時間, delay);
        }

    /// <summary>
    /// Runs one computer car's turn at the current lineup position. value carries the シーケンスキー移動退避時間
    /// passed through command 2/5.
    /// </summary>
    private void RunLineup(int start, int value)
        {
        int index;
        int delay = start;
        Route vehicle = Battlefield.CurrentLineup();
        Status state = vehicle.GetState();
        // A flagged car is announced, and its flag is cleared before it moves.
        if(vehicle.State.Flagged)
            {
            Post(Layout.Speak, 10, 1, 1, delay);
            delay += 2000;
            vehicle.State.Flagged = false;
            }
        // Advance runs before DecideAction, and the step count is read after both.
        vehicle.Advance();
        Battlefield.DecideAction(vehicle);
        int steps = state.StepCount();
        index = 0;
        // The car moves up to its step count, stopping early at the finish, and contacts are
        // resolved after each step.
        for(; index < steps; index++)
            {
            TrafficSimulation.MoveResult result = Battlefield.ScanAhead(vehicle);
            delay = DrawVehicle(vehicle, delay);
            if(result == TrafficSimulation.MoveResult.Finished)
                {
                OnFinished(vehicle);
                break;
                }
            delay = ResolveContacts(vehicle, delay);
            }
        // Cars are re-sorted before command 2/2 hands over to the next turn.
        Battlefield.SortAll();
        Post(Layout.Command, 2, 2, 0, delay);
        }

    /// <summary>
    /// The checks run in this order: cars, then targets, then cells. Each one extends the delay
    /// passed on to the next.
    /// </summary>
    private int ResolveContacts(Route vehicle, int start)
        {
        int delay = start;
        delay = ResolveCollision(vehicle, delay);
        delay = ResolveTarget(vehicle, delay);
        delay = CheckCell(vehicle, delay);
        return delay;
        }

    /// <summary>
    /// Digits 1, 2 and 3 scan ahead at lane offsets -1, 0 and 1. Any other key returns false, so
    /// HandleExtraKey gets it.
    /// </summary>
    public bool HandleDigitKey(Keys key)
        {
        int digit = KeyMap.DigitOf(key);
        if(digit > -1)
            {
            if(digit == 1)
                {
                ScanAhead(-1, 0);
                return true;
                }
            if(digit == 2)
                {
                ScanAhead(0, 0);
                return true;
                }
            if(digit == 3)
                {
                ScanAhead(1, 0);
                return true;
                }
            }
        return false;
        }

    /// <summary>
    /// Handles driving keys for any car, local or remote through OnRemoteKey. Each test is
    /// separate, so a key matching several tests acts on all of them.
    /// </summary>
    public bool HandleVehicleKey(Route vehicle, Keys key)
        {
        // Steering uses the row count of the car's segment.
        int rows = Track.GetRowCount(vehicle.GetSegment());
        if(KeyMap.IsLeft(key))
            {
            vehicle.Steer(Steer.Left, rows);
            }
        if(KeyMap.IsRight(key))
            {
            vehicle.Steer(Steer.Right, rows);
            }
        if(KeyMap.IsUp(key))
            {
            TryJump(vehicle);
            }
        if(KeyMap.IsDown(key))
            {
            vehicle.UseBrake();
            }
        if(KeyMap.IsKey(key, StringTable.Get(96626072)))
            {
            UseItem(vehicle, 0);
            }
        if(KeyMap.IsKey(key, StringTable.Get(96626144)))
            {
            UseItem(vehicle, 1);
            }
        if(KeyMap.IsKey(key, StringTable.Get(96626152)))
            {
            UseItem(vehicle, 2);
            }
        if(KeyMap.IsKey(key, StringTable.Get(96626160)))
            {
            UseItem(vehicle, 3);
            }
        // The fifth key tries a pickup first. Only when that is refused does it try a warp, and
        // the warp's result, 1 or 2, goes to the car's owner.
        if(KeyMap.IsKey(key, StringTable.Get(96626168)) && !TryPickup(vehicle, 0))
            {
            if(TryWarp(vehicle, 0))
                {
                PlayFor(vehicle, SoundEffect.Boost, 0);
                // A remote car's result goes to its client as an event. The local player's result
                // is shown here.
                if(vehicle != Battlefield.CurrentVehicle())
                    {
                    SendWarpResult(1, (byte)vehicle.GetId(), vehicle.ClientId());
                    }
                else
                    {
                    ShowWarpResult(1);
                    }
                }
            else if(vehicle != Battlefield.CurrentVehicle())
                {
                SendWarpResult(2, (byte)vehicle.GetId(), vehicle.ClientId());
                }
            else
                {
                ShowWarpResult(2);
                }
            }
        // The menu key is handled only for the local player's car.
        if(Battlefield.CurrentVehicle() != vehicle)
            {
            return true;
            }
        if(KeyMap.IsEnter(key))
            {
            // A host tells clients that Enter was pressed before opening its own menu.
            if(IsHost())
                {
                Send(COMM_KEY, COMM_KEY_ENTER, (byte)CurrentVehicleId);
                }
            Post(Layout.Menu, 1, 1, 0, 0);
            }
        return true;
        }

    /// <summary>
    /// Result 1 speaks the warp line and resets LastSpeechTime. Result 2 shows the failure text
    /// with 3 as its last argument and beeps.
    /// </summary>
    private void ShowWarpResult(int result)
        {
        List<Card> lines = null;
        if(result == 1)
            {
            lines = VoiceLines(102, 1, 1);
            Queue(Layout.Speak, lines, 0);
            LastSpeechTime = Environment.TickCount;
            }
        if(result == 2)
            {
            string text = MessageText(122, 1);
            ui.ShowText(StatusCodes.Imported, text, 3);
            Console.Beep();
            }
        }

    public bool HandleExtraKey(Keys key)
        {
        return true;
        }

    /// <summary>
    /// Returns true when the car is on a warp tile and not ghosted. The car is then reconfigured as
    /// at spawn, cleared of steering and items, boosted and braked.
    /// </summary>
    public bool TryWarp(Route vehicle, int start)
        {
        // A car with the Ghost effect cannot warp or pick up items.
        if(vehicle.GetState().HasEffect(CodeValues.Ghost))
            {
            return false;
            }
        List<Card> lines = null;
        int segment = vehicle.GetSegment();
        Track.GetCellStateDefault(segment, 0, vehicle.GetPosition().GetLane());
        // WarpRequested is cleared before the tile test, so a request made off a warp tile is
        // dropped.
        vehicle.WarpRequested = false;
        if(Track.GetSegmentTile(segment) != Session.Warp)
            {
            return false;
            }
        // The warp message is queued only for the local player's car. The log line is added for
        // every car.
        if(vehicle.GetId() == CurrentVehicleId)
            {
            Queue(Layout.Say, 122, 2, start);
            MessageText(122, 2);
            }
        lines = FillTextName(MessageLines(40, 5), vehicle);
        AddLog(lines);
        PlayFor(vehicle, SoundEffect.Teleport, 0);
        // The car gets the Warp effect for 5 seconds with no loop sound.
        ApplyEffect(vehicle, CodeValues.Warp, SoundEffect.None, 5);
        vehicle.Configure(Track.LapCount, Track.GetSegmentCount(), OpponentCount);
        vehicle.ClearSteering();
        vehicle.ClearItems();
        vehicle.Boost();
        vehicle.Brake();
        return true;
        }

    /// <summary>
    /// Returns false off an item tile or under Ghost. Otherwise it returns true after one of three
    /// outcomes.
    /// </summary>
    public bool TryPickup(Route vehicle, int start)
        {
        if(vehicle.GetState().HasEffect(CodeValues.Ghost))
            {
            return false;
            }
        string text;
        bool crashed, reset;
        int segment, roll, index;
        segment = vehicle.GetSegment();
        Track.GetCellStateDefault(segment, 0, vehicle.GetPosition().GetLane());
        if(Track.GetSegmentTile(segment) != Session.Item)
            {
            return false;
            }
        // The item is drawn before the roll, so it is taken even when the roll spins the car or
        // clears its items.
        ItemKind item = vehicle.PickItem();
        crashed = false;
        reset = false;
        roll = RandomInt(15);
        // A roll above 13 spins the car, 12 or 13 clears its items, and anything lower grants the
        // picked item.
        if(roll > 13)
            {
            crashed = true;
            }
        else if(roll > 11)
            {
            reset = true;
            }
        if(crashed)
            {
            SpinVehicle(vehicle, start);
            }
        else if(reset)
            {
            PlayFor(vehicle, SoundEffect.Reset, 0);
            ResetItems(vehicle);
            }
        else
            {
            PlayFor(vehicle, SoundEffect.Pickup, 0);
            // A successful pickup adds the Pickup effect for 1 second.
            ApplyEffect(vehicle, CodeValues.Pickup, SoundEffect.None, 1);
            }
        text = string.Empty;
        if(crashed)
            {
            text = SayFor(vehicle, 121, 1);
            }
        else if(reset)
            {
            text = SayFor(vehicle, 121, 2);
            }
        else
            {
            index = ItemMessageIndex(item);
            // Items that have no message index show an empty status.
            if(index > 0)
                {
                text = SayFor(vehicle, 120, index);
                }
            }
        // For a remote car the text is empty, because SayLinesFor formats only for the local
        // player.
        ui.ShowText(StatusCodes.Imported, text, 3);
        return true;
        }

    public void TryJump(Route vehicle)
        {
        int delay = 0;
        int result = vehicle.TryJump();
        // Result -2 means the jump failed, and only the local player hears about it.
        if(vehicle.GetId() == CurrentVehicleId && result == -2)
            {
            Post(Layout.Say, 20, 1, delay + 200);
            Post(Layout.Sound, SoundEffect.Fail, delay);
            }
        }

    /// <summary>
    /// Returns true only when TryApplyAction reports 1. A result of 0 plays the fail sound, and any
    /// other result does nothing and returns false.
    /// </summary>
    public bool UseItem(Route vehicle, int slot)
        {
        bool used = false;
        int segment = vehicle.GetSegment();
        // Items cannot be used on an ice tile. The car gets a Blocked effect for one second
        // instead.
        if(Track.GetSegmentTile(segment) == Session.Ice)
            {
            ApplyEffect(vehicle, CodeValues.Blocked, SoundEffect.None, 1);
            ui.SyncPiece(vehicle.State);
            PlayFor(vehicle, SoundEffect.Blocked, 0);
            return false;
            }
        int result = Battlefield.TryApplyAction(vehicle, slot);
        if(result == 1)
            {
            ApplySelectedItem(vehicle, 0);
            used = true;
            }
        else if(result == 0)
            {
            PlayFor(vehicle, SoundEffect.Fail, 0);
            }
        return used;
        }

    public bool UseItemOfKind(Route vehicle, ItemKind item)
        {
        int slot = vehicle.FindItem(item);
        // A kind the car does not hold is rejected without touching the battlefield.
        if(slot < 0)
            {
            return false;
            }
        return UseItem(vehicle, slot);
        }

    public void ScheduleNext(int delay)
        {
        }

    /// <summary>
    /// Only Start, Win and Lose have keys. Any other track, Stop included, plays nothing after
    /// being recorded.
    /// </summary>
    private void PlayMusic(MusicTrack track)
        {
        string key = string.Empty;
        // Asking for the track that is already current does nothing, even if playback was
        // suppressed for it.
        if(CurrentMusic == track)
            {
            return;
            }
        if(track == MusicTrack.Stop)
            {
            // Stop silences the channel here. Other tracks rely on the Music event, which stops
            // the channel before calling.
            AppSettings.MusicChannel.StopAll();
            }
        CurrentMusic = track;
        // The track is recorded even when playback is suppressed, so the same request later is
        // ignored. StartCountdown clears this flag before queuing the start music.
        if(MusicSuppressed)
            {
            return;
            }
        if(track == MusicTrack.Start)
            {
            key = StringTable.Get(96626112);
            }
        if(track == MusicTrack.Win)
            {
            key = StringTable.Get(96625461);
            }
        if(track == MusicTrack.Lose)
            {
            key = StringTable.Get(96625411);
            }
        if(key != string.Empty)
            {
            AppSettings.MusicChannel.PlayLoop(key);
            }
        }

    /// <summary>
    /// Clears every item slot of one car. TryPickup's reset roll and the Reset item both use it.
    /// </summary>
    private void ResetItems(Route vehicle)
        {
        for(int index = 0; index < vehicle.ItemSlots.Length; index++)
            {
            vehicle.ItemSlots[index].Clear();
            }
        }

    /// <summary>
    /// Resets Effects, then clears every slot of every car.
    /// </summary>
    private void ResetAllItems()
        {
        Effects.Reset();
        for(int vehicleIndex = 0; vehicleIndex < Battlefield.VehicleCount(); vehicleIndex++)
            {
            int index;
            Route vehicle = Battlefield.VehicleAt(vehicleIndex);
            for(index = 0; index < vehicle.ItemSlots.Length; index++)
                {
                vehicle.ItemSlots[index].Clear();
                }
            }
        }

    /// <summary>
    /// Hits every other car within 10 units in either direction, then removes targets within a
    /// route distance of 10 and releases their hums.
    /// </summary>
    private void Shockwave(Route source)
        {
        int index = 0;
        for(; index < Battlefield.VehicleCount(); index++)
            {
            Route vehicle = Battlefield.VehicleAt(index);
            if(vehicle != source && Math.Abs(Track.MeasureSignedDistance(source, vehicle)) <= 10)
                {
                HitWithShockwave(vehicle, 0);
                }
            }
        // Targets are walked from the end, so removing one does not shift the ones still to visit.
        index = Effects.Count() - 1;
        for(; index > -1; index--)
            {
            Target target = Effects.TargetAt(index);
            if(Track.MeasureRouteDistance(source, target) <= 10)
                {
                Effects.Remove(target);
                ReleaseSound(target.SoundHandle);
                }
            }
        }

    /// <summary>
    /// Uses the car's first selected item slot and returns the delay after the item's sounds and
    /// hits. Each kind applies its own effect, and then the item is announced, spoken for rivals,
    /// and logged once.
    /// </summary>
    private int ApplySelectedItem(Route vehicle, int start)
        {
        int delay = start;
        vehicle.GetId();
        ItemKind item;
        int index;
        Route target, other;
        List<Card> lines;
        SoundEffect effect;
        List<Card> logLines = new List<Card>();
        bool isPlayer;
        int messageIndex = 0;
        target = null;
        item = ItemKind.None;
        isPlayer = false;
        if(vehicle == Battlefield.CurrentVehicle())
            {
            isPlayer = true;
            }
        index = 0;
        // Only the first selected slot among the four is used and consumed.
        for(; index < 4; index++)
            {
            if(vehicle.ItemSlots[index].Selected)
                {
                target = vehicle.ItemSlots[index].Target;
                // Using an item zeroes the heading, which in turn-based play makes the Heading
                // check end the turn.
                vehicle.State.Heading = 0;
                item = vehicle.ItemSlots[index].Kind;
                vehicle.Ranking.SetPendingAction(vehicle.ItemSlots[index]);
                // The pending action is given to both Ranking and Progress. UpdateCommentary later
                // takes it from Progress to log a rival's item use.
                vehicle.Progress.SetPendingAction(new PendingAction { Kind = item, Target = target });
                vehicle.ItemSlots[index].Consume();
                break;
                }
            }
        messageIndex = ItemMessageIndex(item);
        if(item != ItemKind.None)
            {
            effect = SoundEffect.None;
            if(item == ItemKind.Boost)
                {
                vehicle.Boost();
                PlayFor(vehicle, SoundEffect.Boost, delay);
                }
            if(item == ItemKind.Shield)
                {
                // Shield lasts 3 seconds. Heavy, Ghost, Magnet and Anchor last 5.
                ApplyEffect(vehicle, CodeValues.Shield, SoundEffect.Shield, 3);
                }
            if(item == ItemKind.Heavy)
                {
                ApplyEffect(vehicle, CodeValues.Heavy, SoundEffect.Heavy, 5);
                }
            if(item == ItemKind.Ghost)
                {
                ApplyEffect(vehicle, CodeValues.Ghost, SoundEffect.Ghost, 5);
                }
            if(item == ItemKind.Magnet)
                {
                ApplyEffect(vehicle, CodeValues.Magnet, SoundEffect.Magnet, 5);
                }
            if(item == ItemKind.Anchor)
                {
                ApplyEffect(vehicle, CodeValues.Anchor, SoundEffect.Anchor, 5);
                }
            if(item == ItemKind.Curse)
                {
                CurseRandom(vehicle, delay);
                }
            if(item == ItemKind.Mine)
                {
                // Three mines are dropped: at the tail, and at offsets of one and a half
                // Dimensions.Unit.
                Effects.Drop(vehicle, ItemKind.Mine, vehicle.Tail());
                Effects.Drop(vehicle, ItemKind.Mine, vehicle.Offset(Dimensions.Unit, 0));
                Effects.Drop(vehicle, ItemKind.Mine, vehicle.Offset(Dimensions.Unit / 2, 0));
                PlayFor(vehicle, SoundEffect.Mine, delay);
                delay += 200;
                }
            if(item == ItemKind.Paint)
                {
                // Paint marks three segments from the head with marker 1, then damages each other
                // car standing on a cell with that marker. Each hit adds 2000 ms.
                PaintArea(vehicle.Head(), 5, 3, 1, delay);
                PlayFor(vehicle, SoundEffect.Barrier, delay);
                delay += 200;
                delay = HitCarsOnMarker(vehicle, 1, ItemKind.Paint, delay);
                delay += 1000;
                }
            if(item == ItemKind.Missile)
                {
                if(target == null)
                    {
                    // Missile and Steal fall back to FindOtherReady when no target was chosen.
                    target = Battlefield.FindOtherReady(vehicle);
                    }
                Effects.Launch(vehicle, ItemKind.Missile, vehicle.Head(), target);
                PlayFor(vehicle, SoundEffect.Missile, delay);
                delay += 200;
                }
            if(item == ItemKind.Oil)
                {
                effect = SoundEffect.Oil;
                if(isPlayer)
                    {
                    // Oil and steal loops are silent on the player's own car. The one-shot sound
                    // still plays.
                    effect = SoundEffect.None;
                    }
                vehicle.Brake();
                ApplyEffect(vehicle, CodeValues.Oil, effect, 1);
                PlayFor(vehicle, SoundEffect.Oil, delay);
                delay += 200;
                }
            if(item == ItemKind.Steal)
                {
                if(target == null)
                    {
                    target = Battlefield.FindOtherReady(vehicle);
                    }
                effect = SoundEffect.Steal;
                if(isPlayer)
                    {
                    effect = SoundEffect.None;
                    }
                // The target gets Steal for 5 seconds, which makes Step move that car only when
                // RandomInt(3) gives 0.
                ApplyEffect(target, CodeValues.Steal, effect, 5);
                PlayFor(vehicle, SoundEffect.Steal, delay);
                delay += 200;
                lines = FillTextName(MessageLines(100, 15), vehicle);
                AddLog(lines);
                lines = FillTextName(MessageLines(40, 7), target);
                logLines.AddRange(lines);
                AnnounceHit(target, ItemKind.Steal);
                }
            if(item == ItemKind.Warp)
                {
                index = 0;
                for(; index < 15; index++)
                    {
                    // A warp moves the car 15 rows forward, one at a time, so segment and lap
                    // wrapping is applied on every step.
                    vehicle.State.Position.Along++;
                    Track.AdvancePosition(ref vehicle.State.Position, ref vehicle.State.Laps);
                    }
                PlayFor(vehicle, SoundEffect.Warp, delay);
                delay += 200;
                }
            if(item == ItemKind.Swap)
                {
                // Swap needs at least two ranked cars. With fewer, the item is already consumed
                // but nothing else happens.
                if(Battlefield.SortedVehicleList().Count < 2)
                    {
                    return delay;
                    }
                other = Battlefield.SortedVehicleList()[0];
                // The partner is the top-ranked car, or the second one when the user is the top
                // car.
                if(other == vehicle)
                    {
                    other = Battlefield.SortedVehicleList()[1];
                    }
                if(target == null)
                    {
                    target = other;
                    }
                Direction ownColor = vehicle.GetColor();
                Direction otherColor = other.GetColor();
                Recolor(vehicle, otherColor, false);
                Recolor(other, ownColor, false);
                vehicle.RefreshColor();
                other.RefreshColor();
                PlayFor(vehicle, SoundEffect.Swap, delay);
                AnnounceHit(other, ItemKind.Swap);
                lines = FillTextNames(MessageLines(40, 6), other, vehicle);
                logLines.AddRange(lines);
                }
            if(item == ItemKind.Reset)
                {
                ResetItems(vehicle);
                PlayFor(vehicle, SoundEffect.Reset, delay);
                delay += 200;
                }
            if(item == ItemKind.Shockwave)
                {
                Shockwave(vehicle);
                PlayFor(vehicle, SoundEffect.Shockwave, delay);
                delay += 200;
                }
            // AnnounceItem uses start rather than the accumulated delay, so the item speech comes
            // before the item's own sounds.
            AnnounceItem(vehicle, item, start);
            // Other cars' item use is also spoken as a message. The player only gets the log line.
            if(!isPlayer)
                {
                lines = FillTextNames(MessageLines(100, messageIndex), vehicle, target);
                Queue(Layout.SayOther, lines, delay);
                }
            // The generic log line is used only when the item did not write its own.
            if(logLines.Count == 0)
                {
                logLines = FillTextNames(MessageLines(100, ItemMessageIndex(item)), vehicle, target);
                }
            AddLog(logLines);
            }
        return delay;
        }

    /// <summary>
    /// Sets marker and a fresh tag on the cells of position's lane, for segments consecutive
    /// segments, and schedules their clearing. A host also encodes the cells and sends them to
    /// clients.
    /// </summary>
    public void PaintArea(Location position, int unused, int segments, int marker, int start)
        {
        int segmentIndex, row, column, cellTag;
        // A lane is Dimensions.Unit columns wide. The paint skips the first and last column of the
        // lane and only covers the ones in between.
        int firstColumn = position.GetLane() * Dimensions.Unit;
        for(segmentIndex = 0; segmentIndex < segments; segmentIndex++)
            {
            int firstRow = 0;
            if(segmentIndex == 0)
                {
                // Only the first segment starts at the car's row. Later segments are painted from
                // row 0.
                firstRow = position.Along;
                }
            Track.GetCellGrid(position.Segment + segmentIndex);
            SegmentInfo info = Track.GetSegmentInfo(position.Segment + segmentIndex);
            List<NativeHeader> headers = new List<NativeHeader>();
            // Each segment gets its own tag from Effects.NextTag, and so its own clear command.
            cellTag = Effects.NextTag();
            byte[] data;
            for(row = firstRow; row < Dimensions.Large; row++)
                {
                for(column = firstColumn + 1; column < firstColumn + Dimensions.Unit - 1; column++)
                    {
                    Track.SetCellValues(info.Index, column, row, marker, cellTag);
                    // Only the host builds cell headers and sends them to clients.
                    if(IsHost())
                        {
                        NativeHeader header;
                        header = default(NativeHeader);
                        header.Segment = info.Index;
                        // Across and Along are cast to byte, so only their low eight bits are
                        // sent.
                        header.Across = (byte)column;
                        header.Reserved = 0;
                        header.Along = (byte)row;
                        header.Value = (byte)marker;
                        header.Tag = cellTag;
                        headers.Add(header);
                        }
                    }
                }
            // Painted cells are cleared by tag 2000 ms after the start. The host sends the same
            // command to clients so their cells clear too.
            Queue(Layout.Command, 5, 1, cellTag, start + 2000);
            if(IsHost())
                {
                data = NetworkCodec.EncodeCells(headers);
                if(data != null)
                    {
                    Send(COMM_DATA, COMM_DATA_CELLS, data);
                    BroadcastCommand(5, 1, cellTag, start + 2000);
                    }
                }
            }
        }

    /// <summary>
    /// Returns start plus 2000 for each car hit. Two hits from 200 return 4200.
    /// </summary>
    public int HitCarsOnMarker(Route source, int marker, ItemKind item, int start)
        {
        int delay = start;
        Status state;
        Cell cell;
        int shake;
        List<Card> lines;
        foreach(Route vehicle in Battlefield.VehicleList())
            {
            if(vehicle.GetId() != source.GetId())
                {
                state = vehicle.State;
                cell = Track.GetSegment(state.Position.Segment).Cells[state.Position.Across, state.Position.Along];
                // Marker 0 means unpainted, so a matching marker must also be nonzero.
                if(cell.Marker != 0 && cell.Marker == marker)
                    {
                    shake = 0;
                    // Each hit shakes with strength 2, deals 3 damage, announces the hit and logs
                    // message 42 at the marker index.
                    shake = ShakeVehicle(vehicle, shake, 2);
                    vehicle.Damage(3);
                    AnnounceHit(vehicle, item);
                    lines = FillTextName(MessageLines(42, marker), vehicle);
                    AddLog(lines);
                    delay += 2000;
                    }
                }
            }
        return delay;
        }

    /// <summary>
    /// Picks a random other car that has not finished and says the curse line. It then stuns that
    /// car for 2 seconds at volume 400, deals 3 damage and shakes it 1000 ms later. Returns start +
    /// 1000.
    /// </summary>
    private int CurseRandom(Route source, int start)
        {
        Route target;
        int delay = start;
        List<Route> candidates = new List<Route>();
        target = source;
        foreach(Route vehicle in Battlefield.VehicleList())
            {
            if(vehicle.GetId() != source.GetId() && !vehicle.IsFinished())
                {
                candidates.Add(vehicle);
                }
            }
        List<Card> lines;
        int index;
        if(candidates.Count > 0)
            {
            // With no other unfinished car, the curse falls back to the user itself.
            index = RandomInt(candidates.Count);
            target = candidates[index];
            }
        lines = FillTextName(MessageLines(100, 10), target);
        Queue(Layout.Say, lines, delay);
        delay += 1000;
        ApplyEffect(target, CodeValues.Stun, SoundEffect.Stun, 2, 400);
        target.Damage(3);
        AnnounceHitCode(target, CodeValues.Stun);
        ShakeVehicle(target, delay, 1);
        return delay;
        }

    /// <summary>
    /// Logs, deals 3 damage, shakes and announces. Only the player also gets the Crash effect for 2
    /// seconds with the shockwave loop. The start delay is returned unchanged.
    /// </summary>
    private int HitWithShockwave(Route vehicle, int start)
        {
        List<Card> lines = FillTextName(MessageLines(100, 14), vehicle);
        AddLog(lines);
        vehicle.Damage(3);
        ShakeVehicle(vehicle, start, 1);
        AnnounceHit(vehicle, ItemKind.Shockwave);
        if(vehicle == Battlefield.CurrentVehicle())
            {
            ApplyEffect(vehicle, CodeValues.Crash, SoundEffect.Shockwave, 2);
            }
        return start;
        }

    /// <summary>
    /// Ghost and Guard both prevent a spin. ResolveTarget gives a spike's victim Guard for 5
    /// seconds, so that car cannot be spun during that time.
    /// </summary>
    private int SpinVehicle(Route vehicle, int start)
        {
        int delay = start;
        if(vehicle.GetState().HasEffect(CodeValues.Ghost))
            {
            return delay;
            }
        if(vehicle.GetState().HasEffect(CodeValues.Guard))
            {
            return delay;
            }
        List<Card> lines;
        // Rival spins are spoken aloud. Every spin is logged.
        if(vehicle != Battlefield.CurrentVehicle())
            {
            lines = FillTextName(MessageLines(100, 20), vehicle);
            Queue(Layout.SayOther, lines, delay);
            }
        lines = FillTextName(MessageLines(100, 20), vehicle);
        AddLog(lines);
        // The shake comes 1000 ms after the spoken line. Only the player gets the Crash effect,
        // for 1 second.
        delay += 1000;
        vehicle.Damage(3);
        ShakeVehicle(vehicle, delay, 1);
        AnnounceHit(vehicle, ItemKind.Crash);
        if(vehicle == Battlefield.CurrentVehicle())
            {
            ApplyEffect(vehicle, CodeValues.Crash, SoundEffect.Spin, 1);
            }
        return delay;
        }

    /// <summary>
    /// Adds the offsets and lets AdvanceCellPosition carry the cell into the right segment, then
    /// writes segment, row and column back. Always returns false.
    /// </summary>
    public bool MoveTarget(Target target, int rows, int columns)
        {
        int segment = target.Position.Segment;
        int column = target.Position.Across + columns;
        int row = target.Position.Along + rows;
        int lap = 0;
        Track.AdvanceCellPosition(ref segment, ref column, ref row, ref lap);
        target.Touch();
        target.Position.Segment = segment;
        target.Position.Along = row;
        target.Position.Across = column;
        // Range drops only on forward row moves.
        if(rows > 0)
            {
            target.Range--;
            }
        return false;
        }

    /// <summary>
    /// Checks the car against every other car and handles the first contact this car wins, then
    /// returns. A lost contact does nothing here, but Step calls this for every car, so the other
    /// car gets its own chance.
    /// </summary>
    public int ResolveCollision(Route vehicle, int start)
        {
        List<Card> lines;
        Status state = vehicle.GetState();
        Status otherState;
        bool wins;
        ItemKind stolen;
        bool stealing;
        int now = Environment.TickCount;
        vehicle.ClientId();
        // Invincible and out cars neither cause nor take collisions.
        if(state.Invincible > 0)
            {
            return start;
            }
        Battlefield.CurrentVehicle().ClientId();
        if(vehicle.IsOutOfRace())
            {
            return start;
            }
        int firstIndex, secondIndex;
        foreach(Route candidate in Battlefield.VehicleList())
            {
            otherState = candidate.State;
            // The car never collides with itself, since ids must differ.
            if(otherState.Id != state.Id && !candidate.IsOutOfRace() && Collides(state, otherState))
                {
                wins = false;
                lines = null;
                // An invincible opponent is skipped entirely. No rival is linked and no damage is
                // dealt.
                if(otherState.Invincible <= 0)
                    {
                    Battlefield.ResolveVehicle(vehicle).Rival = candidate;
                    Battlefield.ResolveVehicle(candidate).Rival = vehicle;
                    // Heavy decides the contact when only one car has it. Otherwise a
                    // RandomInt(100) roll above 50 gives the win.
                    if(state.HasEffect(CodeValues.Heavy) && !otherState.HasEffect(CodeValues.Heavy))
                        {
                        wins = true;
                        }
                    else if(!state.HasEffect(CodeValues.Heavy) && otherState.HasEffect(CodeValues.Heavy))
                        {
                        wins = false;
                        }
                    else if(RandomInt(100) > 50)
                        {
                        wins = true;
                        }
                    if(wins)
                        {
                        // SnapToGrid gets the winner and the loser. The loser loses 1 durability,
                        // is shaken, and loses its flag and its boost time.
                        Battlefield.SnapToGrid(vehicle, candidate);
                        candidate.Damage(1);
                        ShakeVehicle(candidate, start, 1);
                        candidate.State.Flagged = false;
                        candidate.State.BoostTime = 0;
                        stealing = false;
                        stolen = ItemKind.None;
                        // Only a yellow car takes an item from the car it beats.
                        if(vehicle.GetColor() == Direction.Yellow)
                            {
                            stolen = vehicle.Steal(ref candidate.ItemSlots);
                            if(stolen != ItemKind.None)
                                {
                                PlayFor(vehicle, SoundEffect.Grab, 0);
                                }
                            stealing = true;
                            }
                        // The winner's collision sound comes 500 ms after the loser's. Each side
                        // hears a line naming the other, plus the stolen item when a yellow car
                        // steals.
                        PlayFor(vehicle, SoundEffect.Collision, start + 500);
                        lines = FillName(VoiceLines(30, 1, 9), candidate);
                        SpeakFor(vehicle, lines);
                        if(stealing)
                            {
                            firstIndex = ItemMessageIndex(stolen);
                            lines = VoiceLines(101, 1, firstIndex);
                            SpeakFor(vehicle, lines);
                            }
                        PlayFor(candidate, SoundEffect.Collision, start);
                        lines = FillName(VoiceLines(30, 1, 10), vehicle);
                        SpeakFor(candidate, lines);
                        if(stealing)
                            {
                            secondIndex = ItemMessageIndex(stolen);
                            lines = VoiceLines(101, 2, secondIndex);
                            SpeakFor(candidate, lines);
                            }
                        PlayFor(vehicle, SoundEffect.Crash, start);
                        PlayFor(candidate, SoundEffect.Crash, start);
                        // Resetting LastSpeechTime keeps Comment quiet for 3000 ms.
                        LastSpeechTime = now;
                        // Only the first colliding car that is beaten is handled per call. The
                        // method returns straight after it.
                        return start;
                        }
                    }
                }
            }
        return start;
        }

    /// <summary>
    /// Rejects in order: disabled collisions, a locked car, a ghost mismatch, Guard on either car,
    /// and a wrecked or empty car. Only then is geometry tested.
    /// </summary>
    private bool Collides(Status first, Status second)
        {
        if(CollisionsDisabled)
            {
            return false;
            }
        if(first.IsLocked() || second.IsLocked())
            {
            return false;
            }
        // Two cars collide only when both have the Ghost effect or neither does.
        if(first.HasEffect(CodeValues.Ghost) && !second.HasEffect(CodeValues.Ghost))
            {
            return false;
            }
        if(!first.HasEffect(CodeValues.Ghost) && second.HasEffect(CodeValues.Ghost))
            {
            return false;
            }
        if(first.HasEffect(CodeValues.Guard) || second.HasEffect(CodeValues.Guard))
            {
            return false;
            }
        if(first.Durability < 1 || second.Durability < 1)
            {
            return false;
            }
        if(first.Fuel < 1 || second.Fuel < 1)
            {
            return false;
            }
        // CollideByBounds chooses between ui.Overlaps on the Bounds and Position.IsNear.
        if(CollideByBounds)
            {
            if(ui.Overlaps(first.Bounds, second.Bounds))
                {
                return true;
                }
            }
        else if(first.Position.IsNear(second.Position))
            {
            return true;
            }
        return false;
        }

    /// <summary>
    /// Handles the target at the car's position and returns start plus 500 when something was hit.
    /// </summary>
    public int ResolveTarget(Route vehicle, int start)
        {
        Target target;
        int delay = start;
        List<Card> lines = null;
        int now = AppSettings.Clock.Now();
        Status state = vehicle.GetState();
        // The Magnet effect skips all target contact.
        if(state.HasEffect(CodeValues.Magnet))
            {
            return delay;
            }
        target = Effects.FindAt(state.GetPosition());
        if(target != null)
            {
            // A target still on cooldown is ignored. A spike sets a cooldown of 20 rather than
            // being consumed, so it stays on the track.
            if(!KeyMap.Expired(ref target.Cooldown, now))
                {
                return delay;
                }
            if(target.Kind == ItemKind.Spike)
                {
                // A spike shows and logs message 42 at its index, then gives the car Guard for 5
                // seconds at volume 400.
                lines = FillTextName(MessageLines(42, ItemMessageIndex(target.Kind)), vehicle);
                SayLinesFor(vehicle, lines);
                AddLog(lines);
                AnnounceHit(vehicle, target.Kind);
                delay += 500;
                ApplyEffect(vehicle, CodeValues.Guard, SoundEffect.Guard, 5, 400);
                target.Cooldown = KeyMap.Deadline(20, now);
                return delay;
                }
            // Traps and boosters cause no damage but still shake the car and are consumed.
            if(target.Kind != ItemKind.Trap && target.Kind != ItemKind.Booster)
                {
                vehicle.Damage(target.Damage);
                }
            ShakeVehicle(vehicle, delay, 2);
            AnnounceHit(vehicle, target.Kind);
            vehicle.GetState().Bumped = true;
            lines = FillTextName(MessageLines(42, ItemMessageIndex(target.Kind)), vehicle);
            SayLinesFor(vehicle, lines);
            AddLog(lines);
            delay += 500;
            // The target's piece is removed at the new delay, its hum is released, and the target
            // is consumed.
            Queue(Layout.Draw, 4, target.Id, 0, 0, delay);
            ReleaseSound(target.SoundHandle);
            Effects.Consume(target);
            }
        return delay;
        }

    /// <summary>
    /// Looks up the car's cell and returns start, so it adds no time to ResolveContacts.
    /// </summary>
    public int CheckCell(Route vehicle, int start)
        {
        Status state = vehicle.GetState();
        Track.GetCellAt(state.Position);
        return start;
        }

    /// <summary>
    /// Wraps a new Status filled by CopyFrom, together with the state's tick, for the Draw events
    /// posted outside realtime.
    /// </summary>
    private object SnapshotState(Status state)
        {
        StateMessage message = new StateMessage();
        Status copy = new Status();
        copy.CopyFrom(state);
        message.Status = copy;
        message.Tick = state.Tick;
        return message;
        }

    /// <summary>
    /// Same wrapping for a target, used by DrawTarget.
    /// </summary>
    private object SnapshotTarget(Target target)
        {
        StateMessage message = new StateMessage();
        Target copy = new Target();
        copy.CopyFrom(target);
        message.Target = copy;
        return message;
        }

    /// <summary>
    /// Stops every car's four loops without releasing them, and releases the target hums.
    /// </summary>
    private void StopVehicleSounds()
        {
        // This flag makes stopping happen once. SetupSounds and UpdateVehicleSound clear it again.
        if(VehicleSoundsStopped)
            {
            return;
            }
        foreach(Route vehicle in Battlefield.VehicleList())
            {
            Status state = vehicle.GetState();
            StopSound(state.TireSound);
            StopSound(state.EngineSound);
            StopSound(state.SkidSound);
            StopSound(state.WindSound);
            }
        foreach(Target target in Effects.Targets())
            {
            ReleaseSound(target.SoundHandle);
            // Target handles are reset to 0, so UpdateTargetSounds starts a fresh loop when the
            // target is next in range.
            target.SoundHandle = 0;
            }
        VehicleSoundsStopped = true;
        }

    /// <summary>
    /// Keeps a hum loop on each nearby spike, trap or booster, with loudness from the route
    /// distance to the player. Distance 3 gives level 0.4, and 5 gives 0.
    /// </summary>
    private void UpdateTargetSounds()
        {
        int sound, distance;
        Route player = Battlefield.CurrentVehicle();
        float level;
        StateTracker.ChangeKind change;
        foreach(Target target in Effects.Targets())
            {
            Battlefield.SideFromCurrentVehicle(target.Position);
            distance = Track.MeasureRouteDistance(player, target);
            if(distance < 0)
                {
                distance = -distance;
                }
            sound = target.SoundHandle;
            level = (5f - distance) / 5f;
            change = player.Sounds.DetectFarChange(distance);
            // A target's hum is released when it is out of range, on cooldown, or when the
            // player's DetectFarChange reports On (the distance has just gone above 2).
            if(level < 0f || target.Cooldown > 0 || change == StateTracker.ChangeKind.On)
                {
                if(sound > 0)
                    {
                    ReleaseSound(sound);
                    }
                target.SoundHandle = 0;
                }
            else
                {
                // Only spikes, traps and boosters get a hum. Other kinds keep handle 0.
                if(sound == 0)
                    {
                    if(target.Kind == ItemKind.Spike)
                        {
                        sound = PlayLooped(SoundEffect.CoinHum, false);
                        }
                    if(target.Kind == ItemKind.Trap)
                        {
                        sound = PlayLooped(SoundEffect.TrapHum, false);
                        }
                    if(target.Kind == ItemKind.Booster)
                        {
                        sound = PlayLooped(SoundEffect.BoosterHum, false);
                        }
                    }
                target.Audible = false;
                if(sound > 0)
                    {
                    SetLevel(sound, level);
                    if(change == StateTracker.ChangeKind.Off)
                        {
                        AppSettings.SoundPlayer.Play(sound);
                        }
                    // Pitch shows relative Across position: 0.8 when the player's is greater than
                    // the target's, 1.2 when smaller, and 1 when equal.
                    if(player.GetPosition().Across > target.Position.Across)
                        {
                        AppSettings.SoundPlayer.SetPitch(sound, 0.8f);
                        }
                    else if(player.GetPosition().Across < target.Position.Across)
                        {
                        AppSettings.SoundPlayer.SetPitch(sound, 1.2f);
                        }
                    else
                        {
                        AppSettings.SoundPlayer.SetPitch(sound, 1f);
                        }
                    target.SoundHandle = sound;
                    }
                }
            }
        }

    /// <summary>
    /// Hidden cars are skipped. Drawing adds no delay, so start is returned as is.
    /// </summary>
    private int DrawVehicle(Route vehicle, int start)
        {
        Battlefield.CurrentVehicle();
        if(vehicle.IsHidden())
            {
            return start;
            }
        // The snapshot is only needed outside realtime mode, where the drawing is deferred through
        // a posted event.
        object snapshot = SnapshotState(vehicle.State);
        if(Mode == GameScreenBase.PlayMode.Realtime)
            {
            ui.SyncPiece(vehicle.State);
            }
        else
            {
            Post(Layout.Draw, 1, snapshot, start);
            }
        return start;
        }

    private int DrawTarget(Target target, int start)
        {
        object snapshot = SnapshotTarget(target);
        if(Mode == GameScreenBase.PlayMode.Realtime)
            {
            ui.SyncSecondaryPiece(((StateMessage)snapshot).Target);
            }
        else
            {
            Post(Layout.Draw, 2, snapshot, start);
            }
        // Each drawn target pushes the following draws 500 ms later.
        return start + 500;
        }

    /// <summary>
    /// With quiet set, only the re-sort runs.
    /// </summary>
    private bool FinishLineup(int start, bool quiet)
        {
        // The lineup wraps up 1000 ms after the start. The menu-clearing Say and command 2/1,
        // which restarts the turn, follow 3000 ms later.
        int delay = start + 1000;
        Battlefield.SortAll();
        if(quiet)
            {
            return true;
            }
        Post(Layout.Command, 3, 2, 0, delay);
        Post(Layout.Music, MusicTrack.Stop, delay);
        Post(Layout.Say, 1, 5, 2, delay);
        delay += 3000;
        Post(Layout.Say, 0, 0, 0, delay);
        Post(Layout.Command, 2, 1, 0, delay);
        return true;
        }

    private void ShowMenuPage(int page)
        {
        }

    /// <summary>
    /// Posts three Say events per car, at 0, 1000 and 2000 ms from that car's start, then moves
    /// 5000 ms on. With three cars the last event is at 12000.
    /// </summary>
    private void AnnounceAll()
        {
        int delay = 0;
        foreach(Route vehicle in Battlefield.SortedVehicleList())
            {
            Post(Layout.Say, 1, 5, 1, delay);
            delay += 1000;
            Post(Layout.Say, 1, 5, 1, delay);
            delay += 1000;
            Post(Layout.Say, 1, 5, 1, delay);
            delay += 3000;
            }
        }

    private int AnnounceRanking()
        {
        return AnnounceRanking(0);
        }

    /// <summary>
    /// With three running cars from 0: first-place line at 0, its name line at 2000, second-place
    /// line at 4000, its name at 6000, and the third name at 8000. Returns 10000.
    /// </summary>
    private int AnnounceRanking(int start)
        {
        int delay;
        int count = 0;
        delay = start;
        List<Card> lines = null;
        // The first two running cars get a rank announcement before their own line.
        foreach(Route vehicle in Battlefield.GetRunningVehicles())
            {
            if(count == 0 || count == 1)
                {
                if(count == 0)
                    {
                    lines = FillTextName(MessageLines(9, 1), vehicle);
                    }
                if(count == 1)
                    {
                    lines = FillTextName(MessageLines(9, 2), vehicle);
                    }
                Queue(Layout.Say, lines, delay);
                delay += 2000;
                }
            lines = FillTextName(MessageLines(7, 1), vehicle);
            Queue(Layout.Say, lines, delay);
            delay += 2000;
            count++;
            }
        return delay;
        }

    /// <summary>
    /// Fills a RaceSnapshot with the car's position, tile, Index and Total, and puts the ids of
    /// running cars in Order. Previous and Next stay -1 unless a running car's id equals Index - 1
    /// or Index + 1.
    /// </summary>
    private RaceSnapshot TakeSnapshot(Route vehicle)
        {
        RaceSnapshot snapshot;
        Status state;
        int number;
        int index = 0;
        snapshot = new RaceSnapshot();
        state = vehicle.GetState();
        ItemRecord record = Track.GetSegment(state.Position.Segment);
        snapshot.Id = state.Id;
        snapshot.Segment = state.Position.Segment;
        snapshot.Column = state.Position.Across;
        snapshot.Height = state.Position.Layer;
        snapshot.Row = state.Position.Along;
        snapshot.Tile = record.Info.Tile;
        snapshot.Index = state.Index;
        snapshot.Total = state.Total;
        snapshot.Next = -1;
        snapshot.Previous = -1;
        foreach(Route pending in Battlefield.GetRunningVehicles())
            {
            number = pending.GetId();
            snapshot.Order[index] = number;
            index++;
            if(snapshot.Index - 1 == number)
                {
                snapshot.Previous = number;
                }
            if(snapshot.Index + 1 == number)
                {
                snapshot.Next = number;
                }
            }
        return snapshot;
        }

    /// <summary>
    /// Records the finish and stops the car's engine. A client calls this for finishes decoded from
    /// the host, and since a client is not a host, nothing is sent back.
    /// </summary>
    private void OnFinished(Route vehicle)
        {
        Battlefield.AddFinished(vehicle);
        StopSound(vehicle.GetState().EngineSound);
        // A finish in a tutorial runs the Finished step instead of the results.
        if(vehicle.IsPlayer())
            {
            if(TutorialStage != TutorialStep.None)
                {
                RunTutorialStep(TutorialStep.Finished, 0);
                return;
                }
            SetState(ScreenState.Finished);
            ui.ShowMessages(Rectangle.Empty);
            }
        // The host sends every finish to clients, and clients replay it through OnFinished.
        if(IsHost())
            {
            byte[] data = NetworkCodec.EncodeScore(PacketCodec.Kind.Finish, vehicle.GetId(), vehicle.GetPlace(), vehicle.State.FinishTime, 0);
            if(data != null)
                {
                Send(COMM_DATA, COMM_DATA_FINISH, data);
                }
            }
        }

    /// <summary>
    /// Returns start in realtime mode, and start plus 600 otherwise.
    /// </summary>
    private int ShakeVehicle(Route vehicle, int start, int strength)
        {
        int index;
        int delay = start;
        if(vehicle.GetId() == CurrentVehicleId)
            {
            // Rumble duration scales with strength: strength 2 gives 5000 on each motor.
            AppSettings.Rumble.Vibrate(0, 20000, 2500 * strength, 20000, 2500 * strength);
            }
        if(Mode == GameScreenBase.PlayMode.Realtime)
            {
            vehicle.Shake(-1, strength);
            return start;
            }
        // Outside realtime mode the shake is drawn as six frames 100 ms apart, adding 600 ms, and
        // then the offset is reset.
        for(index = 0; index < 6; index++)
            {
            vehicle.Shake(60, strength);
            delay = DrawVehicle(vehicle, delay);
            delay += 100;
            }
        vehicle.Shake(0, strength);
        return delay;
        }

    private void ResetCounter()
        {
        StepCounter.Reset();
        }

    private int CounterSteps()
        {
        return StepCounter.Steps();
        }

    private int ScanAhead(int lane, int start)
        {
        return ScanAheadOf(Battlefield.CurrentVehicle(), lane, start);
        }

    /// <summary>
    /// Probes nine steps from the car's head at a lane offset of lane times Dimensions.Unit. When
    /// no target is found the call returns start + 9000.
    /// </summary>
    private int ScanAheadOf(Route vehicle, int lane, int start)
        {
        int delay = start;
        Location head = vehicle.Head();
        // Nine steps ahead are probed, each 1000 ms apart. A target found there adds a second
        // tone.
        for(int step = 1; step < 10; step++)
            {
            SegmentInfo info = Track.ComputeSegmentAt(head.Segment, head.Across, head.Along, lane * Dimensions.Unit, step);
            Location position = Track.ToPosition(info);
            Post(Layout.Sound, SoundEffect.Mine, delay);
            delay += 1000;
            if(Effects.FindAt(position) != null)
                {
                Post(Layout.Sound, SoundEffect.Mine, delay);
                delay += 1000;
                }
            }
        return delay;
        }

    /// <summary>
    /// Item tiles reuse the Pickup sound. Bump gives TileBump, which Step treats as release-only.
    /// Unlisted tiles give None.
    /// </summary>
    private SoundEffect TileSound(Session tile)
        {
        if(tile == Session.Bump)
            {
            return SoundEffect.TileBump;
            }
        if(tile == Session.Sand)
            {
            return SoundEffect.TileSand;
            }
        if(tile == Session.Warp)
            {
            return SoundEffect.TileWarp;
            }
        if(tile == Session.Water)
            {
            return SoundEffect.TileWater;
            }
        if(tile == Session.Spring)
            {
            return SoundEffect.TileSpring;
            }
        if(tile == Session.Item)
            {
            return SoundEffect.Pickup;
            }
        if(tile == Session.Mud)
            {
            return SoundEffect.TileMud;
            }
        if(tile == Session.Ice)
            {
            return SoundEffect.TileIce;
            }
        return SoundEffect.None;
        }

    /// <summary>
    /// Only hazard cells have a loop, the skid sound.
    /// </summary>
    private SoundEffect CellSound(CellState cell)
        {
        if(cell == CellState.Hazard)
            {
            return SoundEffect.Skid;
            }
        return SoundEffect.None;
        }

    private void SayMessage(int group, int index)
        {
        int now = Environment.TickCount;
        List<Card> lines = null;
        lines = MessageLines(group, index);
        if(lines != null)
            {
            Queue(Layout.Say, lines, now);
            }
        }

    /// <summary>
    /// Writes log lines for ranking changes, a new leader, rival item use, a new lap, and fuel and
    /// damage marks. The first of the leader, item and lap lines is also said as one Say event.
    /// </summary>
    private void UpdateCommentary()
        {
        List<Card> lines;
        Route player;
        List<Card> firstLines;
        Route leader;
        int standing;
        PendingAction action;
        int messageIndex;
        firstLines = new List<Card>();
        lines = null;
        player = Battlefield.CurrentVehicle();
        int fuelHundredsLeft = 0;
        int durabilityLeft = 0;
        // Rank change logs wait until the race clock passes 5000.
        if(AppSettings.Clock.Now() > 5000)
            {
            foreach(Route vehicle in Battlefield.GetRunningVehicles())
                {
                standing = vehicle.GetStanding();
                // A LastPlace of 0 means the first report, which logs the standing and seeds the
                // value.
                if(vehicle.Ranking.LastPlace == 0)
                    {
                    // The first report also sets LastPlace, so later Steps compare against it.
                    lines = FillTextName(MessageLines(9, standing), vehicle);
                    AddLog(lines);
                    vehicle.Ranking.LastPlace = vehicle.GetStanding();
                    }
                else if(vehicle.Ranking.DetectPlaceChange())
                    {
                    // A LastPlace smaller than PreviousPlace is a gain, logged from group 12. A
                    // loss uses group 13.
                    if(vehicle.Ranking.LastPlace < vehicle.Ranking.PreviousPlace)
                        {
                        lines = FillTextName(MessageLines(12, standing), vehicle);
                        }
                    else
                        {
                        lines = FillTextName(MessageLines(13, standing), vehicle);
                        }
                    AddLog(lines);
                    }
                }
            }
        leader = Battlefield.LogWatcher.NewLeader();
        if(leader != null && leader != player)
            {
            lines = FillTextName(MessageLines(16, 1), leader);
            AddLog(lines);
            if(firstLines.Count == 0)
                {
                firstLines.AddRange(lines);
                }
            int place = leader.GetPlace();
            lines = FillTextName(MessageLines(9, place), leader);
            AddLog(lines);
            }
        TakeSnapshot(player);
        foreach(Route vehicle in Battlefield.VehicleList())
            {
            // Every car's pending action is taken here, the player's too, but only rivals with a
            // message index are logged.
            action = vehicle.Progress.TakePendingAction();
            if(vehicle != Battlefield.CurrentVehicle() && action != null)
                {
                messageIndex = ItemMessageIndex(action.Kind);
                if(messageIndex > 0)
                    {
                    lines = FillTextName(MessageLines(100, messageIndex), vehicle);
                    AddLog(lines);
                    if(firstLines.Count == 0)
                        {
                        firstLines.AddRange(lines);
                        }
                    }
                }
            }
        if(Battlefield.LogWatcher.CheckNewLap(player))
            {
            lines = NameLines(16, Battlefield.RemainingLapsOf(player));
            AddLog(lines);
            if(firstLines.Count == 0)
                {
                firstLines.AddRange(lines);
                }
            }
        // The fuel warning is logged only when the reported hundreds left equal 5, and the damage
        // warning only when durability left equals 3.
        if(Battlefield.LogWatcher.CheckFuelUsed(player, ref fuelHundredsLeft) && fuelHundredsLeft == 5)
            {
            lines = FillTextName(MessageLines(40, 3), player);
            AddLog(lines);
            }
        if(Battlefield.LogWatcher.CheckDamaged(player, ref durabilityLeft) && durabilityLeft == 3)
            {
            lines = FillTextName(MessageLines(40, 2), player);
            AddLog(lines);
            }
        if(firstLines.Count > 0)
            {
            Queue(Layout.Say, firstLines, 0);
            }
        }

    private void AddLog(List<Card> lines)
        {
        // Clients keep the log only through COMM_LOG from the host.
        if(IsClient())
            {
            return;
            }
        if(lines.Count > 0)
            {
            LogEntries.Add(lines);
            LogTimes.Add(AppSettings.Clock.Now());
            if(IsHost())
                {
                // The host forwards each log line to all clients with its clock time.
                Send(COMM_LOG, AppSettings.Clock.Now(), lines, -1);
                }
            }
        }

    private bool Chance10()
        {
        return Chance(10);
        }

    private bool Chance(int range)
        {
        if(range == 0)
            {
            return true;
            }
        // The check succeeds when the roll is at most 5. A range of 0 always succeeds.
        if(KeyMap.Random(range) > 5)
            {
            return false;
            }
        return true;
        }

    /// <summary>
    /// Kinds with message index 0 get no speech.
    /// </summary>
    private void AnnounceItem(Route vehicle, ItemKind item, int start)
        {
        List<Card> lines = null;
        int clientId = vehicle.ClientId();
        int index = ItemMessageIndex(item);
        if(index > 0)
            {
            lines = VoiceLines(100, 1, index);
            }
        if(lines != null)
            {
            // The local player hears the item speech directly. Remote owners get it sent to their
            // client.
            if(vehicle == Battlefield.CurrentVehicle())
                {
                Queue(Layout.Speak, lines, start);
                LastSpeechTime = Environment.TickCount;
                return;
                }
            if(clientId > -1)
                {
                Send(COMM_SPEECH, AppSettings.Clock.Now(), lines, clientId);
                }
            }
        }

    /// <summary>
    /// Chooses at most one spoken line per call from a priority chain and queues it. Many checks
    /// roll Chance10 or Chance, so the line chosen can differ from call to call.
    /// </summary>
    private void Comment()
        {
        List<Card> lines;
        Route player;
        int value, standing, kind, cueIndex;
        LanePosition zone;
        int slot;
        Route other;
        ItemRecord record;
        ZoneKind area;
        int rank;
        Route leader, first;
        int pairKind, span;
        InputKind turn;
        int phase, shownRank, gap;
        SegmentInfo stop;
        int now = Environment.TickCount;
        // Commentary is off for every tutorial stage.
        if(StageMode == StageKind.TutorialIntro || StageMode == StageKind.TutorialSteer || StageMode == StageKind.TutorialColors || StageMode == StageKind.TutorialPass || StageMode == StageKind.TutorialPaint || StageMode == StageKind.TutorialTiles || StageMode == StageKind.TutorialFree)
            {
            return;
            }
        // Commentary stays quiet for 3000 ms after anything was last spoken.
        if(LastSpeechTime + 3000 > now)
            {
            return;
            }
        player = Battlefield.CurrentVehicle();
        other = null;
        record = null;
        lines = null;
        List<Route> pending = Battlefield.GetRunningVehicles();
        LanePosition order, leftSide, rightSide;
        int delay = 0;
        value = 0;
        area = Track.ClassifyPosition(player.GetState());
        rank = player.GetStanding();
        phase = Battlefield.CommentWatcher.Phase();
        // The remaining checks run in priority order, and each runs only while no line has been
        // chosen yet. The first match is the one spoken.
        if(phase == 0)
            {
            lines = VoiceLines(10, 2, 1);
            }
        if(lines == null)
            {
            // A new leader who is the player hears 71, 1 at their place. Another leader is named
            // unless the player has already finished.
            leader = Battlefield.CommentWatcher.NewLeader();
            if(leader != null)
                {
                if(leader == player)
                    {
                    lines = FillName(VoiceLines(71, 1, leader.GetPlace()), leader);
                    }
                else if(!player.IsFinished())
                    {
                    lines = FillName(MessageLines(9, leader.GetPlace()), leader);
                    }
                }
            }
        // On segment index 1 after the first lap, the remaining laps are spoken.
        if(lines == null && Battlefield.CurrentSegment().Info.Index == 1 && Battlefield.CurrentVehicle().GetLaps() > 0)
            {
            lines = VoiceLines(70, 2, Battlefield.RemainingLaps());
            }
        if(lines == null && Battlefield.CommentWatcher.CheckPlaceGained(player, ref value))
            {
            lines = VoiceLines(70, 3, value);
            }
        // Links are recomputed before the checks that read RightSide, Zone and the cars ahead and
        // behind.
        Battlefield.RecomputeLinks();
        if(lines == null && Battlefield.VehicleCount() > 2 && lines == null && Battlefield.CommentWatcher.CheckEvent())
            {
            first = Battlefield.SortedVehicles[0];
            // The lead car's RightSide chooses the line. The player leading without either marker
            // gets 20, 1, 1.
            if(first.State.RightSide == LanePosition.Leader)
                {
                lines = FillName(VoiceLines(30, 9, 2), first);
                }
            else if(first.State.RightSide == LanePosition.Blocked)
                {
                lines = FillName(VoiceLines(30, 9, 3), first);
                }
            else if(first == player)
                {
                lines = VoiceLines(20, 1, 1);
                }
            else
                {
                lines = FillName(VoiceLines(30, 9, 1), first);
                }
            }
        if(lines == null)
            {
            StateTracker.ChangeKind change = player.Progress.DetectWallSideChange();
            if(change == StateTracker.ChangeKind.Right)
                {
                lines = VoiceLines(30, 1, 7);
                }
            if(change == StateTracker.ChangeKind.Left)
                {
                lines = VoiceLines(30, 1, 6);
                }
            }
        if(lines == null)
            {
            if(player.Progress.DetectBlockedChange() == StateTracker.ChangeKind.On)
                {
                // Within this block later checks overwrite earlier picks: low health wins over a
                // first-positive line, which wins over a slipstream line.
                lines = FillName(VoiceLines(30, 1, 1), player.SlipstreamLeader);
                }
            if(player.Progress.DetectFirstPositive())
                {
                if(area == ZoneKind.Back)
                    {
                    if(rank == 1)
                        {
                        lines = VoiceLines(50, 3, 1);
                        }
                    else
                        {
                        lines = VoiceLines(50, 3, 2);
                        }
                    }
                if(area == ZoneKind.Front)
                    {
                    lines = VoiceLines(50, 2, 1);
                    }
                if(lines == null)
                    {
                    lines = FillName(VoiceLines(30, 1, 4), player);
                    }
                }
            if(player.Progress.DetectLowHealth())
                {
                lines = FillName(VoiceLines(30, 1, 5), player);
                }
            }
        if(lines == null && area != ZoneKind.Front)
            {
            value = 0;
            // Outside the Front area damage and fuel are checked, and a fuel line overwrites a
            // damage line.
            if(Battlefield.CommentWatcher.CheckDamaged(player, ref value))
                {
                lines = VoiceLines(80, 1, value);
                }
            value = 0;
            if(Battlefield.CommentWatcher.CheckFuelUsed(player, ref value))
                {
                lines = VoiceLines(80, 2, value);
                }
            }
        if(lines == null && Track.LapCount > 1 && Battlefield.CommentWatcher.CheckPlaceLost(player))
            {
            lines = VoiceLines(40, 2, Battlefield.CommentWatcher.LastGap);
            }
        if(lines == null)
            {
            if(phase == 1)
                {
                lines = VoiceLines(10, 3, 1);
                }
            if(phase == 2)
                {
                shownRank = player.GetStanding();
                // Ranks above 3 share the third phrasing.
                if(shownRank > 3)
                    {
                    shownRank = 3;
                    }
                lines = VoiceLines(10, 4, shownRank);
                }
            }
        if(lines == null && Battlefield.VehicleCount() > 1)
            {
            order = player.State.Order;
            zone = player.State.Zone;
            leftSide = player.State.LeftSide;
            rightSide = player.State.RightSide;
            standing = rank;
            // In the Back area the slot follows standing and zone. For first place, leader gives 1
            // and front 2; for second, middle gives 3 and last 4; lower standings give 5; other
            // zones leave 0.
            if(area == ZoneKind.Back)
                {
                slot = 0;
                if(standing == 1)
                    {
                    if(zone == LanePosition.Leader)
                        {
                        slot = 1;
                        }
                    if(zone == LanePosition.Front)
                        {
                        slot = 2;
                        }
                    }
                else if(standing == 2)
                    {
                    if(zone == LanePosition.Middle)
                        {
                        slot = 3;
                        }
                    if(zone == LanePosition.Last)
                        {
                        slot = 4;
                        }
                    }
                else
                    {
                    slot = 5;
                    }
                // Slot 0 never speaks, even when the selected index changes.
                if(player.Progress.SetCommentSlot(slot) && slot > 0)
                    {
                    lines = VoiceLines(25, slot, 1);
                    }
                }
            // The pair comment is tried only on a roll above 5 out of 10.
            if(lines == null && pending.Count > 1 && RandomInt(10) > 5)
                {
                pairKind = 0;
                span = 0;
                // A Leader zone pairs the player with the car one place behind, and a Last zone
                // with the car one place ahead. For standing 2 in the Last zone, pairKind is 2 and
                // span is the gap to first place.
                if(zone == LanePosition.Leader && Battlefield.FindByPlace(standing) != null && Battlefield.FindByPlace(standing + 1) != null)
                    {
                    span = Track.GetShortestSpan(Battlefield.ProgressOf(Battlefield.FindByPlace(standing)), Battlefield.ProgressOf(Battlefield.FindByPlace(standing + 1)));
                    if(standing == 1)
                        {
                        pairKind = 1;
                        }
                    else
                        {
                        pairKind = 3;
                        }
                    }
                if(zone == LanePosition.Last && Battlefield.FindByPlace(standing - 1) != null && Battlefield.FindByPlace(standing) != null)
                    {
                    span = Track.GetShortestSpan(Battlefield.ProgressOf(Battlefield.FindByPlace(standing - 1)), Battlefield.ProgressOf(Battlefield.FindByPlace(standing)));
                    if(standing - 1 == 1)
                        {
                        pairKind = 2;
                        }
                    else
                        {
                        pairKind = 4;
                        }
                    }
                if(pairKind != 0)
                    {
                    lines = FillNumber(VoiceLines(26, 5, pairKind), span);
                    }
                }
            if(lines == null && pending.Count > 1)
                {
                if(order == LanePosition.Ahead)
                    {
                    lines = VoiceLines(20, 1, standing);
                    }
                if(order == LanePosition.Behind)
                    {
                    lines = VoiceLines(20, 2, standing);
                    }
                if(Chance10() && lines == null)
                    {
                    kind = 0;
                    // Only the top three get these lines. RightBlocked and LeftBlocked override
                    // the zone, and the lines name the car behind first, then the car ahead.
                    if(standing < 4)
                        {
                        if(zone == LanePosition.Front)
                            {
                            kind = 1;
                            }
                        if(zone == LanePosition.Leader)
                            {
                            kind = 2;
                            }
                        if(rightSide == LanePosition.RightBlocked)
                            {
                            kind = 7;
                            }
                        if(rightSide == LanePosition.LeftBlocked)
                            {
                            kind = 8;
                            }
                        if(kind != 0)
                            {
                            lines = FillName(VoiceLines(21, standing, kind), player.CarBehind);
                            }
                        if(lines == null)
                            {
                            kind = 0;
                            if(zone == LanePosition.Middle)
                                {
                                kind = 3;
                                }
                            if(zone == LanePosition.Last)
                                {
                                kind = 4;
                                }
                            if(leftSide == LanePosition.RightBlocked)
                                {
                                kind = 5;
                                }
                            if(leftSide == LanePosition.LeftBlocked)
                                {
                                kind = 6;
                                }
                            if(kind != 0)
                                {
                                lines = FillName(VoiceLines(21, standing, kind), player.CarAhead);
                                }
                            }
                        }
                    }
                if(Chance10() && lines == null)
                    {
                    // Every standing past 1 shares the second line.
                    if(standing > 1)
                        {
                        standing = 2;
                        }
                    if(zone == LanePosition.Leader || zone == LanePosition.RightBlocked)
                        {
                        lines = VoiceLines(50, 1, standing);
                        }
                    }
                }
            if(Chance(5) && lines == null)
                {
                // The watcher checks run in a fixed order, and each one fills other and value for
                // the line it names.
                value = 0;
                if(lines == null && Battlefield.CommentWatcher.CheckClose(player, ref other, ref value))
                    {
                    lines = FillName(VoiceLines(30, 3, value), other);
                    }
                value = 0;
                if(lines == null && Battlefield.CommentWatcher.CheckEvent(player, ref other, ref value))
                    {
                    lines = FillName(VoiceLines(30, 2, value), other);
                    }
                value = 0;
                if(lines == null && Battlefield.CommentWatcher.CheckGained(player, ref other, ref value))
                    {
                    lines = FillName(VoiceLines(30, 4, value), other);
                    }
                value = 0;
                if(lines == null && Battlefield.CommentWatcher.CheckLost(player, ref other, ref value))
                    {
                    lines = FillName(VoiceLines(30, 5, value), other);
                    }
                value = 0;
                if(lines == null && Battlefield.CommentWatcher.CheckBehind(player, ref other, ref value))
                    {
                    lines = FillName(VoiceLines(30, 6, value), other);
                    }
                value = 0;
                if(lines == null && Battlefield.CommentWatcher.CheckFinished(player, ref other, ref value))
                    {
                    lines = FillName(VoiceLines(30, 7, value), other);
                    }
                value = 0;
                if(lines == null && player.Progress.DetectSteeringTier(ref value))
                    {
                    lines = VoiceLines(30, 10, value);
                    }
                value = 0;
                if(lines == null && player.Progress.DetectLevel(ref value))
                    {
                    lines = VoiceLines(30, 11, 1);
                    }
                if(lines == null && player.Progress.DetectPlaceChange())
                    {
                    lines = VoiceLines(30, 8, player.Progress.LastPlace);
                    }
                }
            // Track patterns are commented on only while nobody has finished.
            if(Chance10() && lines == null && Battlefield.GetFinishedVehicles().Count == 0)
                {
                TrackPattern pattern = Battlefield.Pattern;
                if(pattern == TrackPattern.LeaderAway)
                    {
                    lines = FillName(VoiceLines(22, 1, 1), Battlefield.FindByRank(1));
                    }
                if(pattern == TrackPattern.SecondAway && Battlefield.VehicleCount() > 2)
                    {
                    lines = FillNames(VoiceLines(22, 1, 2), Battlefield.FindByRank(1), Battlefield.FindByRank(2));
                    }
                if(pattern == TrackPattern.Pack)
                    {
                    lines = VoiceLines(22, 1, 3);
                    }
                if(pattern == TrackPattern.None && player.Lead() > 10)
                    {
                    lines = VoiceLines(22, 1, 4);
                    }
                }
            }
        if(lines == null)
            {
            stop = Battlefield.CurrentSegment().Info;
            if(Battlefield.CommentWatcher.CheckEvent(stop.StopId))
                {
                if(Battlefield.RemainingLaps() == 1)
                    {
                    lines = VoiceLines(41, 2, stop.StopId);
                    }
                else
                    {
                    lines = VoiceLines(41, 1, stop.StopId);
                    }
                }
            }
        if(Chance10() && lines == null && Battlefield.CommentWatcher.CheckEvent(ref record))
            {
            cueIndex = 0;
            gap = 0;
            turn = Track.GetSegmentAhead(record.Info.Index + 1).Info.Turn;
            gap = 2;
            // The turn at +1 is compared with +2 and +3. If both match, the loop ends with gap at
            // 4 and the long-run cue is used.
            for(; gap < 4; gap++)
                {
                if(Track.GetSegmentAhead(record.Info.Index + gap).Info.Turn != turn)
                    {
                    break;
                    }
                }
            cueIndex = 0;
            if(gap >= 4)
                {
                if(turn == InputKind.Straight)
                    {
                    cueIndex = 1;
                    }
                if(turn == InputKind.Right)
                    {
                    cueIndex = 2;
                    }
                if(turn == InputKind.Left)
                    {
                    cueIndex = 3;
                    }
                if(cueIndex > 0)
                    {
                    lines = VoiceLines(45, 3, cueIndex);
                    }
                }
            if(lines == null)
                {
                cueIndex = 0;
                if(record.Info.Turn == InputKind.Straight)
                    {
                    cueIndex = 1;
                    }
                if(record.Info.Turn == InputKind.Right)
                    {
                    cueIndex = 2;
                    }
                if(record.Info.Turn == InputKind.Left)
                    {
                    cueIndex = 3;
                    }
                if(cueIndex > 0)
                    {
                    lines = VoiceLines(45, 1, cueIndex);
                    }
                }
            if(lines == null)
                {
                // Tile lines are offset by one from the tile's numeric value.
                cueIndex = (int)record.Info.Tile;
                lines = VoiceLines(45, 2, cueIndex + 1);
                }
            }
        if(Chance10() && lines == null && Battlefield.CommentWatcher.CheckGained(ref value))
            {
            lines = VoiceLines(20, 7, value);
            }
        if(Chance10() && lines == null)
            {
            if(area == ZoneKind.Front)
                {
                if(rank == 1)
                    {
                    lines = VoiceLines(50, 2, 1);
                    }
                else if(rank == 2)
                    {
                    lines = VoiceLines(50, 2, 2);
                    }
                else
                    {
                    lines = VoiceLines(50, 2, 3);
                    }
                }
            if(area == ZoneKind.Back)
                {
                if(rank == 1)
                    {
                    lines = VoiceLines(50, 3, 3);
                    }
                else if(rank == 2)
                    {
                    lines = VoiceLines(50, 3, 4);
                    }
                else
                    {
                    lines = VoiceLines(50, 3, 5);
                    }
                }
            }
        if(Chance10() && lines == null)
            {
            // With 120 total slots and progress 45, this speaks 75.
            int remaining = Track.GetTotalSlots() - Battlefield.ProgressOf(player);
            lines = FillNumber(VoiceLines(27, 1, 1), remaining);
            }
        if(Chance10() && lines == null)
            {
            lines = FillName(VoiceLines(60, 1, 1), player);
            }
        // A fallback line is spoken whenever every earlier check came up empty.
        if(lines == null)
            {
            lines = VoiceLines(90, 1, 1);
            }
        if(lines != null)
            {
            Queue(Layout.Speak, lines, delay);
            // Storing now opens the next 3000 ms quiet window.
            LastSpeechTime = now;
            }
        }

    /// <summary>
    /// A winner with a lead of 7 gets 70, 7, 3. A non-winner with no hits gets 70, 8, 1, and others
    /// get their place line from 70, 4.
    /// </summary>
    private void CommentResult()
        {
        List<Card> lines;
        Route player = Battlefield.CurrentVehicle();
        lines = null;
        int place = 0;
        int lead;
        int now = Environment.TickCount;
        place = player.GetPlace();
        if(place == 1)
            {
            // A winner's margin chooses the line: under 2, under 5, under 10, or more.
            lead = player.Lead();
            if(lead < 2)
                {
                lines = VoiceLines(70, 7, 1);
                }
            else if(lead < 5)
                {
                lines = VoiceLines(70, 7, 2);
                }
            else if(lead < 10)
                {
                lines = VoiceLines(70, 7, 3);
                }
            else
                {
                lines = VoiceLines(70, 7, 4);
                }
            }
        else if(player.Hits() == 0)
            {
            lines = VoiceLines(70, 8, 1);
            }
        else
            {
            lines = VoiceLines(70, 4, place);
            }
        if(lines != null)
            {
            Queue(Layout.Speak, lines, 0);
            LastSpeechTime = now;
            }
        }

    /// <summary>
    /// The Fill helpers insert a number or car names into a template. The Voice helpers read names
    /// from the voice catalog and the Text helpers from the text catalog, both from group 1 at the
    /// car id.
    /// </summary>
    private List<Card> FillNumber(List<Card> template, int value)
        {
        return AppSettings.Voices.Formatter.Fill(template, VoiceNumber(value));
        }

    private List<Card> FillName(List<Card> template, Route vehicle)
        {
        return AppSettings.Voices.Formatter.Fill(template, VoiceNames(1, vehicle.GetId()));
        }

    private List<Card> FillNames(List<Card> template, Route first, Route second)
        {
        // With no second car only one name is filled.
        if(second == null)
            {
            return AppSettings.Voices.Formatter.Fill(template, VoiceNames(1, first.GetId()));
            }
        return AppSettings.Voices.Formatter.Fill(template, VoiceNames(1, first.GetId()), VoiceNames(1, second.GetId()));
        }

    private List<Card> FillTextName(List<Card> template, Route vehicle)
        {
        return AppSettings.Texts.Formatter.Fill(template, NameLines(1, vehicle.GetId()));
        }

    private List<Card> FillTextNames(List<Card> template, Route first, Route second)
        {
        if(second == null)
            {
            return AppSettings.Texts.Formatter.Fill(template, NameLines(1, first.GetId()));
            }
        return AppSettings.Texts.Formatter.Fill(template, NameLines(1, first.GetId()), NameLines(1, second.GetId()));
        }

    private bool IsState(ScreenState state)
        {
        if(state == CurrentState)
            {
            return true;
            }
        return false;
        }

    private void SetState(ScreenState state)
        {
        // Only one previous state is kept, so RestoreState can go back a single step.
        PreviousState = CurrentState;
        CurrentState = state;
        // Leaving the Menu state for any other state always closes the menu.
        if(PreviousState == ScreenState.Menu && PreviousState != CurrentState)
            {
            DowndedCarIsMine = false;
            ui.ReleaseScreen();
            }
        }

    /// <summary>
    /// PreviousState is left as it is, so a second call stays on the same state. The menu-closing
    /// work in SetState does not run here, which is why HandleKey calls ReleaseScreen itself before
    /// restoring.
    /// </summary>
    private void RestoreState()
        {
        CurrentState = PreviousState;
        }

    private string FormatTime(int milliseconds)
        {
        // The span is added to tick 0, so a time of a day or more wraps into the date part and
        // disappears from a time-only format.
        TimeSpan span = new TimeSpan(0, 0, 0, 0, milliseconds);
        DateTime time = new DateTime(0L);
        time = time.Add(span);
        return time.ToString(StringTable.Get(96626124));
        }

    private List<Card> TimeLines(int milliseconds)
        {
        TimeSpan span = new TimeSpan(0, 0, 0, 0, milliseconds);
        List<Card> template;
        // span.Minutes is only the minutes component, so from one hour upward the hours are not
        // spoken.
        if(span.Minutes == 0)
            {
            template = AppSettings.Texts.Catalog().Messages().Lines(30, 2);
            return AppSettings.Texts.Formatter.Fill(template, NumberLines(span.Seconds), NumberLines(span.Milliseconds));
            }
        template = AppSettings.Texts.Catalog().Messages().Lines(30, 1);
        return AppSettings.Texts.Formatter.Fill(template, NumberLines(span.Minutes), NumberLines(span.Seconds), NumberLines(span.Milliseconds));
        }

    /// <summary>
    /// Three, Two and One draw their picture in a 600 by 300 rectangle at the origin.
    /// </summary>
    private void DrawHighlight()
        {
        Picture picture = Picture.None;
        if(CountdownHighlight == HighlightKind.None)
            {
            return;
            }
        if(CountdownHighlight == HighlightKind.Three)
            {
            picture = Picture.Three;
            }
        if(CountdownHighlight == HighlightKind.Two)
            {
            picture = Picture.Two;
            }
        if(CountdownHighlight == HighlightKind.One)
            {
            picture = Picture.One;
            }
        ui.ShowIconInRect(0, (IconKind)picture, new Rectangle(0, 0, 600, 300));
        }

    private void DrawExtras()
        {
        }

    /// <summary>
    /// relayout defaults to true. Swap passes false and refreshes the colours itself.
    /// </summary>
    private void Recolor(Route vehicle, Direction color)
        {
        Recolor(vehicle, color, true);
        }

    private void Recolor(Route vehicle, Direction color, bool relayout)
        {
        vehicle.Paint(color);
        if(relayout)
            {
            Battlefield.RelayoutAll();
            }
        ui.SyncPieces(Battlefield.Vehicles);
        ui.OnInitialize();
        }

    /// <summary>
    /// Tutorial steps use this to switch courses. It repeats the select, load and attach order
    /// StartRace uses.
    /// </summary>
    private void LoadCourse(int level, int size)
        {
        LoadCourse(level, size, RuleKind.Tutorial);
        }

    private void LoadCourse(int level, int size, RuleKind rule)
        {
        CourseCatalog.Current.Select(level, size);
        CourseCatalog.Current.SetRule(rule);
        Track.LoadLayout(CourseCatalog.Current.Layout());
        Battlefield.AttachTrack(Track);
        Effects.Attach(Track);
        ui.SetBoard(Track);
        }

    /// <summary>
    /// Every segment becomes an item tile. The rule argument is not used.
    /// </summary>
    private void FillItemTiles(RuleKind rule)
        {
        for(int index = 0; index < Track.Segments.Count; index++)
            {
            Track.Segments[index].Info.Tile = Session.Item;
            }
        ui.SetBoard(Track);
        }

    /// <summary>
    /// The loop volume defaults to 100.
    /// </summary>
    public void ApplyEffect(Route vehicle, int code, SoundEffect effect, int seconds)
        {
        ApplyEffect(vehicle, code, effect, seconds, 100);
        }

    /// <summary>
    /// Any old sound for this effect code is released before the new one replaces it.
    /// </summary>
    public void ApplyEffect(Route vehicle, int code, SoundEffect effect, int seconds, int volume)
        {
        int sound = -1;
        int distance;
        float level;
        bool audible = true;
        Route player = Battlefield.CurrentVehicle();
        // code indexes the car's effect array directly, so it must lie within that array.
        TimedEffect timed = vehicle.GetState().Effects[code];
        if(timed.Sound > 0)
            {
            ReleaseSound(timed.Sound);
            }
        if(effect != SoundEffect.None)
            {
            if(vehicle == player)
                {
                // The player's own effect loop is played at a quarter volume. Other cars get a
                // sixth, scaled by distance: 100 becomes 16, then 9 at level 0.6.
                volume /= 4;
                }
            else
                {
                distance = Track.MeasureSignedDistance(player, vehicle);
                level = (5f - distance) / 5f;
                if(distance < 0)
                    {
                    level = (5f + distance) / 5f;
                    }
                // Beyond five units no loop is started, and the sound stays -1, but the effect is
                // still recorded.
                if(level < 0f)
                    {
                    audible = false;
                    }
                volume /= 6;
                volume = (int)(volume * level);
                }
            if(audible)
                {
                sound = PlayLooped(effect);
                SetVolume(sound, volume);
                }
            }
        // Expiry is an absolute clock time. Five seconds applied at clock 12000 expires at 17000.
        vehicle.GetState().SetEffect(code, sound, AppSettings.Clock.Now() + seconds * 1000);
        }

    /// <summary>
    /// Runs CheckEffect for every effect code of the car.
    /// </summary>
    public void ExpireEffects(Route vehicle)
        {
        for(int index = 0; index < vehicle.GetState().Effects.Length; index++)
            {
            CheckEffect(vehicle, index);
            }
        }

    /// <summary>
    /// Returns false for an expired or unset effect. Expires 17000 at clock 17000 counts as
    /// expired, because the test is &lt;=.
    /// </summary>
    public bool CheckEffect(Route vehicle, int code)
        {
        bool active = true;
        TimedEffect timed = vehicle.GetState().Effects[code];
        // An expired effect is zeroed first, so the check below releases its sound on the same
        // call.
        if(timed.Expires <= AppSettings.Clock.Now())
            {
            timed.Expires = 0;
            }
        if(timed.Expires == 0)
            {
            if(timed.Sound > 0)
                {
                ReleaseSound(timed.Sound);
                }
            timed.Sound = 0;
            active = false;
            }
        return active;
        }

    /// <summary>
    /// Runs one tutorial step. It silences the cars, plays the lesson and applies the step's setup,
    /// then posts command 100/3 to return to realtime and, when a next step exists, command 100/1
    /// for it. Returns the next step, or 0.
    /// </summary>
    public int RunTutorialStep(int step, int start)
        {
        int next;
        Route player;
        int wait;
        int delay = start;
        next = 0;
        wait = 0;
        // Each step stops every car's sounds and clears the track effects before the lesson plays.
        AppSettings.Clock.Start();
        AppSettings.SoundPlayer.Pause();
        player = Battlefield.CurrentVehicle();
        Battlefield.CurrentVehicleState();
        int index;
        Location origin = Battlefield.CurrentVehicleState().Position;
        // Keys stay locked until the command 100/2 that PlayLesson posts arrives.
        TutorialLocked = true;
        player.Stop();
        if(Battlefield.VehicleCount() > 1)
            {
            // Only the second car is stopped. Higher indexes are hidden below.
            Battlefield.VehicleAt(1).Stop();
            }
        player.ResetTimer();
        ResetCounter();
        Effects.Clear();
        for(index = 0; index < Battlefield.VehicleCount(); index++)
            {
            if(index > 0)
                {
                Battlefield.ProfileAt(index).Flag = ShapeFlag.Hidden;
                }
            AppSettings.SoundPlayer.Stop(Battlefield.VehicleAt(index).Sounds.TileSoundHandle);
            AppSettings.SoundPlayer.Stop(Battlefield.StateAt(index).EngineSound);
            AppSettings.SoundPlayer.Stop(Battlefield.StateAt(index).SkidSound);
            AppSettings.SoundPlayer.Stop(Battlefield.StateAt(index).WindSound);
            AppSettings.SoundPlayer.Stop(Battlefield.StateAt(index).TireSound);
            }
        // The lesson sound and the switch to Silent mode land at the step's start.
        Post(Layout.Sound, SoundEffect.Lesson, delay);
        Post(Layout.Command, 8, (int)GameScreenBase.PlayMode.Silent, delay);
        delay = PlayLesson(step, delay);
        if(step == TutorialStep.Intro)
            {
            next = TutorialStep.Finished;
            }
        if(step == TutorialStep.Steer)
            {
            next = TutorialStep.Steer1;
            player.Freeze();
            SetState(ScreenState.Ready);
            // With a lesson ending at 10000, the countdown ends at 16000, and both 100/3 and
            // Steer1 fire then.
            delay = ScheduleCountdown(delay);
            wait = -2000;
            }
        if(step == TutorialStep.SteerDone)
            {
            next = TutorialStep.Finished;
            wait = 30000;
            }
        if(step == TutorialStep.Steer4)
            {
            Battlefield.RelayoutAll();
            next = TutorialStep.Steer5;
            }
        if(step == TutorialStep.Colors)
            {
            Battlefield.StateAt(0).SetFrozen(true);
            Battlefield.VehicleAt(0).Freeze();
            // The colour lessons switch between course sizes 2 and 3 at level 999, each with 100
            // laps.
            LoadCourse(999, 2);
            Track.LapCount = 100;
            next = TutorialStep.Colors1;
            wait = 20000;
            }
        if(step == TutorialStep.Colors1)
            {
            Battlefield.RelayoutAll();
            RefreshVehicles(0);
            // AssignBand puts the player in band 0 for Colors1 and Colors4, and band 4 for Colors2
            // and Colors3.
            Battlefield.AssignBand(player, 0);
            next = TutorialStep.Colors2;
            wait = 20000;
            }
        if(step == TutorialStep.Colors2)
            {
            Battlefield.RelayoutAll();
            RefreshVehicles(0);
            Battlefield.AssignBand(player, 4);
            next = TutorialStep.Colors3;
            wait = 20000;
            }
        if(step == TutorialStep.Colors3)
            {
            LoadCourse(999, 3);
            Track.LapCount = 100;
            Battlefield.RelayoutAll();
            RefreshVehicles(0);
            Battlefield.AssignBand(player, 4);
            next = TutorialStep.Colors4;
            wait = 20000;
            }
        if(step == TutorialStep.Colors4)
            {
            Battlefield.RelayoutAll();
            RefreshVehicles(0);
            Battlefield.AssignBand(player, 0);
            next = TutorialStep.Colors5;
            wait = 20000;
            }
        if(step == TutorialStep.Colors5)
            {
            next = TutorialStep.Colors6;
            }
        if(step == TutorialStep.Colors6)
            {
            next = TutorialStep.ColorsDone;
            }
        if(step == TutorialStep.ColorsDone)
            {
            Battlefield.StateAt(0).SetFrozen(false);
            Battlefield.RelayoutAll();
            RefreshVehicles(0);
            Battlefield.AssignBand(player, 0);
            wait = 20000;
            next = TutorialStep.Finished;
            }
        if(step == TutorialStep.Pass)
            {
            Battlefield.AssignBand(Battlefield.VehicleAt(1), 3);
            // The second car is placed one segment ahead of the first, in band 3.
            Battlefield.StateAt(1).Position.Segment = Battlefield.StateAt(0).Position.Segment + 1;
            next = TutorialStep.Pass1;
            }
        if(step == TutorialStep.Pass2)
            {
            Battlefield.RelayoutAll();
            Battlefield.AssignBand(Battlefield.VehicleAt(0), 2);
            Battlefield.AssignBand(Battlefield.VehicleAt(1), 3);
            next = TutorialStep.Pass3;
            }
        if(step == TutorialStep.Pass3)
            {
            next = TutorialStep.Pass4;
            }
        if(step == TutorialStep.Pass5)
            {
            next = TutorialStep.PassDone;
            }
        if(step == TutorialStep.PassDone)
            {
            Battlefield.RelayoutAll();
            Battlefield.AssignBand(Battlefield.VehicleAt(0), 2);
            Battlefield.AssignBand(Battlefield.VehicleAt(1), 3);
            next = TutorialStep.Finished;
            wait = 30000;
            }
        if(step == TutorialStep.Paint)
            {
            next = TutorialStep.Paint1;
            player.GetDriver().Flag = ShapeFlag.Visible;
            Recolor(player, Direction.Silver);
            }
        // Paint2 through Paint23 all relayout before their own step runs.
        if(step >= TutorialStep.Paint2 && step <= TutorialStep.Paint23)
            {
            Battlefield.RelayoutAll();
            }
        if(step == TutorialStep.Paint1)
            {
            StopAllSounds();
            next = TutorialStep.Paint2;
            player.RefreshColor();
            }
        if(step == TutorialStep.Paint3)
            {
            Battlefield.VehicleAt(0).GetState().Distance = 0;
            }
        if(step == TutorialStep.Paint5)
            {
            StopAllSounds();
            Recolor(player, Direction.White);
            next = TutorialStep.Paint6;
            player.RefreshColor();
            }
        if(step == TutorialStep.Paint7)
            {
            // Paint7 and Paint8 place the two cars on segment 0 at rows 0 and 20, swapping them
            // between the steps.
            Battlefield.VehicleAt(1).GetState().Position.Across = origin.Across;
            Battlefield.VehicleAt(1).GetState().Offset = Battlefield.VehicleAt(0).GetState().Offset;
            Battlefield.VehicleAt(1).GetState().Position.Along = 0;
            Battlefield.VehicleAt(0).GetState().Position.Segment = 0;
            Battlefield.VehicleAt(0).GetState().Position.Along = 20;
            Battlefield.VehicleAt(0).GetState().Start.Segment = 0;
            Battlefield.VehicleAt(0).GetState().Start.Along = 20;
            }
        if(step == TutorialStep.Paint8)
            {
            Battlefield.VehicleAt(1).GetState().Position.Across = origin.Across;
            Battlefield.VehicleAt(1).GetState().Offset = Battlefield.VehicleAt(0).GetState().Offset;
            Battlefield.VehicleAt(1).GetState().Position.Segment = origin.Segment;
            Battlefield.VehicleAt(1).GetState().Position.Along = 20;
            Battlefield.VehicleAt(0).GetState().Position.Along = 0;
            Battlefield.VehicleAt(0).GetState().Position.Segment = 0;
            Battlefield.VehicleAt(1).GetState().Position.Segment = 0;
            }
        if(step == TutorialStep.Paint9)
            {
            StopAllSounds();
            Recolor(player, Direction.Purple);
            next = TutorialStep.Paint10;
            player.RefreshColor();
            }
        if(step == TutorialStep.Paint13)
            {
            StopAllSounds();
            Recolor(player, Direction.Red);
            Recolor(Battlefield.VehicleAt(1), Direction.Silver);
            next = TutorialStep.Paint14;
            player.RefreshColor();
            }
        if(step == TutorialStep.Paint15)
            {
            Recolor(player, Direction.Red);
            Recolor(Battlefield.VehicleAt(1), Direction.Black);
            player.RefreshColor();
            }
        if(step == TutorialStep.Paint17)
            {
            StopAllSounds();
            Recolor(player, Direction.Blue);
            next = TutorialStep.Paint18;
            player.RefreshColor();
            }
        if(step == TutorialStep.Paint21)
            {
            StopAllSounds();
            Recolor(player, Direction.Yellow);
            Recolor(Battlefield.VehicleAt(1), Direction.White);
            next = TutorialStep.Paint22;
            player.RefreshColor();
            }
        if(step == TutorialStep.Paint22)
            {
            next = TutorialStep.Paint23;
            wait = 20000;
            }
        if(step == TutorialStep.Paint23)
            {
            FillItemTiles(RuleKind.Finale);
            StopAllSounds();
            Recolor(player, Direction.Black);
            Recolor(Battlefield.VehicleAt(1), Direction.Black);
            next = TutorialStep.PaintDone;
            player.RefreshColor();
            }
        if(step == TutorialStep.PaintDone)
            {
            next = TutorialStep.Finished;
            wait = 30000;
            }
        if(step == TutorialStep.Tiles)
            {
            next = TutorialStep.Tiles1;
            }
        if(step == TutorialStep.Tiles1)
            {
            // Each tiles step fills the whole track with one tile kind, from Bump in Tiles1
            // through Ice in TilesDone.
            Track.FillAllTiles(Session.Bump);
            Battlefield.RelayoutAll();
            next = TutorialStep.Tiles2;
            wait = 20000;
            }
        if(step == TutorialStep.Tiles2)
            {
            Track.FillAllTiles(Session.Spring);
            Battlefield.RelayoutAll();
            next = TutorialStep.Tiles3;
            wait = 20000;
            }
        if(step == TutorialStep.Tiles3)
            {
            Track.FillAllTiles(Session.Sand);
            Battlefield.RelayoutAll();
            next = TutorialStep.Tiles4;
            wait = 20000;
            }
        if(step == TutorialStep.Tiles4)
            {
            Track.FillAllTiles(Session.Water);
            Battlefield.RelayoutAll();
            next = TutorialStep.Tiles5;
            wait = 20000;
            }
        if(step == TutorialStep.Tiles5)
            {
            Track.FillAllTiles(Session.Mud);
            Battlefield.RelayoutAll();
            next = TutorialStep.Tiles6;
            wait = 20000;
            }
        if(step == TutorialStep.Tiles6)
            {
            Track.FillAllTiles(Session.Warp);
            Battlefield.RelayoutAll();
            next = TutorialStep.Tiles7;
            wait = 20000;
            }
        if(step == TutorialStep.Tiles7)
            {
            Track.FillAllTiles(Session.Item);
            Recolor(player, Direction.Silver);
            Battlefield.RelayoutAll();
            next = TutorialStep.TilesDone;
            wait = 20000;
            }
        if(step == TutorialStep.TilesDone)
            {
            Track.FillAllTiles(Session.Ice);
            Battlefield.RelayoutAll();
            next = TutorialStep.Finished;
            wait = 20000;
            }
        if(step == TutorialStep.Free)
            {
            next = TutorialStep.FreeWait;
            wait = 20000;
            // Free play also schedules the Finished step 20000 ms later.
            Post(Layout.Command, 100, 1, TutorialStep.Finished, delay + wait);
            }
        if(step == TutorialStep.Finished)
            {
            next = TutorialStep.Finished;
            wait = 0;
            }
        // Command 100/3 returns to realtime racing with sounds once the lesson has been read.
        Post(Layout.Command, 100, 3, delay);
        if(wait > 0)
            {
            // A positive wait adds a fixed 2000 ms beyond it. A negative wait, as with Steer,
            // leaves the next step to fire right when the countdown ends.
            delay = delay + 2000 + wait;
            }
        // With the lesson ending at 10000 and wait 20000, 100/3 comes at 10000 and the next step
        // at 32000.
        if(next > 0)
            {
            Post(Layout.Command, 100, 1, next, delay);
            }
        // TutorialStage is updated last, after everything for the step is scheduled.
        TutorialStage = step;
        return next;
        }

    /// <summary>
    /// Returns true when HandleKey should go on with the key. An expected key also schedules the
    /// next step 3000 ms later. In the steering and passing lessons AdvanceTutorial switches to
    /// Waiting, so further keys are swallowed until that step runs.
    /// </summary>
    private bool FilterTutorialKey(Keys key)
        {
        int delay = 3000;
        if(TutorialStage == TutorialStep.None)
            {
            return true;
            }
        // While waiting for a queued step, every key is swallowed.
        if(TutorialStage == TutorialStep.Waiting)
            {
            return false;
            }
        if(TutorialStage == TutorialStep.FreeWait)
            {
            // In the free wait, Enter or Cancel finishes the tutorial and passes the key on.
            if(KeyMap.IsEnter(key) || KeyMap.IsCancel(key))
                {
                TutorialStage = TutorialStep.Finished;
                return true;
                }
            }
        // While the lesson is still being read, keys are blocked until command 100/2 unlocks them.
        if(TutorialStage != TutorialStep.Finished && TutorialLocked)
            {
            return false;
            }
        if(IsState(ScreenState.Menu))
            {
            return true;
            }
        if(TutorialStage == TutorialStep.Intro)
            {
            return false;
            }
        // Each expected key moves the tutorial one step forward after 3000 ms. Any other key falls
        // through to the checks below.
        if(TutorialStage == TutorialStep.Steer1 && KeyMap.IsRight(key))
            {
            AdvanceTutorial(TutorialStep.Steer2, delay);
            return true;
            }
        if(TutorialStage == TutorialStep.Steer2 && KeyMap.IsRight(key))
            {
            AdvanceTutorial(TutorialStep.Steer3, delay);
            return true;
            }
        if(TutorialStage == TutorialStep.Steer3 && KeyMap.IsRight(key))
            {
            AdvanceTutorial(TutorialStep.Steer4, delay);
            return true;
            }
        if(TutorialStage == TutorialStep.Steer5 && KeyMap.IsDown(key))
            {
            AdvanceTutorial(TutorialStep.Steer6, delay);
            return true;
            }
        if(TutorialStage == TutorialStep.Steer6 && KeyMap.IsUp(key))
            {
            AdvanceTutorial(TutorialStep.SteerDone, delay);
            return true;
            }
        if(TutorialStage == TutorialStep.SteerDone)
            {
            return true;
            }
        if(TutorialStage == TutorialStep.ColorsDone)
            {
            return true;
            }
        if(TutorialStage == TutorialStep.Pass1 && KeyMap.IsRight(key))
            {
            AdvanceTutorial(TutorialStep.Pass2, delay);
            return true;
            }
        if(TutorialStage == TutorialStep.Pass4 && KeyMap.IsRight(key))
            {
            AdvanceTutorial(TutorialStep.Pass5, delay);
            return true;
            }
        if(TutorialStage == TutorialStep.PassDone)
            {
            return true;
            }
        // In the tile lessons the arrow keys always pass, and Tiles7 passes every key.
        if(TutorialStage == TutorialStep.Tiles1 || TutorialStage == TutorialStep.Tiles2 || TutorialStage == TutorialStep.Tiles3 || TutorialStage == TutorialStep.Tiles4 || TutorialStage == TutorialStep.Tiles5 || TutorialStage == TutorialStep.Tiles6 || TutorialStage == TutorialStep.Tiles7)
            {
            if(TutorialStage == TutorialStep.Tiles6 && KeyMap.IsKey(key, StringTable.Get(96626168)))
                {
                return true;
                }
            if(TutorialStage == TutorialStep.Tiles7 || KeyMap.IsKey(key, StringTable.Get(96626168)) || KeyMap.IsKey(key, StringTable.Get(96626160)))
                {
                return true;
                }
            if(KeyMap.IsRight(key) || KeyMap.IsLeft(key) || KeyMap.IsUp(key) || KeyMap.IsDown(key))
                {
                return true;
                }
            }
        if(TutorialStage == TutorialStep.TilesDone)
            {
            if(KeyMap.IsRight(key) || KeyMap.IsLeft(key) || KeyMap.IsUp(key) || KeyMap.IsDown(key))
                {
                return true;
                }
            if(KeyMap.IsKey(key, StringTable.Get(96626168)) || KeyMap.IsKey(key, StringTable.Get(96626072)) || KeyMap.IsKey(key, StringTable.Get(96626144)) || KeyMap.IsKey(key, StringTable.Get(96626152)))
                {
                return true;
                }
            }
        if(TutorialStage >= TutorialStep.Paint2 && TutorialStage <= TutorialStep.Paint22)
            {
            if(KeyMap.IsRight(key) || KeyMap.IsLeft(key) || KeyMap.IsUp(key) || KeyMap.IsDown(key))
                {
                return true;
                }
            }
        if(TutorialStage == TutorialStep.Paint2 && KeyMap.IsKey(key, StringTable.Get(96626072)))
            {
            QueueTutorial(TutorialStep.Paint3, delay);
            return true;
            }
        if(TutorialStage == TutorialStep.Paint3 && KeyMap.IsKey(key, StringTable.Get(96626144)))
            {
            QueueTutorial(TutorialStep.Paint4, delay);
            return true;
            }
        if(TutorialStage == TutorialStep.Paint4 && KeyMap.IsKey(key, StringTable.Get(96626152)))
            {
            QueueTutorial(TutorialStep.Paint5, delay);
            return true;
            }
        if(TutorialStage == TutorialStep.Paint6 && KeyMap.IsKey(key, StringTable.Get(96626072)))
            {
            QueueTutorial(TutorialStep.Paint7, delay);
            return true;
            }
        if(TutorialStage == TutorialStep.Paint7 && KeyMap.IsKey(key, StringTable.Get(96626144)))
            {
            QueueTutorial(TutorialStep.Paint8, delay);
            return true;
            }
        if(TutorialStage == TutorialStep.Paint8 && KeyMap.IsKey(key, StringTable.Get(96626152)))
            {
            QueueTutorial(TutorialStep.Paint9, delay);
            return true;
            }
        if(TutorialStage == TutorialStep.Paint10 && KeyMap.IsKey(key, StringTable.Get(96626072)))
            {
            QueueTutorial(TutorialStep.Paint11, delay);
            return true;
            }
        if(TutorialStage == TutorialStep.Paint11 && KeyMap.IsKey(key, StringTable.Get(96626144)))
            {
            QueueTutorial(TutorialStep.Paint12, delay);
            return true;
            }
        if(TutorialStage == TutorialStep.Paint12 && KeyMap.IsKey(key, StringTable.Get(96626152)))
            {
            QueueTutorial(TutorialStep.Paint13, delay);
            return true;
            }
        if(TutorialStage == TutorialStep.Paint14 && KeyMap.IsKey(key, StringTable.Get(96626072)))
            {
            QueueTutorial(TutorialStep.Paint15, delay);
            return true;
            }
        if(TutorialStage == TutorialStep.Paint15 && KeyMap.IsKey(key, StringTable.Get(96626144)))
            {
            QueueTutorial(TutorialStep.Paint16, delay);
            return true;
            }
        if(TutorialStage == TutorialStep.Paint16 && KeyMap.IsKey(key, StringTable.Get(96626152)))
            {
            QueueTutorial(TutorialStep.Paint17, delay);
            return true;
            }
        if(TutorialStage == TutorialStep.Paint18 && KeyMap.IsKey(key, StringTable.Get(96626072)))
            {
            QueueTutorial(TutorialStep.Paint19, delay);
            return true;
            }
        if(TutorialStage == TutorialStep.Paint19 && KeyMap.IsKey(key, StringTable.Get(96626144)))
            {
            QueueTutorial(TutorialStep.Paint20, delay);
            return true;
            }
        if(TutorialStage == TutorialStep.Paint20 && KeyMap.IsKey(key, StringTable.Get(96626152)))
            {
            QueueTutorial(TutorialStep.Paint21, delay);
            return true;
            }
        if(TutorialStage == TutorialStep.Paint22)
            {
            if(KeyMap.IsKey(key, StringTable.Get(96626072)) || KeyMap.IsKey(key, StringTable.Get(96626144)) || KeyMap.IsKey(key, StringTable.Get(96626152)))
                {
                return true;
                }
            }
        if(TutorialStage == TutorialStep.PaintDone)
            {
            if(KeyMap.IsKey(key, StringTable.Get(96626168)) || KeyMap.IsKey(key, StringTable.Get(96626072)) || KeyMap.IsKey(key, StringTable.Get(96626144)) || KeyMap.IsKey(key, StringTable.Get(96626152)) || KeyMap.IsKey(key, StringTable.Get(96626160)))
                {
                return true;
                }
            }
        // Once the tutorial is finished, any key ends the round.
        if(TutorialStage == TutorialStep.Finished)
            {
            EndRound(0);
            return true;
            }
        if(KeyMap.IsEnter(key) || KeyMap.IsCancel(key))
            {
            return true;
            }
        // Any other key plays a prompt and is dropped.
        Queue(Layout.Say, 1099, 1, 1, delay);
        return false;
        }

    /// <summary>
    /// Waiting makes FilterTutorialKey swallow keys until RunTutorialStep sets the new step.
    /// </summary>
    public void AdvanceTutorial(int step, int delay)
        {
        TutorialStage = TutorialStep.Waiting;
        QueueTutorial(step, delay);
        }

    /// <summary>
    /// Command 100/1 carrying the step reaches RunTutorialStep through ProcessEvents.
    /// </summary>
    public void QueueTutorial(int step, int delay)
        {
        Post(Layout.Command, 100, 1, step, delay);
        }

    /// <summary>
    /// Lines whose first card contains a marker string are cues: known texts play a turn cue or a
    /// hum, and each cue line takes 2000 ms. All other lines are narrated.
    /// </summary>
    public int PlayLesson(int step, int start)
        {
        int index;
        int delay = start;
        TutorialLocked = true;
        // Lesson lines are read from index 1 until the first empty entry, up to 99 lines.
        for(index = 1; index < 100; index++)
            {
            List<Card> lines = TutorialLines(step, index);
            if(lines.Count == 0)
                {
                break;
                }
            string text = lines[0].Text;
            if(text.IndexOf(StringTable.Get(96626142)) >= 0)
                {
                if(text == StringTable.Get(96625707))
                    {
                    PlayCues(InputKind.Straight, InputKind.None, delay);
                    }
                if(text == StringTable.Get(96625717))
                    {
                    PlayCues(InputKind.Right, InputKind.None, delay);
                    }
                if(text == StringTable.Get(96625671))
                    {
                    PlayCues(InputKind.Left, InputKind.None, delay);
                    }
                if(text == StringTable.Get(96625681))
                    {
                    Queue(Layout.Sound, SoundEffect.BoosterHum, 0, delay);
                    }
                if(text == StringTable.Get(96625763))
                    {
                    Queue(Layout.Sound, SoundEffect.TrapHum, 0, delay);
                    }
                if(text == StringTable.Get(96625773))
                    {
                    Queue(Layout.Sound, SoundEffect.CoinHum, 0, delay);
                    }
                delay += 2000;
                }
            else
                {
                Queue(Layout.Narrate, lines, delay);
                // Narration time grows by one second per whole ten characters on top of 2000 ms,
                // so a 45-character line holds 6000 ms.
                delay = delay + 2000 + text.Length / 10 * 1000;
                }
            }
        // Command 100/2 unlocks keys once the last lesson line is due.
        Post(Layout.Command, 100, 2, step, delay);
        return delay;
        }

    public override void OnRemoteKey(int clientId, int value, Keys key, int x, int y, int extra)
        {
        int index;
        Route vehicle = null;
        // Remote keys map from the client id in ClientId to the vehicle id in VehicleId. Unknown
        // clients are ignored.
        for(index = 0; index < NetworkRoster.Count; index++)
            {
            TripleInt entry = NetworkRoster[index];
            if(entry.ClientId == clientId)
                {
                vehicle = Battlefield.FindVehicleById(entry.VehicleId);
                break;
                }
            }
        if(vehicle != null)
            {
            HandleVehicleKey(vehicle, key);
            }
        }

    /// <summary>
    /// Commands.Start answers the WaitFor in HandleKey's Ready branch. Command 10 answers the wait
    /// when resuming or after EndRound.
    /// </summary>
    public override void OnCommand(int command)
        {
        if(command == Commands.Start)
            {
            StartCountdown(0);
            }
        if(command == 10)
            {
            Resume();
            }
        }

    public override void OnConnected(int clientId)
        {
        }

    /// <summary>
    /// Handles packets by channel. The host reacts only to key packets.
    /// </summary>
    public override void OnDataReceived(int clientId, int channel, int code, byte[] data)
        {
        // Only clients decode the host's data channels.
        if(IsClient())
            {
            int[] command;
            if(channel == COMM_DATA)
                {
                if(code == COMM_DATA_VEHICLES)
                    {
                    NetworkCodec.DecodeVehicles(data, ref Battlefield);
                    }
                if(code == COMM_DATA_ORDER)
                    {
                    NetworkCodec.DecodeOrder(data, ref Battlefield);
                    }
                if(code == COMM_DATA_EFFECTS)
                    {
                    NetworkCodec.DecodeEffects(Effects, data);
                    // Targets are redrawn after both effects and targets packets.
                    RedrawTargets();
                    }
                if(code == COMM_DATA_TARGETS)
                    {
                    NetworkCodec.DecodeTargets(Battlefield, data, Effects);
                    RedrawTargets();
                    }
                if(code == COMM_DATA_FINISH)
                    {
                    ScoreRecord score = NetworkCodec.DecodeScore(data);
                    // A Kind of Finish marks a finish, and VehicleId carries the vehicle id.
                    if(score.Kind == (int)PacketCodec.Kind.Finish)
                        {
                        Route vehicle = Battlefield.FindVehicleById(score.VehicleId);
                        OnFinished(vehicle);
                        }
                    }
                if(code == COMM_DATA_TIME)
                    {
                    // The host writes this time with BitConverter.GetBytes, so both sides read the
                    // same int layout.
                    int time = BitConverter.ToInt32(data, 0);
                    AppSettings.Clock.Set(time);
                    }
                if(code == COMM_DATA_CELLS)
                    {
                    NetworkCodec.DecodeCells(data, ref Track);
                    }
                }
            if(channel == COMM_KEY && code == COMM_KEY_ENTER)
                {
                // Opening menu kind 1 on the host's Enter matches what HandleVehicleKey does on
                // the host.
                Post(Layout.Menu, 1, 1, 0, 0);
                }
            if(channel == COMM_EVENT)
                {
                // The event code is the warp result, 1 or 2, sent by SendWarpResult.
                ShowWarpResult(code);
                }
            if(channel == COMM_SOUND)
                {
                // The first byte is the effect id that PlayFor sent.
                int sound = data[0];
                Queue(Layout.Sound, (SoundEffect)sound, 0);
                }
            if(channel == COMM_SPEECH)
                {
                List<Card> spoken = DecodeLines(data);
                Queue(Layout.Speak, spoken, 0);
                LastSpeechTime = Environment.TickCount;
                }
            if(channel == COMM_MESSAGE)
                {
                List<Card> said = DecodeLines(data);
                Queue(Layout.Say, said, 0);
                LastSpeechTime = Environment.TickCount;
                }
            if(channel == COMM_COMMAND)
                {
                command = KeyMap.ToInts(data);
                // A command packet carries four ints: code, value, extra and delay.
                Queue(Layout.Command, command[0], command[1], command[2], command[3]);
                }
            if(channel == COMM_LOG)
                {
                List<Card> logged = DecodeLines(data);
                LogEntries.Add(logged);
                // For log packets the code field carries the clock time.
                LogTimes.Add(code);
                }
            }
        // The host answers any key packet by echoing Enter and opening its own menu.
        if(IsHost() && channel == COMM_KEY)
            {
            Send(COMM_KEY, COMM_KEY_ENTER, (byte)CurrentVehicleId);
            Post(Layout.Menu, 1, 1, 0, 0);
            }
        }

    private void AnnounceHit(Route vehicle, ItemKind item)
        {
        int index = ItemMessageIndex(item);
        AnnounceHitCode(vehicle, index);
        }

    private void AnnounceHitCode(Route vehicle, int index)
        {
        List<Card> lines = VoiceLines(100, 2, index);
        SpeakFor(vehicle, lines);
        }

    private void SpeakFor(Route vehicle, List<Card> lines)
        {
        int now = Environment.TickCount;
        int clientId = vehicle.ClientId();
        if(lines != null)
            {
            if(vehicle == Battlefield.CurrentVehicle())
                {
                Queue(Layout.Speak, lines, 0);
                LastSpeechTime = now;
                return;
                }
            // Speech for remote cars is sent only when they have a client id.
            if(clientId > -1)
                {
                Send(COMM_SPEECH, 1, lines, clientId);
                }
            }
        }

    private string SayFor(Route vehicle, int group, int index)
        {
        List<Card> lines = MessageLines(group, index);
        return SayLinesFor(vehicle, lines);
        }

    /// <summary>
    /// Returns the formatted text only for the local player. A remote car's message is sent to its
    /// client and an empty string comes back.
    /// </summary>
    private string SayLinesFor(Route vehicle, List<Card> lines)
        {
        string text = string.Empty;
        int clientId = vehicle.ClientId();
        if(lines != null)
            {
            if(vehicle == Battlefield.CurrentVehicle())
                {
                text = AppSettings.Texts.Format(lines);
                Queue(Layout.Say, lines, 0);
                }
            else if(clientId > -1)
                {
                Send(COMM_MESSAGE, 1, lines, clientId);
                }
            }
        return text;
        }

    /// <summary>
    /// ClearPieces gets 1, the same number Draw 4 passes to RemovePiece, before every target is
    /// synced again.
    /// </summary>
    private void RedrawTargets()
        {
        ui.ClearPieces(1);
        foreach(Target target in Effects.Targets())
            {
            ui.SyncSecondaryPiece(target);
            }
        }

    private void PlayFor(Route vehicle, SoundEffect effect, int delay)
        {
        // Sounds for remote cars are sent to clients only by the host.
        if(vehicle == Battlefield.CurrentVehicle())
            {
            Post(Layout.Sound, effect, delay);
            return;
            }
        if(IsHost())
            {
            Send(COMM_SOUND, 1, (byte)effect);
            }
        }

    public bool ShouldEnd()
        {
        if(!IsNetworkGame())
            {
            return false;
            }
        // Offline races never end early through this check.
        return Battlefield.FewActiveRemain();
        }

    public override void ReleaseSeat(int seat)
        {
        // A call made before the battlefield exists does nothing.
        if(Battlefield == null)
            {
            return;
            }
        for(int index = 0; index < Battlefield.VehicleCount(); index++)
            {
            Route vehicle = Battlefield.VehicleAt(index);
            // A freed seat's car is handed to the computer, and only the first match is changed.
            if(vehicle.IsHuman() && vehicle.Seat == seat)
                {
                vehicle.ControlMode = 0;
                return;
                }
            }
        }

    /// <summary>
    /// Packs code, value, extra and delay as four ints, which clients unpack in OnDataReceived and
    /// queue as a command. The recipient -1 addresses every client, as in AddLog.
    /// BroadcastCommand(9, 0, 0, 0) makes clients set NetworkEndFlag to 2.
    /// </summary>
    public void BroadcastCommand(int code, int value, int extra, int delay)
        {
        byte[] data = KeyMap.ToBytes(new int[] { code, value, extra, delay });
        Send(COMM_COMMAND, 0, data, -1);
        }

    public void SendWarpResult(int result, byte number, int clientId)
        {
        // Only a host sends the result. Elsewhere the call does nothing.
        if(IsHost())
            {
            Send(COMM_EVENT, result, number, clientId);
            }
        }

    /// <summary>
    /// Vehicles, order, effects and targets are sent whenever encoded. The time is sent only when
    /// it has changed.
    /// </summary>
    private void SyncClients()
        {
        if(IsHost())
            {
            byte[] data = NetworkCodec.EncodeVehicles(Battlefield);
            if(data != null)
                {
                Send(COMM_DATA, COMM_DATA_VEHICLES, data);
                }
            data = NetworkCodec.EncodeOrder(Battlefield);
            if(data != null)
                {
                Send(COMM_DATA, COMM_DATA_ORDER, data);
                }
            data = NetworkCodec.EncodeEffects(Effects);
            if(data.Length != 0)
                {
                Send(COMM_DATA, COMM_DATA_EFFECTS, data);
                }
            data = NetworkCodec.EncodeTargets(Effects);
            if(data != null)
                {
                Send(COMM_DATA, COMM_DATA_TARGETS, data);
                }
            // The clock goes out as the four bytes from BitConverter.GetBytes, which
            // OnDataReceived reads back with ToInt32.
            data = BitConverter.GetBytes(AppSettings.Clock.Now());
            if(NetworkCodec.Changed(0, data))
                {
                Send(COMM_DATA, COMM_DATA_TIME, data);
                }
            }
        }

    /// <summary>
    /// Disposes the designer components when disposing is true, then lets the base class dispose.
    /// </summary>
    protected override void Dispose(bool disposing)
        {
        if(disposing && components != null)
            {
            components.Dispose();
            }
        base.Dispose(disposing);
        }

    /// <summary>
    /// Builds the single child panel and wires the Load, Paint, MouseMove and MouseUp handlers.
    /// SuspendLayout and ResumeLayout(false) batch these changes without forcing an immediate
    /// layout pass.
    /// </summary>
    private void InitializeComponent()
        {
        UILayer = new LayerPanel();
        this.SuspendLayout();
        UILayer.Location = new Point(152, 119);
        UILayer.Name = StringTable.Get(96625791);
        UILayer.Size = new Size(150, 150);
        UILayer.TabIndex = 0;
        this.AutoScaleDimensions = new SizeF(6f, 12f);
        this.AutoScaleMode = AutoScaleMode.Font;
        this.Controls.Add(UILayer);
        this.Name = StringTable.Get(96625741);
        this.Size = new Size(606, 475);
        this.Load += new EventHandler(BattleControl_Load);
        this.Paint += new PaintEventHandler(BattleControl_Paint);
        this.MouseMove += new MouseEventHandler(BattleControl_MouseMove);
        this.MouseUp += new MouseEventHandler(BattleControl_MouseUp);
        this.ResumeLayout(false);
        }
    }
