using System.Collections.Generic;

//Game Engine Main class - this is where all the magic happpinins - i.e. trafffiiic!
public sealed partial class TrafficSimulation
{
    public TrackPattern Pattern;
    public Lane MainLane;
    public Lane LeftLane;
    public Lane RightLane;
    public List<Route> Vehicles, SortedVehicles, PendingVehicles, ReserveVehicles;
    public TrackBoard Track;
    int lineupCursor, selectedVehicleId;
    public int Tempo = 1;
    //Constructor - setup the traffic system
    public TrafficSimulation() { Vehicles = new List<Route>(); SortedVehicles = new List<Route>(); PendingVehicles = new List<Route>(); ReserveVehicles = new List<Route>(); MainLane = new Lane(); LeftLane = new Lane(); LeftLane.Simulation = this; RightLane = new Lane(); RightLane.Simulation = this; MainLane.Simulation = this; Pattern = TrackPattern.None; }
    //Attach map
    public void AttachTrack(TrackBoard ap) { Track = ap; LeftLane.Track = Track; RightLane.Track = Track; MainLane.Track = Track; }
    //Get Current Selected Car
    public Route CurrentVehicle() { return FindVehicleById(selectedVehicleId); }
    public int RemainingCells() { return Track.ViewMode - CurrentVehicleState().Laps; }
    //Get player car stats 
    public Status CurrentVehicleState() { return FindVehicleById(selectedVehicleId).GetState(); }
    public Direction CurrentVehicleDirection() { return VehicleDirectionAt(selectedVehicleId); }
    public Direction VehicleDirectionAt(int pid) { return FindVehicleById(pid).GetColor(); }
    public ItemRecord FirstStopPoint() { return StopPointAt(0); }
    public ItemRecord StopPointAt(int pid) { int y = Track.OffsetFromCursor(pid); return Track.GetSegment(y); }
    public int VehicleCount() { return Vehicles.Count; }
    public List<Route> VehicleList() { return Vehicles; }
    public List<Route> SortedVehicleList() { return SortedVehicles; }
    public Route VehicleAt(int pid) { return Vehicles[pid]; }
    //Get car by ID
    public Route ResolveVehicle(Route ay) { return FindVehicleById(ay.GetId()); }
    public Route SortedVehicleAt(int pid) { return SortedVehicles[pid]; }
    public List<Route> GetPendingVehicles() { return PendingVehicles; }
    public List<Route> GetReserveVehicles() { return ReserveVehicles; }
    public Route ResolveSorted(Route ay) { return FindVehicleById(ay.GetId()); }
    public Status StateAt(int pid) { return Vehicles[pid].State; }
    //Get Car Type
    public DriverProfile ShapeAt(int pid) { return Vehicles[pid].GetDriver(); }
    //Get ID
    public int VehicleIdAt(int pid) { return Vehicles[pid].GetId(); }
    //Get ID by car
    public int VehicleIdOf(Route ay) { return ay.GetId(); }
    public Route FindVehicleById(int pid) { foreach (Route di in Vehicles) { if (di.GetId() == pid) { return di; }  }
        return null; }
    /// <summary>
    /// Linear race progress: band times segment count plus current row. For example, band 2 with 40
    /// segments at row 7 gives 87. Gap and ordering checks compare these values.
    /// </summary>
    public int LaneOrderOf(Route ay) { return ay.GetState().Laps * Track.GetSegmentCount() + ay.GetState().Position.Segment; }
    public int ComputeOffset(Location ay, int pid) { return pid * Track.GetSegmentCount() + ay.Segment; }
    public int PixelPosition(Route ay) { return ay.GetState().Laps * Track.GetSegmentCount() + ay.GetState().PreviousPosition.Segment; }
    public void ApplyToAll(int pid) { foreach (Route di in Vehicles) { di.SetTempo(pid);  } }
    public int PositionOfIndex(int pid) { Route ay = FindVehicleById(pid); return ay.GetState().Laps * Track.GetSegmentCount() + ay.GetState().Position.Segment; }
    public Status StateAtIndex(int pid) { Route ay = FindVehicleById(pid); if (ay == null) { return null; }  return ay.State;  }
    public int DistanceToEnd(Route ay) { return Track.ViewMode - ay.GetState().Laps; }
    /// <summary>
    /// Uses segment length here, not segment count as in LaneOrderOf.
    /// </summary>
    public int PositionWithOffset(Route ay) { return ay.GetState().Laps * Track.GetSegmentLength() + ay.GetState().Position.Segment; }
    public int RowStart(Route ay) { return ay.GetState().Laps * Track.ViewMode; }
    public SpeedClassKind SpeedClass(int pid)
    {
        // Values outside 2 to 10 fall back to Class1.
        SpeedClassKind dv = SpeedClassKind.Class1;
        if (pid == 2) { dv = SpeedClassKind.Class2; }
        if (pid == 3) { dv = SpeedClassKind.Class3; }
        if (pid == 4) { dv = SpeedClassKind.Class4; }
        if (pid == 5) { dv = SpeedClassKind.Class5; }
        if (pid == 6) { dv = SpeedClassKind.Class6; }
        if (pid == 7) { dv = SpeedClassKind.Class7; }
        if (pid == 8) { dv = SpeedClassKind.Class8; }
        if (pid == 9) { dv = SpeedClassKind.Class9; }
        if (pid == 10) { dv = SpeedClassKind.Class10; }
        return dv;
    }
    public Route SpawnVehicle(int pid, int pid2, int pid3, string st, Direction mp)
    {
        Route ay = new Route();
        ay.Initialize(pid3, st);
        Status cc = ay.State;
        int pz, pz2, pz3, acp;
        int mpd = Track.GetBandCount(cc.GetPosition().Segment);
        ay.Tempo = Tempo;
        ay.SegmentCount = Track.GetSegmentLength();
        cc.SpeedClass = SpeedClass(cc.Id);
        cc.Color = mp;
        cc.DrawnColor = mp;
        pz3 = Vehicles.Count + 1;
        cc.StartPlace = pz3;
        cc.DriverCode = pid3;
        // pid3 picks one of ten driving personalities. Any other value leaves awn as Route set it
        // up.
        if (pid3 == 1) {
            ay.Driver.Path = PathStyle.Cautious;
            ay.Driver.Pace = PaceStyle.Normal;
            ay.Driver.Attack = AttackStyle.Passive;
            ay.Driver.ItemUse = ItemUseStyle.Occasional;
            }
        if (pid3 == 2) {
            ay.Driver.Path = PathStyle.Erratic;
            ay.Driver.Pace = PaceStyle.Normal;
            ay.Driver.Attack = AttackStyle.Passive;
            ay.Driver.ItemUse = ItemUseStyle.Never;
            }
        if (pid3 == 3) {
            ay.Driver.Path = PathStyle.Erratic;
            ay.Driver.Pace = PaceStyle.Tactical;
            ay.Driver.Attack = AttackStyle.Passive;
            ay.Driver.ItemUse = ItemUseStyle.Never;
            }
        if (pid3 == 4) {
            ay.Driver.Path = PathStyle.Cautious;
            ay.Driver.Pace = PaceStyle.Aggressive;
            ay.Driver.Attack = AttackStyle.Attacker;
            ay.Driver.ItemUse = ItemUseStyle.Occasional;
            }
        if (pid3 == 5) {
            ay.Driver.Path = PathStyle.Cautious;
            ay.Driver.Pace = PaceStyle.Tactical;
            ay.Driver.Attack = AttackStyle.Passive;
            ay.Driver.ItemUse = ItemUseStyle.Late;
            }
        if (pid3 == 6) {
            ay.Driver.Path = PathStyle.Cautious;
            ay.Driver.Pace = PaceStyle.Steady;
            ay.Driver.Attack = AttackStyle.Passive;
            ay.Driver.ItemUse = ItemUseStyle.Never;
            }
        if (pid3 == 7) {
            ay.Driver.Path = PathStyle.Follower;
            ay.Driver.Pace = PaceStyle.Tactical;
            ay.Driver.Attack = AttackStyle.Passive;
            ay.Driver.ItemUse = ItemUseStyle.Occasional;
            }
        if (pid3 == 8) {
            ay.Driver.Path = PathStyle.Follower;
            ay.Driver.Pace = PaceStyle.Steady;
            ay.Driver.Attack = AttackStyle.Evasive;
            ay.Driver.ItemUse = ItemUseStyle.Rare;
            }
        if (pid3 == 9) {
            ay.Driver.Path = PathStyle.Planner; 
            ay.Driver.Pace = PaceStyle.Shadow;
            ay.Driver.Attack = AttackStyle.Attacker;
            ay.Driver.ItemUse = ItemUseStyle.Occasional; 
            }
        if (pid3 == 10) {
            ay.Driver.Path = PathStyle.Planner;
            ay.Driver.Pace = PaceStyle.Aggressive;
            ay.Driver.Attack = AttackStyle.Rusher;
            ay.Driver.ItemUse = ItemUseStyle.Late;
        }

            // Ids start at 1 (Count + 1). PlaceInSlot uses that id as the grid sequence number, so
            // the spawn order fixes the grid slot.
            PlaceInSlot(mpd, pid, pz3, cc);
            ay.ItemCosts= new int[4];
            ay.ItemCounts =new int[4]; acp = 0;
            ay.ItemCosts[0]=2; ay.ItemCosts[1]=3; ay.ItemCosts[2]=4; ay.ItemCosts[3]=5;
            // pid2 is a budget. Each pick adds its slot index plus 2, matching the costs 2 to 5 in
            // awq. The loop stops once the total passes pid2, and the pick that crossed it is
            // kept. For example, with a budget of 5, picks 1 and then 2 reach 7, and both are
            // kept.
            for(pz=0;pz<pid2;pz++)
            {
                pz2= KeyMap.Random(4);
                ay.ItemCounts[pz2]++;
                acp += pz2; acp += 2;
                if(acp>pid2){break;}
            }

            Vehicles.Add(ay);

        return ay;
    }

        public void AssignColumn(Route ay, int mp) { ay.GetState().Position.Across = mp * Dimensions.Unit; ay.GetState().TargetBand = mp; }

    //Fix lanes for car positions
    public void RelayoutAll()
    {
        int mpd = Track.GetBandCount(CurrentVehicleState().GetPosition().Segment);
        foreach (Route ay in Vehicles)
        {
            PlaceInSlot(mpd, Vehicles.Count, ay.GetId(), ay.GetState());
        }
    }

    //Starting grid slot for a car by its sequence number
    public void PlaceInSlot(int bands, int total, int seq, Status cc)
    {
        int row = 0;
        // With 3 bands the column cycles 1, 2, 3 by id modulo 3. Band counts other than 3 or 5
        // keep the old column and use row 0.
        if (bands == 3)
        {
            if (seq % 3 == 0) { cc.TargetBand = 1; }
            if (seq % 3 == 1) { cc.TargetBand = 2; }
            if (seq % 3 == 2) { cc.TargetBand = 3; }
        }
        if (bands == 5)
        {
            if (seq % 3 == 0) { cc.TargetBand = 4; }
            if (seq % 3 == 1) { cc.TargetBand = 2; }
            if (seq % 3 == 2) { cc.TargetBand = 0; }
            // Rows fill from the back. For example, with 8 cars, ids 1 to 3 go to row 3, ids 4 to
            // 6 to row 2, and the rest to row 0. Id 5 has remainder 2, so it lands in column 0,
            // row 2.
            if (total < 4) { row = 0; }
            else if (total < 7) { if (seq < 4) { row = 2; } else { row = 0; } }
            else if (total < 10) { if (seq < 4) { row = 3; } else if (seq < 7) { row = 2; } else { row = 0; } }
            else if (seq < 4) { row = 3; }
            else if (seq < 7) { row = 2; }
            else if (seq < 10) { row = 1; }
            else { row = 0; }
        }
        cc.Position.Segment = 0;
        // Lateral position is centred in the column: column times Unit plus half a Unit.
        cc.Position.Across = cc.TargetBand * Dimensions.Unit + Dimensions.Unit / 2;
        cc.Position.Along = row * Dimensions.Unit;
    }

    public int SelectVehicle(int pid)
    {
        Route ay = VehicleAt(pid);
        Status cc = ay.State;
        // Marks the car as human controlled and remembers its id for CurrentVehicle.
        ay.ControlMode = 1;
        cc.Controller = ControllerKind.Human;
        cc.SecondController = ControllerKind.Human;
        cc.ThirdController = ControllerKind.All;
        selectedVehicleId = ay.GetId();
        return cc.Id;
    }

    public void MoveVehicle(Route ay, int row, int lane, int column, int band)
    {
        Status cc = ay.State;
        // A car under codes Six, Two or Thirteen only runs axu and does not move.
        if (cc.HasEffect(CodeValues.Held) || cc.HasEffect(CodeValues.Warp) || cc.HasEffect(CodeValues.Guard)) { ay.HoldPosition(); return; }
        if (cc.Fuel < 1) { return; }
        if (cc.Durability < 1) { return; }
        // Changing column uses one unit of the bkr reserve, except while the car is flagged as
        // blocked side by side (bjl).
        if (cc.Position.Along != column && !cc.InSlipstream) { cc.Fuel--; }
        ay.SavePosition();
        cc.Laps = band;
        cc.Position.Segment = row;
        cc.Position.Along = column;
        if (!cc.LateralLocked) { cc.Position.Across = lane; }
        // Lateral position is clamped so the car's centre stays half a Unit inside both edges of
        // the Medium width.
        if (cc.Position.Across < Dimensions.Unit / 2) { cc.Position.Across = Dimensions.Unit / 2; }
        if (cc.Position.Across > Dimensions.Medium - Dimensions.Unit / 2) { cc.Position.Across = Dimensions.Medium - Dimensions.Unit / 2; }
        // After finishing, the car keeps moving for 10 more steps. On the 11th it is marked
        // retired (bjp), which moves it to the shared last place in SortBy.
        if (cc.Finished && !cc.Parked)
        {
            cc.MovesSinceFinish++;
            if (cc.MovesSinceFinish > 10) { cc.Parked = true; }
        }
        cc.MoveCountdown--;
        if (cc.Position.GetLane() != cc.PreviousPosition.GetLane()) { cc.LastBand = cc.Position.GetLane(); }
    }

    public int CountActive()
    {
        int pz;
        int pab = 0;
        // With both lists empty, every car counts as active. Otherwise only pending cars with both
        // ayb and ayd positive are counted.
        if (PendingVehicles.Count == 0 && ReserveVehicles.Count == 0) { return Vehicles.Count; }
        for (pz = 0; pz < PendingVehicles.Count; pz++)
        {
            Route ay = PendingVehicles[pz];
            if (ay.GetFuel() > 0 && ay.GetDurability() > 0) { pab++; }
        }
        return pab;
    }

    public void MarkFinished(Route ay)
    {
        Status cc = ay.GetState();
        // The guard keeps the first finishing place. A car's own earlier finish never counts
        // against it.
        if (cc.Finished) { return; }
        // Place is 1 plus the number of other cars already finished. For example, two cars already
        // home gives place 3.
        int place = 1;
        foreach (Route di in Vehicles)
        {
            if (di.GetId() != ay.GetId() && di.State.Finished) { place++; }
        }
        cc.Finished = true;
        cc.FinishPlace = place;
        if (cc.FinishTime == 0) { cc.FinishTime = AppSettings.Clock.Now(); }
    }

    public Direction KindForCode(int pid)
    {
        // Codes outside 2 to 10 fall back to Straight.
        Direction dv = Direction.Silver;
        if (pid == 2) { dv = Direction.Black; }
        if (pid == 3) { dv = Direction.Silver; }
        if (pid == 4) { dv = Direction.Silver; }
        if (pid == 5) { dv = Direction.White; }
        if (pid == 6) { dv = Direction.White; }
        if (pid == 7) { dv = Direction.Purple; }
        if (pid == 8) { dv = Direction.Red; }
        if (pid == 9) { dv = Direction.Yellow; }
        if (pid == 10) { dv = Direction.Blue; }
        return dv;
    }

    public Direction RandomKind()
    {
        Direction dv = Direction.Silver;
        int pid = KeyMap.Random(7);
        // Values above 6 are clamped to 6, which maps to Back.
        if (pid > 6) { pid = 6; }
        if (pid == 0) { dv = Direction.Black; }
        if (pid == 1) { dv = Direction.Silver; }
        if (pid == 2) { dv = Direction.White; }
        if (pid == 3) { dv = Direction.Purple; }
        if (pid == 4) { dv = Direction.Red; }
        if (pid == 5) { dv = Direction.Yellow; }
        if (pid == 6) { dv = Direction.Blue; }
        return dv;
    }

    public void ResetAll() { ResetMatching(null); }
    public void ResetMatching(Route ay)
    {
        foreach (Route di in Vehicles)
        {
            if (ay == null || di.GetId() == ay.GetId()) { di.ClearRequests(); di.ClearSideInput(); }
        }
    }
    public void ReleaseMatching(Route ay)
    {
        foreach (Route di in Vehicles)
        {
            if (ay == null || di.GetId() == ay.GetId()) { di.ClearRequests(); }
        }
    }

    //Return the car from a lane at given position
    public Route FindCollider(Route mp, Location pl)
    {
        foreach (Route ay in Vehicles)
        {
            if (ay.GetId() != mp.GetId() && ay.IsNear(pl))
            { return ay; }
        }
        return null;
    }

    public int ScanForBlocker(Route mp, int dir, int dist)
    {
        Status cc = mp.State; Status cc2;
        foreach (Route ay in Vehicles)
        {
            cc2 = ay.State;
            // Only cars on the same band (GetRow) are considered. The first car in list order within
            // dist is returned, and it need not be the nearest. A negative difference also passes,
            // so a car on the opposite side matches too.
            if (mp.GetId() != cc2.Id && cc.Position.GetLane() == cc2.Position.GetLane())
            {
                int df = 0;
                if (dir == 1)
                {
                    df = cc2.Position.Across - cc.Position.Across;
                }
                else
                {
                    df = cc.Position.Across - cc2.Position.Across;
                }
                if (df <= dist)
                {
                    // Returns the car's bio number, or -1 when no car matches.
                    return cc2.Id;
                }
            }
        }
        return -1;
    }

    /// <summary>
    /// Pass 0 rebuilds SortedVehicles with every car. Pass 1 then assigns places and rebuilds
    /// PendingVehicles.
    /// </summary>
    public void SortAll() { SortBy(0); SortBy(1); }
    public void SortBy(int pid)
    {
        int pz;
        List<Page> xss = new List<Page>();
        for (pz = 0; pz < Vehicles.Count; pz++)
        {
            // Pass 1 leaves finished cars out of the list being sorted, so they keep the place
            // they already hold.
            if (pid != 1 || !IsFinished(Vehicles[pz]))
            {
                Page model1 = new Page();
                // Sort key is progress times 100 plus column. For example, progress 87 at column
                // 12 gives 8712. Columns of 100 or more would spill into the next progress step.
                model1.SortKey = LaneOrderOf(Vehicles[pz]) * 100 + Vehicles[pz].GetPosition().Along;
                model1.VehicleIndex = pz;
                xss.Add(model1);
            }
        }
        ListSorter yy = new ListSorter(); xss = yy.SortDescending(xss);
        if (pid == 1)
        {
            int pz3 = 0;
            for (pz = 0; pz < Vehicles.Count; pz++)
            {
                Route cc = Vehicles[pz];
                if (IsFinished(cc))
                {
                    pz3++;
                    cc.State.SetStanding(cc.GetFinishPlace());
                }
            }
            PendingVehicles.Clear();

            // Running cars are numbered after the finished cars. With 2 finished, the leading
            // running car gets place 3.
            int gl = pz3;
            for (pz = 0; pz < xss.Count; pz++)
            {
                Route cc = VehicleAt(xss[pz].VehicleIndex);
                cc.GetState().PreparePlace();
                if (IsFinished(cc) || (!cc.GetState().Parked && cc.GetState().Durability>=1))
                {
                    gl++;
                    cc.State.SetPlace(gl);
                    cc.State.SetStanding(gl);
                    PendingVehicles.Add(cc);
                }
            }
            // Every stalled or wrecked car (bjp set or bkt below 1) shares the one place after the
            // last running car, rather than getting a place each.
            gl++;
            for (pz = 0; pz < xss.Count; pz++)
            {
                Route cc = VehicleAt(xss[pz].VehicleIndex);
                if (!IsFinished(cc))
                {
                    if (cc.GetState().Parked || cc.GetState().Durability<1) { 
                    cc.State.SetPlace(gl);
                    cc.State.SetStanding(gl);
                    PendingVehicles.Add(cc);
                    }
                }
            }
            return;
        }
        SortedVehicles.Clear();
        for (pz = 0; pz < xss.Count; pz++) { SortedVehicles.Add(VehicleAt(xss[pz].VehicleIndex)); }
    }
    public bool AllReady() { for (int pz = 0; pz < Vehicles.Count; pz++) { if (Vehicles[pz].GetFinishPlace() < 1) { return false; } }  return true; }
    /// <summary>
    /// Picks the eligible car with the lowest cja. Returns null if that car's axw is below mp.Column.
    /// </summary>
    public Route FindFrontRunner(Location mp) { int pz; Route cc = null; for (pz = 0; pz < Vehicles.Count; pz++) { Route car = Vehicles[pz]; if (!car.GetState().HasEffect(CodeValues.Guard) && !car.IsOut()) { if (cc == null) { cc = car; } else { if (car.GetPlace() < cc.GetPlace()) { cc = car; } } } }
        if (cc == null) { return cc; } if (cc.GetSegment() < mp.Segment) { cc = null; } return cc; }
    public Route FindByPlace(int pid) { for (int pz = 0; pz < Vehicles.Count; pz++)
        { if (Vehicles[pz].GetPlace() == pid) { return Vehicles[pz]; }  } return null; }
    public Route FindByRank(int pid) { for (int pz = 0; pz < Vehicles.Count; pz++)
        { if (Vehicles[pz].GetStanding() == pid) { return Vehicles[pz]; }  }  return null; }
    /// <summary>
    /// Band offset starts at band 1, so band 1 adds nothing.
    /// </summary>
    public int ScreenXOf(Route ay) { int rsp = Track.GetSegmentLength() * (ay.GetState().Laps - 1); int finalpos = ay.GetPosition().Segment + rsp;  return finalpos; }
    public int ScreenXEndOf(Route ay) { int rsp = Track.GetSegmentLength() * (ay.GetState().Laps - 1); int finalpos = ay.GetPreviousPosition().Segment + rsp;  return finalpos; }
    public void RefreshBounds() { for (int pid = 0; pid < Vehicles.Count; pid++) { Vehicles[pid].State.ClearPlaceChange(); }
    }
    /// <summary>
    /// Level when the two differences are equal. Otherwise the result depends on the shortest spans
    /// between the screen ends and starts.
    /// </summary>
    public RelationKind RelativeMotion(Route ay, Route pg) { RelationKind ft = RelationKind.None; int pxn = PixelPosition(ay) - PixelPosition(pg); int pyn = LaneOrderOf(ay) - LaneOrderOf(pg);
    int pxn2 = Track.GetShortestSpan(ScreenXEndOf(ay), ScreenXEndOf(pg));
    int pyn2 = Track.GetShortestSpan(ScreenXOf(ay), ScreenXOf(pg));
        if (pxn2 > pyn2) { ft = RelationKind.Diverging; } if (pxn2 < pyn2) { ft = RelationKind.Converging; } if (pxn == pyn) { ft = RelationKind.Level; }
        return ft; 
    }
    public RelationKind ProgressOrder(Route ay, Route pg) { RelationKind ft = RelationKind.None; int pxn = PixelPosition(ay) - PixelPosition(pg); int pyn = LaneOrderOf(ay) - LaneOrderOf(pg);
        // Compares the gap from PixelPosition (bld row) with the gap from LaneOrderOf (blc row).
        if (pxn > pyn) { ft = RelationKind.Diverging; } if (pxn < pyn) { ft = RelationKind.Converging; } if (pxn == pyn) { ft = RelationKind.Level; }
        return ft; 
    }
    public RelationKind ClassifyPair(Route ka, Route kn, Route kb)
    {
        RelationKind ft = RelationKind.None;
        if (kn != null)
        {
            int gap = LaneOrderOf(kn) - LaneOrderOf(ka);
            // A gap of exactly 2 ahead, or 2 to 3 behind, leaves the result as None.
            if (gap > 2) { ft = RelationKind.FrontFar; }
            if (gap < 2) { ft = RelationKind.FrontClose; }
        }
        else if (kb != null)
        {
            int ac = LaneOrderOf(ka) - LaneOrderOf(kb);
            if (ac > 3) { ft = RelationKind.BehindFar; }
            if (ac < 2) { ft = RelationKind.BehindClose; }
        }
        return ft;
    }
    //Update race course overview
    public void RecomputeLinks()
    {
        RefreshBounds(); for (int pid = 0; pid < Vehicles.Count; pid++) { for (int pz = 0; pz < Vehicles.Count; pz++) { 
        if (pid != pz) { 
                    Route ka = Vehicles[pid]; Route ka2 = Vehicles[pz];
                    if (!ka.IsOutOfRace() && !ka2.IsOutOfRace()) {
                        ka.State.GapTrendAhead=RelationKind.None; ka.State.GapTrendBehind=RelationKind.None;
                       
                        Route kn2 = FindByPlace(ka.State.Place - 1);
                        Route kb2 = FindByPlace(ka.State.Place + 1);

                        ka.CarAhead = kn2;
                        ka.CarBehind = kb2;

                        if (kn2 != null) { ka.State.GapTrendAhead = ProgressOrder(ka, kn2); }
                        if (kb2 != null) { ka.State.GapTrendBehind = ProgressOrder(ka, kb2); }

                        ka.State.GapClass = ClassifyPair(ka, kn2, kb2);
                         // Gained when the place number dropped since the last update, and Lost
                         // when it rose. bju stores the place for the next comparison.
                         if(ka.State.Place< ka.State.PreviousPlace){ka.State.PlaceChange=RelationKind.Gained;}
                        if (ka.State.Place > ka.State.PreviousPlace) { ka.State.PlaceChange = RelationKind.Lost; }
                         ka.State.PreviousPlace = ka.State.Place;
                    }
} } }
        Route cars1, cars2, cars3;
        cars1 = FindByRank(1);
        cars2 = FindByRank(2);
        cars3 = FindByRank(3);
        int pxn=0; int pyn=0;
        if (cars2 != null && cars1!=null) { pxn = LaneOrderOf(cars1) - LaneOrderOf(cars2);
            
            if (cars3 != null) { pyn = LaneOrderOf(cars2) - LaneOrderOf(cars3);
            }
        }
        // LeaderAway when first leads second by more than 2. Otherwise SecondAway when second
        // leads third by more than 2. Otherwise Pack.
        Pattern = TrackPattern.None;
            if (pxn>2) { Pattern = TrackPattern.LeaderAway;
         return;
            }
            if (pyn > 2) { Pattern = TrackPattern.SecondAway;
                return; 
            }
       
        Pattern = TrackPattern.Pack;
        }

    public bool SharesCell(Route ka, Route kn)
    {
        if (ka.GetId() == kn.GetId()) { return true; }
        Status cc = ka.GetState(); Status cc2 = kn.GetState();
        // True for the same car, or when the other car is exactly one row ahead.
        if (cc2.Position.Segment - cc.Position.Segment < 2 && cc2.Position.Segment - cc.Position.Segment > 0) { return true; }
        return false;
    }

    public int CompareToLeader(Location mp)
    {
        // Result is relative to the selected car: -1 when mp is on a lower band, 1 when higher, 0
        // when level.
        int base_y = CurrentVehicle().State.Position.GetLane();
        int pz = mp.GetLane();
        int pres = base_y - pz;
        if (pres > 0) { return -1; }
        if (pres < 0) { return 1; }
        return 0;
    }

    public int TryApplyAction(Route ay, int cr)
    {
        // Returns -1 under codes Six or Two, and 0 when the slot's xt refuses. Otherwise it marks
        // the action pending (aws).
        if (ay.GetState().HasEffect(CodeValues.Held) == true) { return -1; }
        if (ay.GetState().HasEffect(CodeValues.Warp) == true) { return -1; }
        Route ka = ay;
        int pz = cr;
        if (!ka.ItemSlots[pz].TrySelect()) { return 0; }
        ka.ItemRequested = true;
           return 1;
    }
    public int TryAction(Route ay, DriverItemKind mp)
    {
        Route ka = ay;
        int pz = ka.FindDriverItemSlot(mp);
        if (pz < 0) { return -1; }
            return TryApplyAction(ka, pz);
    }
    public int CountAheadOf(Route ay, int mp)
    {
        int pz;
        int pab = 0;
        for (pz = 0; pz < Vehicles.Count; pz++)
        {
            Route kn = Vehicles[pz];
            if (Track.MeasureSignedDistance(ay, kn) <= mp) { pab++; }
        }
        return pab;
    }
    public int FindActionSlot(Route ay, DriverItemKind mp)
    {
        for (int pz = 0; pz < 4; pz++)
        {
            PendingAction c = ay.ItemSlots[pz];
            // A slot is usable only if it holds this action, has count above 0, and xq is not set.
            if (c.DriverItem == mp && c.Count>0 && c.Spent == false) { return pz; }
        }
        return -1;
}
    //Probe how many cars are left/right near each car, used as a gap fix
    public void LinkBlockers()
    {
        for (int pz = 0; pz < Vehicles.Count; pz++)
        {
            Route ka = Vehicles[pz];
            Status cc = ka.State;
            if (cc.Parked) { continue; }
            bool filtered = false;
            cc.InSlipstream = false;
            for (int pid = 0; pid < Vehicles.Count; pid++) {
                if (pid != pz && filtered == false)
                {
                    Status cc2 = Vehicles[pid].State;
                    if (!cc2.Parked && ka.SharesBand(cc2))
                    {
                        // Once a side-by-side partner is found, the remaining cars are not
                        // checked, unless code Five on either car cleared the flag.
                        if (CheckSideBySide(cc2, cc, 10) == 1) { filtered = true; }
                        if (cc2.HasEffect(CodeValues.Ghost) || cc.HasEffect(CodeValues.Ghost)) { filtered = false; }
                        ka.State.InSlipstream = filtered; if (filtered) { ka.SlipstreamLeader = Vehicles[pid]; }
                    }
                }
            }
        }
    }
    
    private int CheckSideBySide(Status kn, Status ac, int pxn)
    {
        int po = kn.Position.Segment; int pm = ac.Position.Segment;
        // In multi-band mode, a car whose row is lower than ours is treated as one lap ahead by
        // adding the segment count.
        if (Track.ViewMode > 1 && pm > po) { po += Track.GetSegmentCount(); }
        if (po == pm)
        {
            if (kn.Position.Along < ac.Position.Along) { return -1; }
            // On the same row, the other car counts as alongside only when it is more than 10
            // columns ahead.
            if (kn.Position.Along - 10 > ac.Position.Along) { return 1; }
            return -1;
        }
        if (po - pm <= pxn && po - pm > 0)
        {
            return 1;
        }
        return -1;
    }


    public Route CurrentLineup(){ 
        return SortedVehicles[lineupCursor-1];    
    }

    //NO LOOP - for update only and obtaining subsequent cars
     public Route AdvanceLineup() { lineupCursor++;
         if (lineupCursor > SortedVehicles.Count) { lineupCursor = 0;
             return null;    
        }   
        return SortedVehicles[lineupCursor-1];
    }

     public bool IsBlocked(Route kn)
     {
         if (kn.GetState().InSlipstream)
         {
             return true;
         }
         return false;
     }

     public int ChooseStep(Route ay) {
         Route pxn = ay;
        int move = 1;

         DriverProfile da = pxn.Driver;
         Status cc = pxn.State;
         Status cc2 = null;
         if (cc.WatchedCarIndex> -1)
         {
             cc2 = Vehicles[cc.WatchedCarIndex].State;
         }
        // The base step is a random value plus 2. Personality then overrides it: Aggressive 5,
        // Tactical 5 (2 when in first place), Steady 2, and Shadow 1 while its tracked car bjy is
        // placed behind it.
        move = KeyMap.Random(4)+2;
        if (da.Pace == PaceStyle.Aggressive) { move= 5; }
        if (da.Pace == PaceStyle.Tactical) { move = 5; if (cc.Place == 1) { move = 2; } }
        if (da.Pace == PaceStyle.Steady) { move = 2; }
        if (da.Pace == PaceStyle.Shadow) { if (cc2 != null) { if (cc2.Place > cc.Place) { move = 1; } } }
        return pxn.SetStep(move);
     }
     public MoveResult ScanAhead(Route kn)
     {
         Route pxn = kn;
         int pz, pt;
         Status cc = pxn.State;
         MoveResult pab = MoveResult.None;
         pt = pxn.GetStep();
         int pg = cc.Position.Across;
         int pks = cc.Position.Along;
         Side wepdata;
         wepdata = pxn.State.SideInput;
         bool filtered = false;
         Cell[,] matrix = Track.GetCellGrid(cc.Position.Segment);
         // A pending sideways input is dropped when bjh is below 1.
         if (wepdata != Side.None && pxn.State.SteeringGate < 1) { wepdata = Side.None; }
                
             for (pz = 0; pz < pt; pz++)
             {
                 pks++;
                 // Looks pt cells ahead in the car's lane. The path counts as blocked at the grid
                 // edge (Large) or at a Blocked cell. Each Hazard cell passed calls cjd(1).
                 if (pks >= Dimensions.Large) { filtered = true; } else {  if (matrix[pg, pks].State==CellState.Blocked) { filtered = true; } if (matrix[pg, pks].State==CellState.Hazard) { pxn.AddHandling(1); }   } 
                 if (filtered == true)
                 {
                    break;
                }
             }
            if (filtered == true) { pab = MoveResult.Stopped; } 
           //Calc Final DX
             pxn.State.SideInput = wepdata;
             // The car advances pt single steps. Forced means one of those steps ended the race
             // for it.
             for (pz = 0; pz < pt; pz++)
             {
                 if (StepVehicle(pxn, 1, pt, pxn.State.SideInput) == true) { pab = MoveResult.Finished; }
             }
             return pab;
     }

     public bool TryMoveFlag(Route kn, int cr, int pxn, int pa)
     {
         Side wepdata = Side.None;
         if (pa < 0) { wepdata =  Side.Left; }
         if (pa > 0) { wepdata =  Side.Right; }
         return StepVehicle(kn, cr, pxn, wepdata);
     }
     public bool StepVehicle(Route kn, int cr, int pxn, Side wepdata)
     {
         Status cc = kn.GetState();
         SegmentInfo wda3;
         InputKind srr3;
         Side srr2;
         InputKind srr;
         int row = cc.Position.Segment;
         int lane = 0;
         int column = cc.Position.Along + cr;
         int band = cc.Laps;
         srr = InputKind.Straight;
         kn.State.Position.GetLane();
         wda3 = Track.GetSegmentData(row);
         int xm = Track.GetBandCount(row);
         srr2 = Side.None;
         // A Drain tile takes 1 from bks on every step unless code Five is set.
         if (!cc.HasEffect(CodeValues.Ghost) && wda3.Tile == Session.Sand) { kn.State.Energy -= 1; }
         //Exchange then we are on a road workzone, not intersection
         if (cc.Position.Segment != cc.PreviousPosition.Segment)
         {
             srr3 = Track.GetSegmentState(cc.Position.Segment);
             InputKind last = Track.GetSegmentState(cc.PreviousPosition.Segment);
             if (srr3 != InputKind.Straight)
             {
                 if (last == InputKind.Straight)
                 {
                     if (srr3 == InputKind.Right) { srr2 = Side.Left; }
                     if (srr3 == InputKind.Left) { srr2 = Side.Right; }
                 }
                 else
                 {
                     if (srr3 == InputKind.Right) { srr2 = Side.Left; }
                     if (srr3 == InputKind.Left) { srr2 = Side.Right; }
                 }
             }
         }
         //Override heap if force occured
         if (srr2 == Side.None)
         {
             // With no forced steering, a negative cjd(0) can snap the target column to the
             // current band, and player input is ignored.
             if (kn.AddHandling(0) < 0)
             {
                 if (KeyMap.Random(100) > 40)
                 {
                     kn.State.TargetBand = kn.State.Position.GetLane();
                 }
             }
             else if (wepdata != Side.None) {   srr = cc.MoveTargetBand(wepdata, xm); } 
         }
         else
        { 
            srr = cc.MoveTargetBand(srr2, xm); }
         
         if (wda3.Tile == Session.Mud && !cc.HasEffect(CodeValues.Ghost))
         {
             // On Drift tiles, every 10 steps the target column shifts one either way at random,
             // clamped to 0 to 4.
             if (cc.MudCountdown <= 0)
             {
                 cc.MudCountdown = 10;
                 if (KeyMap.Random(100) > 50) {cc.TargetBand++;} else { cc.TargetBand--; }
                   if(cc.TargetBand<0) { cc.TargetBand=0; }
                   if (cc.TargetBand > 4) { cc.TargetBand = 4; }   
             }
             cc.MudCountdown--;
         }
         else
         {
             cc.MudCountdown = 0;
         }
         // The lane moves at most 1 toward the centre of the target column per step. For example,
         // with a Unit of 10 and target column 2, the target is 25.
         int target = cc.TargetBand * Dimensions.Unit + (Dimensions.Unit / 2);
         if (cc.Position.Across == target) { lane = cc.Position.Across; }
         else
         if (cc.Position.Across < target)
         {
             lane = cc.Position.Across + 1;
         }
         else
         {
             lane = cc.Position.Across - 1;
         }

         //High speed turbulence at high speeds
         if (!cc.HasEffect(CodeValues.Ghost))
         {
             if (wda3.Tile == Session.Water)
             {
                 // On Turbulent tiles, the last sideways input (bjj) keeps pushing the car one
                 // lane per step even without new input.
                 if (cc.SideInput == Side.Right) { cc.LatchedSide = Side.Right; }
                 if (cc.SideInput == Side.Left) { cc.LatchedSide = Side.Left; }
                 if (cc.LatchedSide == Side.Right)
                 {
                     lane = cc.Position.Across + 1;

                 }
                 if (cc.LatchedSide == Side.Left)
                 {
                     lane = cc.Position.Across - 1;
                 }
                 if (lane < 0) { lane = 0; }
                 if (lane >= Dimensions.Medium) { lane = Dimensions.Medium; }

             }
             else if (wda3.Tile != Session.Mud)
             {
                 if (wda3.Tile == Session.Spring)
                 {
                     // Breakdown tiles set bkv when the random draw is above 97.
                     if (KeyMap.Random(100) > 97)
                     {
                         cc.SpinRequest = true;
                     }
                 }
                 else
                 {
                     if (cc.SideInput == Side.None) { cc.LatchedSide = Side.None; }
                     if (cc.SideInput == Side.Right) { cc.LatchedSide = Side.Right; }
                     if (cc.SideInput == Side.Left) { cc.LatchedSide = Side.Left; }
                 }
             }
         }
         // Steering against the tile's curve costs an extra column of advance.
         if (wda3.Turn == InputKind.Left && cc.LatchedSide == Side.Right) { column++; }
         if (wda3.Turn == InputKind.Right && cc.LatchedSide == Side.Left) { column++; }

         int pxn2 = Track.AdvanceCellPosition(ref row, ref lane, ref column, ref band);
         // The sign returned by AdvanceCellPosition records a wall contact. That later sets bku to
         // 2 or 3, and either value costs 1 bkt.
         if (pxn2 < 0) { srr = InputKind.Left; }
         if (pxn2 > 0) { srr = InputKind.Right; }

         MoveVehicle(kn, row, lane, column, band);
         // bja counts consecutive steps without sideways input, and bjb counts steps with it. Each
         // resets the other.
         if (wepdata != Side.None)
         {
             kn.State.StepsWithoutSteering = 0;
             kn.State.StepsWithSteering+=1;

         }
         else
         {
             kn.State.StepsWithoutSteering += 1;
             kn.State.StepsWithSteering = 0;
         }
         kn.State.WallContact = 0;
         if (srr == InputKind.Right) { kn.State.WallContact = 2; }
         if (srr == InputKind.Left) { kn.State.WallContact = 3; }

         if (kn.State.WallContact > 1) { kn.State.Durability -= 1; } //Damage Done!
         if (kn.State.WallContact > 0) {
             cc.LatchedSide = Side.None;
         } 

         // The car finishes when its band reaches ViewMode (only when ViewMode is positive) or
         // when it is on a Finish tile. bji is left as set on that step.
         if ((Track.ViewMode > 0 && band >= Track.ViewMode) || wda3.Tile == Session.Goal)
         {
             MarkFinished(kn);
              
             return true;
         }
         cc.SideInput = Side.None;
         return false; 
     }
     //AI steering and item use for one car
     public bool DecideAction(Route ay)
     {
         Status cc;
         Route pxn = ay;
         DriverProfile da = pxn.Driver;
            cc = pxn.State;
         
         int pz;
         InputKind steer;
         
         bool forward = false;
        int choice = KeyMap.Random(100);

         bool useItems;
         bool crowded;
         bool lowReserve;
         int wap;
         int lane;
         int volatile1;
         ZoneKind zone;
         Route ig;
         InputKind vbk;
         Route caro;
         Route target;
         int wda, wda2b;
         int wap4 = Track.GetRowCount(cc.GetPosition().Segment);
         Session wda2 = Track.GetSegmentTile(cc.Position.Segment);

         ChooseStep(pxn);
         // snk is the middle column index: rows divided by Unit, halved.
         int snk = wap4 / Dimensions.Unit / 2;
         Track.GetSegmentInfo(cc.Position.Segment);
         Track.GetSegmentInfo(cc.Position.Segment + 1);
        
         // wap is this car's place minus the reserve count. It indexes PendingVehicles as wap - 1.
         wap = cc.Place - ReserveVehicles.Count;
         cc.SideInput = Side.None;

         if (cc.CanDecide() == false) { return false; }
         steer = InputKind.Straight;

         if (da.Path == PathStyle.Planner) { steer = Track.GetSegmentState (cc.Position.Segment);
             if (steer == InputKind.Straight) { steer = Track.GetLookaheadState(cc.Position.Segment, 2); } }
         if (da.Path == PathStyle.Follower) { steer = Track.GetSegmentState(cc.Position.Segment);
             if (steer == InputKind.Straight) { steer = Track.GetLookaheadState(cc.Position.Segment, 1); } }
         if (da.Path == PathStyle.Cautious) { if (choice < 30) {
                 if (cc.GetPosition().GetLane() < snk) { steer = InputKind.Right; }
                    if(cc.GetPosition().GetLane() > snk) { steer = InputKind.Left; }
             }
             else { steer = Track.GetLookaheadState(cc.Position.Segment, 1); }
             
         }
 if (da.Path == PathStyle.Erratic) { if (choice < 30)
    {
        steer = InputKind.Right;
    }
    if (choice > 70) { steer = InputKind.Left; }
 }
//Attack Ahead!
if (da.Attack == AttackStyle.Attacker) {
            ig = pxn.CarAhead;
    if (ig != null) {
                if (pxn.GetState().TargetBand > ig.GetState().TargetBand) { steer = InputKind.Left; }
                if (pxn.GetState().TargetBand < ig.GetState().TargetBand) { steer = InputKind.Right; }
                if (pxn.GetState().TargetBand == ig.GetState().TargetBand) { forward = true; }
            }
 }
         if (da.Attack == AttackStyle.Rusher || da.Attack == AttackStyle.Evasive)
         {
            foreach (Route cc2 in Vehicles)
            {
                if (cc2 != pxn && cc2.GetSegment() == pxn.GetSegment() && cc.Position.Along > cc2.GetPosition().Along - 2 && cc.Position.Along < cc2.GetPosition().Along + 2)
                 {
                    vbk = ActionAtCell(pxn, cc2.GetPosition());
                    if (vbk != InputKind.Straight) { steer=vbk; }
                 }
            }
         }
//Rush ahead and keep left
        if (da.Attack == AttackStyle.Rusher && wap > 1)
        {
            caro = PendingVehicles[wap - 1];
            wda = pxn.GetBand();
            wda2b = caro.GetBand();
            if (LaneOrderOf(caro) - LaneOrderOf(pxn) < 3)
            {
                steer = InputKind.Left; 
                if (wda > snk) {
                    steer = InputKind.Left;
                }
                if (wda < snk) {
                    steer = InputKind.Right;
                }
            }
            else
            {
                steer = InputKind.Straight;
                 if (wda > wda2b)
                {
                    steer = InputKind.Left;
                }
                if (wda < wda2b)
                {
                    steer = InputKind.Right;
                }
            }
        }

         // Near the start (progress below 5), steering is forced straight.
         if (LaneOrderOf(ay) < 5) { steer = InputKind.Straight; }
        
        zone = Track.ClassifyPosition(cc);
        crowded = false;
         // Crowded means at least half the field is measured within 2 of this car by
         // MeasureSignedDistance.
         if (CountAheadOf(pxn, 2) >= Vehicles.Count / 2) { crowded = true; }
         caro = null;
         // caro is only set when the pending list is long enough to hold index wap - 1.
         if (wap > 1 && PendingVehicles.Count >= wap) { caro = PendingVehicles[wap - 1]; }
         if (Track.GetSegmentTile(ay.GetSegment()) != Session.Ice)
         {
             lane = -1;
             useItems = false;
             if (da.ItemUse == ItemUseStyle.Rare && choice > 98) { useItems = true; }
             if (da.ItemUse == ItemUseStyle.Occasional && choice > 96) { useItems = true; }
             // Late users fire only in the last quarter of the segments in single-band mode, for
             // example rows above 30 of 40, or only on the final band otherwise.
             if (da.ItemUse == ItemUseStyle.Late && choice > 90) { if (Track.ViewMode < 2) { if (cc.Position.Segment > Track.GetSegmentCount() / 4 * 3) { useItems = true; } } else { if (cc.Laps == Track.ViewMode) { useItems = true; } } }
             if (da.Limit == DriverLimit.NoItems) { useItems = false; }
             if (useItems)
             {
                 if (KeyMap.Random(10) > 7) { lane = 3; } else if (cc.Place == 1) { lane = 0; } else { lane = 2; }
                 TryApplyAction(ay, lane);

                 pz = FindActionSlot(ay, DriverItemKind.Boost);
                 if (pz > -1)
                 {
                     if (da.Pace == PaceStyle.Steady && zone == ZoneKind.Back) { TryApplyAction(ay, pz); }
                     if (da.Pace == PaceStyle.Aggressive && zone == ZoneKind.Middle) { TryApplyAction(ay, pz); }
                     if (da.Pace == PaceStyle.Tactical && cc.GapTrendAhead == RelationKind.FrontFar) { TryApplyAction(ay, pz); }
                     if (da.Pace == PaceStyle.Shadow && zone == ZoneKind.Back) { TryApplyAction(ay, pz); }
                 }
                 pz = FindActionSlot(ay, DriverItemKind.Block);
                 if (pz > -1 && (cc.GapTrendBehind == RelationKind.BehindClose || crowded)) { TryApplyAction(ay, pz); }
                 pz = FindActionSlot(ay, DriverItemKind.Oil);
                 if (pz > -1)
                 {
                     if (cc.GapTrendBehind == RelationKind.BehindClose || cc.GapTrendBehind == RelationKind.Diverging) { TryApplyAction(ay, pz); }
                 }
                 if (wap > 1)
                 {
                     target = PendingVehicles[wap - 1];
                     pz = FindActionSlot(ay, DriverItemKind.Bump);
                     if (pz > -1)
                     {
                         if (cc.GapTrendAhead == RelationKind.FrontClose || cc.GapTrendAhead == RelationKind.Level || cc.GapTrendAhead == RelationKind.Converging || cc.GapTrendAhead == RelationKind.Diverging) { TryApplyAction(ay, pz); }
                     }
                     pz = FindActionSlot(ay, DriverItemKind.Missile);
                     if (pz > -1 && target.GetBand() == pxn.GetBand())
                     {
                         if (cc.GapTrendAhead == RelationKind.FrontFar || cc.GapTrendAhead == RelationKind.Converging) { TryApplyAction(ay, pz); }
                     }
                 }
                 pz = FindActionSlot(ay, DriverItemKind.Patch);
                 if (pz > -1 && ay.GetState().Durability < 10) { TryApplyAction(ay, pz); }
                 pz = FindActionSlot(ay, DriverItemKind.Patch);
                 if (pz > -1 && (zone == ZoneKind.Back || crowded)) { TryApplyAction(ay, pz); }
                 pz = FindActionSlot(ay, DriverItemKind.Shield);
                 if (pz > -1)
                 {
                     if (crowded || cc.GapTrendAhead == RelationKind.FrontClose) { TryApplyAction(ay, pz); }
                 }
                 pz = FindActionSlot(ay, DriverItemKind.Armor);
                 if (pz > -1)
                 {
                     if (crowded || ay.GetState().Durability < 10) { TryApplyAction(ay, pz); }
                 }
                 pz = FindActionSlot(ay, DriverItemKind.Smoke);
                 if (pz > -1)
                 {
                     if (crowded || ay.GetState().Durability < 10) { TryApplyAction(ay, pz); }
                 }
                 pz = FindActionSlot(ay, DriverItemKind.Nitro);
                 if (pz > -1)
                 {
                     if (crowded || cc.GapTrendAhead == RelationKind.FrontClose || cc.GapTrendBehind == RelationKind.BehindClose) { TryApplyAction(ay, pz); }
                 }
                 pz = FindActionSlot(ay, DriverItemKind.Jump);
                 if (pz > -1)
                 {
                     if (zone == ZoneKind.Back || cc.GapTrendAhead == RelationKind.FrontClose || cc.GapTrendAhead == RelationKind.Level) { TryApplyAction(ay, pz); }
                 }
             }
             // Fuel and Repair checks run even when useItems is false, but never on NoActions
             // tiles.
             pz = FindActionSlot(ay, DriverItemKind.Fuel);
             if (pz > -1 && ay.GetState().Energy < 1) { TryApplyAction(ay, pz); }
             pz = FindActionSlot(ay, DriverItemKind.Repair);
             if (pz > -1 && ay.GetState().Durability < 1) { TryApplyAction(ay, pz); }
         }
        lowReserve = false;
        // The reserve counts as low when the remaining rows times 25 exceed bkr. For example, 10
        // rows left need 250. When low, forward is cancelled and the car follows the segment
        // state.
        if ((Track.GetSegmentCount() - cc.GetPosition().Segment) * 25 > cc.Fuel) { lowReserve = true; }
        if (!cc.InSlipstream)
        {
            if(da.Pace==PaceStyle.Aggressive && choice > 91){forward = true;}
            if(da.Pace==PaceStyle.Steady && cc.Laps==Track.ViewMode && choice > 91){forward = true;}
            if(da.Pace==PaceStyle.Tactical && choice > 95 && cc.GapTrendAhead==RelationKind.FrontFar){forward = true;}
            if (da.Pace == PaceStyle.Shadow && choice > 95 && cc.GapTrendAhead == RelationKind.FrontClose) { forward = true; }
        }
        //Overtake (arcade sys overtake)
        if (zone == ZoneKind.Back)
        {
            if (da.Pace == PaceStyle.Shadow || da.Pace == PaceStyle.Steady || da.Pace == PaceStyle.Tactical)
            {
                if (caro != null) { steer = ActionAtCell(pxn, caro.GetPosition()); }
                forward = true;
            }
        }
        if (!cc.InSlipstream && da.Attack == AttackStyle.Rusher)
                    {
                        forward = true;
                    }
        if (lowReserve) { forward = false; }
        volatile1 = pxn.GetState().TargetBand;
        if (steer == InputKind.Right) { volatile1 += 1; }
        if (steer == InputKind.Left) { volatile1 -= 1; }
        // If the column it would steer into is a Hazard, the car goes straight, or turns inward
        // when already on an edge column.
        if (Track.GetCellStateDefault(cc.Position.Segment, 0, volatile1)==CellState.Hazard) { steer = InputKind.Straight; if (pxn.GetState().GetPosition().GetLane() == 0) { steer = InputKind.Right; } if (pxn.GetState().GetPosition().GetLane() >= wap4 / Dimensions.Unit - 1) { steer = InputKind.Left; } }
if (wda2 == Session.Warp && !pxn.GetState().HasEffect(CodeValues.Ghost) && zone != ZoneKind.Back)
        {
            
            // On a pit lane outside contested zones, awu is set when damage, fuel or reserve is
            // low.
            if (pxn.GetState().Durability < 5 || pxn.GetState().Energy < 5 || pxn.GetState().Fuel<20 )
            {
                pxn.WarpRequested = true;
            }
           
        }

        // forward is applied before the final steering overrides. NoSteering is checked last, so
        // it always wins.
        if (forward) { ay.IncreaseStep(); }

        if (lowReserve) { steer = Track.GetSegmentState(cc.Position.Segment); }
        if (da.Limit == DriverLimit.NoSteering) { steer = InputKind.Straight; }
        if (steer == InputKind.Right) { pxn.State.SideInput = Side.Right; }
        if (steer == InputKind.Left) { pxn.State.SideInput = Side.Left; }
         return false; 
    }
    //Calc dx vect
    public InputKind ActionAtCell(Route ay, Location mp)
    {
        InputKind ft = InputKind.Straight;
        Location cc2 = ay.GetPosition();
        // Only reacts to a car on the same row within one lateral unit. It steers Left when our
        // lateral position is smaller.
        if (cc2.Segment == mp.Segment && cc2.Across > mp.Across - 2 && cc2.Across < mp.Across + 2)
        {
            if (cc2.Across < mp.Across) { ft = InputKind.Left; }
            if (cc2.Across > mp.Across) { ft = InputKind.Right; }
        }
        return ft;
    }
    public bool SnapToGrid(Route ay, Route by)
    {
        SegmentInfo me;
        Status cc = ay.GetState(); Status cc2 = by.GetState();
        Track.GetRowCount(cc2.GetPosition().Segment);
        int pxn = 0;
        if (cc.Position.Across < cc2.Position.Across) { pxn = Dimensions.Unit; }
        if (cc.Position.Across > cc2.Position.Across) { pxn = -Dimensions.Unit; }
        //Now calc it for cell types
        pxn = (cc2.Position.Across + pxn) / Dimensions.Unit * Dimensions.Unit + Dimensions.Unit / 2;
        pxn -= cc2.Position.Across;
        me = Track.GetStepSegment(cc2.Position, pxn, 0);
        cc2.Position.Across = me.X;
        cc2.Position.Along = me.Y;
        cc2.Position.Segment = me.Index;
        return true;
    }
    
    public Route FindOtherReady(Route ay)
    {
        foreach (Route cc in SortedVehicles)
        {
            if (cc.GetId() != ay.GetId() && !cc.IsFinished() && !cc.IsOut()) { return cc; }
        }
        return null;
    }

    public void AddToReserve(Route x)
    {
        // Ids are kept unique in the reserve list.
        foreach (Route cc in ReserveVehicles)
        {
            if (cc.GetId() == x.GetId()) { return; }
        }
           ReserveVehicles.Add(x);
        }

    public bool IsFinished(Route ay) { if (ay.GetState().Finished)
        {
            return true;
        }
        return false;
    }
    public bool IsOnSpecial(Route kn) { Location p = kn.GetState().GetPosition(); if (Track.GetCellGrid(p.Segment)[p.Across, p.Along].State == CellState.Hazard) { return true; } return false; }

    //Check if fewer than two cars are still racing - used to end race
    public bool FewActiveRemain() { int pid = 0;
        // The race can end once fewer than 2 cars are still running.
        foreach (Route ay in Vehicles){ if (!ay.IsParked() && !ay.IsDisabled() && !ay.IsFinished() && ay.GetFuel() >= 1 && ay.GetDurability() >= 1) { pid++; } }
            if (pid < 2) { return true; }
        return false; }
}
