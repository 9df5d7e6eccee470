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
    public TrafficSimulation() { Vehicles = new List<Route>(); SortedVehicles = new List<Route>(); PendingVehicles = new List<Route>(); ReserveVehicles = new List<Route>(); MainLane = new Lane(); LeftLane = new Lane(); LeftLane.atb = this; RightLane = new Lane(); RightLane.atb = this; MainLane.atb = this; Pattern = TrackPattern.None; }
    //Attach map
    public void AttachTrack(TrackBoard ap) { Track = ap; LeftLane.atc = Track; RightLane.atc = Track; MainLane.atc = Track; }
    //Get Current Selected Car
    public Route CurrentVehicle() { return FindVehicleById(selectedVehicleId); }
    public int RemainingCells() { return Track.ViewMode - CurrentVehicleState().bjn; }
    //Get player car stats 
    public Status CurrentVehicleState() { return FindVehicleById(selectedVehicleId).cii(); }
    public Direction CurrentVehicleDirection() { return VehicleDirectionAt(selectedVehicleId); }
    public Direction VehicleDirectionAt(int pid) { return FindVehicleById(pid).cil(); }
    public ItemRecord FirstStopPoint() { return StopPointAt(0); }
    public ItemRecord StopPointAt(int pid) { int y = Track.OffsetFromCursor(pid); return Track.GetSegment(y); }
    public int VehicleCount() { return Vehicles.Count; }
    public List<Route> VehicleList() { return Vehicles; }
    public List<Route> SortedVehicleList() { return SortedVehicles; }
    public Route VehicleAt(int pid) { return Vehicles[pid]; }
    //Get car by ID
    public Route ResolveVehicle(Route ay) { return FindVehicleById(ay.cix()); }
    public Route SortedVehicleAt(int pid) { return SortedVehicles[pid]; }
    public List<Route> GetPendingVehicles() { return PendingVehicles; }
    public List<Route> GetReserveVehicles() { return ReserveVehicles; }
    public Route ResolveSorted(Route ay) { return FindVehicleById(ay.cix()); }
    public Status StateAt(int pid) { return Vehicles[pid].awm; }
    //Get Car Type
    public df ShapeAt(int pid) { return Vehicles[pid].cij(); }
    //Get ID
    public int VehicleIdAt(int pid) { return Vehicles[pid].cix(); }
    //Get ID by car
    public int VehicleIdOf(Route ay) { return ay.cix(); }
    public Route FindVehicleById(int pid) { foreach (Route di in Vehicles) { if (di.cix() == pid) { return di; }  }
        return null; }
    /// <summary>
    /// Linear race progress: band times segment count plus current row. For example, band 2 with 40
    /// segments at row 7 gives 87. Gap and ordering checks compare these values.
    /// </summary>
    public int LaneOrderOf(Route ay) { return ay.cii().bjn * Track.GetSegmentCount() + ay.cii().blc.Column; }
    public int ComputeOffset(Location ay, int pid) { return pid * Track.GetSegmentCount() + ay.Column; }
    public int PixelPosition(Route ay) { return ay.cii().bjn * Track.GetSegmentCount() + ay.cii().bld.Column; }
    public void ApplyToAll(int pid) { foreach (Route di in Vehicles) { di.axk(pid);  } }
    public int PositionOfIndex(int pid) { Route ay = FindVehicleById(pid); return ay.cii().bjn * Track.GetSegmentCount() + ay.cii().blc.Column; }
    public Status StateAtIndex(int pid) { Route ay = FindVehicleById(pid); if (ay == null) { return null; }  return ay.awm;  }
    public int DistanceToEnd(Route ay) { return Track.ViewMode - ay.cii().bjn; }
    /// <summary>
    /// Uses segment length here, not segment count as in LaneOrderOf.
    /// </summary>
    public int PositionWithOffset(Route ay) { return ay.cii().bjn * Track.GetSegmentLength() + ay.cii().blc.Column; }
    public int RowStart(Route ay) { return ay.cii().bjn * Track.ViewMode; }
    public ft SpeedClass(int pid)
    {
        // Values outside 2 to 10 fall back to Class1.
        ft dv = ft.Class1;
        if (pid == 2) { dv = ft.Class2; }
        if (pid == 3) { dv = ft.Class3; }
        if (pid == 4) { dv = ft.Class4; }
        if (pid == 5) { dv = ft.Class5; }
        if (pid == 6) { dv = ft.Class6; }
        if (pid == 7) { dv = ft.Class7; }
        if (pid == 8) { dv = ft.Class8; }
        if (pid == 9) { dv = ft.Class9; }
        if (pid == 10) { dv = ft.Class10; }
        return dv;
    }
    public Route SpawnVehicle(int pid, int pid2, int pid3, string st, Direction mp)
    {
        Route ay = new Route();
        ay.axk(pid3, st);
        Status cc = ay.awm;
        int pz, pz2, pz3, acp;
        int mpd = Track.GetBandCount(cc.cnq().Column);
        ay.axd = Tempo;
        ay.axb = Track.GetSegmentLength();
        cc.bip = SpeedClass(cc.bio);
        cc.bkz = mp;
        cc.bla = mp;
        pz3 = Vehicles.Count + 1;
        cc.bin = pz3;
        cc.bir = pid3;
        // pid3 picks one of ten driving personalities. Any other value leaves awn as Route set it
        // up.
        if (pid3 == 1) {
            ay.awn.ajw = g.Cautious;
            ay.awn.ajx = bm.Normal;
            ay.awn.ajy = gq.Passive;
            ay.awn.ajz = am.Occasional;
            }
        if (pid3 == 2) {
            ay.awn.ajw = g.Erratic;
            ay.awn.ajx = bm.Normal;
            ay.awn.ajy = gq.Passive;
            ay.awn.ajz = am.Never;
            }
        if (pid3 == 3) {
            ay.awn.ajw = g.Erratic;
            ay.awn.ajx = bm.Tactical;
            ay.awn.ajy = gq.Passive;
            ay.awn.ajz = am.Never;
            }
        if (pid3 == 4) {
            ay.awn.ajw = g.Cautious;
            ay.awn.ajx = bm.Aggressive;
            ay.awn.ajy = gq.Attacker;
            ay.awn.ajz = am.Occasional;
            }
        if (pid3 == 5) {
            ay.awn.ajw = g.Cautious;
            ay.awn.ajx = bm.Tactical;
            ay.awn.ajy = gq.Passive;
            ay.awn.ajz = am.Late;
            }
        if (pid3 == 6) {
            ay.awn.ajw = g.Cautious;
            ay.awn.ajx = bm.Steady;
            ay.awn.ajy = gq.Passive;
            ay.awn.ajz = am.Never;
            }
        if (pid3 == 7) {
            ay.awn.ajw = g.Follower;
            ay.awn.ajx = bm.Tactical;
            ay.awn.ajy = gq.Passive;
            ay.awn.ajz = am.Occasional;
            }
        if (pid3 == 8) {
            ay.awn.ajw = g.Follower;
            ay.awn.ajx = bm.Steady;
            ay.awn.ajy = gq.Evasive;
            ay.awn.ajz = am.Rare;
            }
        if (pid3 == 9) {
            ay.awn.ajw = g.Planner; 
            ay.awn.ajx = bm.Shadow;
            ay.awn.ajy = gq.Attacker;
            ay.awn.ajz = am.Occasional; 
            }
        if (pid3 == 10) {
            ay.awn.ajw = g.Planner;
            ay.awn.ajx = bm.Aggressive;
            ay.awn.ajy = gq.Rusher;
            ay.awn.ajz = am.Late;
        }

            // Ids start at 1 (Count + 1). PlaceInSlot uses that id as the grid sequence number, so
            // the spawn order fixes the grid slot.
            PlaceInSlot(mpd, pid, pz3, cc);
            ay.awq= new int[4];
            ay.awr =new int[4]; acp = 0;
            ay.awq[0]=2; ay.awq[1]=3; ay.awq[2]=4; ay.awq[3]=5;
            // pid2 is a budget. Each pick adds its slot index plus 2, matching the costs 2 to 5 in
            // awq. The loop stops once the total passes pid2, and the pick that crossed it is
            // kept. For example, with a budget of 5, picks 1 and then 2 reach 7, and both are
            // kept.
            for(pz=0;pz<pid2;pz++)
            {
                pz2= KeyMap.Random(4);
                ay.awr[pz2]++;
                acp += pz2; acp += 2;
                if(acp>pid2){break;}
            }

            Vehicles.Add(ay);

        return ay;
    }

        public void AssignColumn(Route ay, int mp) { ay.cii().blc.Depth = mp * Dimensions.Unit; ay.cii().bjd = mp; }

    //Fix lanes for car positions
    public void RelayoutAll()
    {
        int mpd = Track.GetBandCount(CurrentVehicleState().cnq().Column);
        foreach (Route ay in Vehicles)
        {
            PlaceInSlot(mpd, Vehicles.Count, ay.cix(), ay.cii());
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
            if (seq % 3 == 0) { cc.bjd = 1; }
            if (seq % 3 == 1) { cc.bjd = 2; }
            if (seq % 3 == 2) { cc.bjd = 3; }
        }
        if (bands == 5)
        {
            if (seq % 3 == 0) { cc.bjd = 4; }
            if (seq % 3 == 1) { cc.bjd = 2; }
            if (seq % 3 == 2) { cc.bjd = 0; }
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
        cc.blc.Column = 0;
        // Lateral position is centred in the column: column times Unit plus half a Unit.
        cc.blc.Depth = cc.bjd * Dimensions.Unit + Dimensions.Unit / 2;
        cc.blc.Lane = row * Dimensions.Unit;
    }

    public int SelectVehicle(int pid)
    {
        Route ay = VehicleAt(pid);
        Status cc = ay.awm;
        // Marks the car as human controlled and remembers its id for CurrentVehicle.
        ay.awo = 1;
        cc.bkk = dq.Human;
        cc.bkl = dq.Human;
        cc.bkm = dq.All;
        selectedVehicleId = ay.cix();
        return cc.bio;
    }

    public void MoveVehicle(Route ay, int row, int lane, int column, int band)
    {
        Status cc = ay.awm;
        // A car under codes Six, Two or Thirteen only runs axu and does not move.
        if (cc.cnu(CodeValues.CodeSix) || cc.cnu(CodeValues.CodeTwo) || cc.cnu(CodeValues.CodeThirteen)) { ay.axu(); return; }
        if (cc.bkr < 1) { return; }
        if (cc.bkt < 1) { return; }
        // Changing column uses one unit of the bkr reserve, except while the car is flagged as
        // blocked side by side (bjl).
        if (cc.blc.Lane != column && !cc.bjl) { cc.bkr--; }
        ay.cjs();
        cc.bjn = band;
        cc.blc.Column = row;
        cc.blc.Lane = column;
        if (!cc.blg) { cc.blc.Depth = lane; }
        // Lateral position is clamped so the car's centre stays half a Unit inside both edges of
        // the Medium width.
        if (cc.blc.Depth < Dimensions.Unit / 2) { cc.blc.Depth = Dimensions.Unit / 2; }
        if (cc.blc.Depth > Dimensions.Medium - Dimensions.Unit / 2) { cc.blc.Depth = Dimensions.Medium - Dimensions.Unit / 2; }
        // After finishing, the car keeps moving for 10 more steps. On the 11th it is marked
        // retired (bjp), which moves it to the shared last place in SortBy.
        if (cc.bjo && !cc.bjp)
        {
            cc.bjq++;
            if (cc.bjq > 10) { cc.bjp = true; }
        }
        cc.biy--;
        if (cc.blc.GetRow() != cc.bld.GetRow()) { cc.bjf = cc.blc.GetRow(); }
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
            if (ay.ayb() > 0 && ay.ayd() > 0) { pab++; }
        }
        return pab;
    }

    public void MarkFinished(Route ay)
    {
        Status cc = ay.cii();
        // The guard keeps the first finishing place. A car's own earlier finish never counts
        // against it.
        if (cc.bjo) { return; }
        // Place is 1 plus the number of other cars already finished. For example, two cars already
        // home gives place 3.
        int place = 1;
        foreach (Route di in Vehicles)
        {
            if (di.cix() != ay.cix() && di.awm.bjo) { place++; }
        }
        cc.bjo = true;
        cc.bjr = place;
        if (cc.bjs == 0) { cc.bjs = AppSettings.Clock.Now(); }
    }

    public Direction KindForCode(int pid)
    {
        // Codes outside 2 to 10 fall back to Straight.
        Direction dv = Direction.Straight;
        if (pid == 2) { dv = Direction.Forward; }
        if (pid == 3) { dv = Direction.Straight; }
        if (pid == 4) { dv = Direction.Straight; }
        if (pid == 5) { dv = Direction.Left; }
        if (pid == 6) { dv = Direction.Left; }
        if (pid == 7) { dv = Direction.Right; }
        if (pid == 8) { dv = Direction.BackLeft; }
        if (pid == 9) { dv = Direction.BackRight; }
        if (pid == 10) { dv = Direction.Back; }
        return dv;
    }

    public Direction RandomKind()
    {
        Direction dv = Direction.Straight;
        int pid = KeyMap.Random(7);
        // Values above 6 are clamped to 6, which maps to Back.
        if (pid > 6) { pid = 6; }
        if (pid == 0) { dv = Direction.Forward; }
        if (pid == 1) { dv = Direction.Straight; }
        if (pid == 2) { dv = Direction.Left; }
        if (pid == 3) { dv = Direction.Right; }
        if (pid == 4) { dv = Direction.BackLeft; }
        if (pid == 5) { dv = Direction.BackRight; }
        if (pid == 6) { dv = Direction.Back; }
        return dv;
    }

    public void ResetAll() { ResetMatching(null); }
    public void ResetMatching(Route ay)
    {
        foreach (Route di in Vehicles)
        {
            if (ay == null || di.cix() == ay.cix()) { di.axr(); di.axt(); }
        }
    }
    public void ReleaseMatching(Route ay)
    {
        foreach (Route di in Vehicles)
        {
            if (ay == null || di.cix() == ay.cix()) { di.axr(); }
        }
    }

    //Return the car from a lane at given position
    public Route FindCollider(Route mp, Location pl)
    {
        foreach (Route ay in Vehicles)
        {
            if (ay.cix() != mp.cix() && ay.axk(pl))
            { return ay; }
        }
        return null;
    }

    public int ScanForBlocker(Route mp, int dir, int dist)
    {
        Status cc = mp.awm; Status cc2;
        foreach (Route ay in Vehicles)
        {
            cc2 = ay.awm;
            // Only cars on the same band (GetRow) are considered. The first car in list order within
            // dist is returned, and it need not be the nearest. A negative difference also passes,
            // so a car on the opposite side matches too.
            if (mp.cix() != cc2.bio && cc.blc.GetRow() == cc2.blc.GetRow())
            {
                int df = 0;
                if (dir == 1)
                {
                    df = cc2.blc.Depth - cc.blc.Depth;
                }
                else
                {
                    df = cc.blc.Depth - cc2.blc.Depth;
                }
                if (df <= dist)
                {
                    // Returns the car's bio number, or -1 when no car matches.
                    return cc2.bio;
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
                model1.avd = LaneOrderOf(Vehicles[pz]) * 100 + Vehicles[pz].cip().Lane;
                model1.ave = pz;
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
                    cc.awm.blj(cc.cjh());
                }
            }
            PendingVehicles.Clear();

            // Running cars are numbered after the finished cars. With 2 finished, the leading
            // running car gets place 3.
            int gl = pz3;
            for (pz = 0; pz < xss.Count; pz++)
            {
                Route cc = VehicleAt(xss[pz].ave);
                cc.cii().cnr();
                if (IsFinished(cc) || (!cc.cii().bjp && cc.cii().bkt>=1))
                {
                    gl++;
                    cc.awm.bli(gl);
                    cc.awm.blj(gl);
                    PendingVehicles.Add(cc);
                }
            }
            // Every stalled or wrecked car (bjp set or bkt below 1) shares the one place after the
            // last running car, rather than getting a place each.
            gl++;
            for (pz = 0; pz < xss.Count; pz++)
            {
                Route cc = VehicleAt(xss[pz].ave);
                if (!IsFinished(cc))
                {
                    if (cc.cii().bjp || cc.cii().bkt<1) { 
                    cc.awm.bli(gl);
                    cc.awm.blj(gl);
                    PendingVehicles.Add(cc);
                    }
                }
            }
            return;
        }
        SortedVehicles.Clear();
        for (pz = 0; pz < xss.Count; pz++) { SortedVehicles.Add(VehicleAt(xss[pz].ave)); }
    }
    public bool AllReady() { for (int pz = 0; pz < Vehicles.Count; pz++) { if (Vehicles[pz].cjh() < 1) { return false; } }  return true; }
    /// <summary>
    /// Picks the eligible car with the lowest cja. Returns null if that car's axw is below mp.Column.
    /// </summary>
    public Route FindFrontRunner(Location mp) { int pz; Route cc = null; for (pz = 0; pz < Vehicles.Count; pz++) { Route car = Vehicles[pz]; if (!car.cii().cnu(CodeValues.CodeThirteen) && !car.cji()) { if (cc == null) { cc = car; } else { if (car.cja() < cc.cja()) { cc = car; } } } }
        if (cc == null) { return cc; } if (cc.axw() < mp.Column) { cc = null; } return cc; }
    public Route FindByPlace(int pid) { for (int pz = 0; pz < Vehicles.Count; pz++)
        { if (Vehicles[pz].cja() == pid) { return Vehicles[pz]; }  } return null; }
    public Route FindByRank(int pid) { for (int pz = 0; pz < Vehicles.Count; pz++)
        { if (Vehicles[pz].cjj() == pid) { return Vehicles[pz]; }  }  return null; }
    /// <summary>
    /// Band offset starts at band 1, so band 1 adds nothing.
    /// </summary>
    public int ScreenXOf(Route ay) { int rsp = Track.GetSegmentLength() * (ay.cii().bjn - 1); int finalpos = ay.cip().Column + rsp;  return finalpos; }
    public int ScreenXEndOf(Route ay) { int rsp = Track.GetSegmentLength() * (ay.cii().bjn - 1); int finalpos = ay.cis().Column + rsp;  return finalpos; }
    public void RefreshBounds() { for (int pid = 0; pid < Vehicles.Count; pid++) { Vehicles[pid].awm.cns(); }
    }
    /// <summary>
    /// Level when the two differences are equal. Otherwise the result depends on the shortest spans
    /// between the screen ends and starts.
    /// </summary>
    public eg RelativeMotion(Route ay, Route pg) { eg ft = eg.None; int pxn = PixelPosition(ay) - PixelPosition(pg); int pyn = LaneOrderOf(ay) - LaneOrderOf(pg);
    int pxn2 = Track.GetShortestSpan(ScreenXEndOf(ay), ScreenXEndOf(pg));
    int pyn2 = Track.GetShortestSpan(ScreenXOf(ay), ScreenXOf(pg));
        if (pxn2 > pyn2) { ft = eg.Diverging; } if (pxn2 < pyn2) { ft = eg.Converging; } if (pxn == pyn) { ft = eg.Level; }
        return ft; 
    }
    public eg ProgressOrder(Route ay, Route pg) { eg ft = eg.None; int pxn = PixelPosition(ay) - PixelPosition(pg); int pyn = LaneOrderOf(ay) - LaneOrderOf(pg);
        // Compares the gap from PixelPosition (bld row) with the gap from LaneOrderOf (blc row).
        if (pxn > pyn) { ft = eg.Diverging; } if (pxn < pyn) { ft = eg.Converging; } if (pxn == pyn) { ft = eg.Level; }
        return ft; 
    }
    public eg ClassifyPair(Route ka, Route kn, Route kb)
    {
        eg ft = eg.None;
        if (kn != null)
        {
            int gap = LaneOrderOf(kn) - LaneOrderOf(ka);
            // A gap of exactly 2 ahead, or 2 to 3 behind, leaves the result as None.
            if (gap > 2) { ft = eg.FrontFar; }
            if (gap < 2) { ft = eg.FrontClose; }
        }
        else if (kb != null)
        {
            int ac = LaneOrderOf(ka) - LaneOrderOf(kb);
            if (ac > 3) { ft = eg.BehindFar; }
            if (ac < 2) { ft = eg.BehindClose; }
        }
        return ft;
    }
    //Update race course overview
    public void RecomputeLinks()
    {
        RefreshBounds(); for (int pid = 0; pid < Vehicles.Count; pid++) { for (int pz = 0; pz < Vehicles.Count; pz++) { 
        if (pid != pz) { 
                    Route ka = Vehicles[pid]; Route ka2 = Vehicles[pz];
                    if (!ka.ciz() && !ka2.ciz()) {
                        ka.awm.bkd=eg.None; ka.awm.bke=eg.None;
                       
                        Route kn2 = FindByPlace(ka.awm.bjt - 1);
                        Route kb2 = FindByPlace(ka.awm.bjt + 1);

                        ka.aww = kn2;
                        ka.awx = kb2;

                        if (kn2 != null) { ka.awm.bkd = ProgressOrder(ka, kn2); }
                        if (kb2 != null) { ka.awm.bke = ProgressOrder(ka, kb2); }

                        ka.awm.bkc = ClassifyPair(ka, kn2, kb2);
                         // Gained when the place number dropped since the last update, and Lost
                         // when it rose. bju stores the place for the next comparison.
                         if(ka.awm.bjt< ka.awm.bju){ka.awm.bkb=eg.Gained;}
                        if (ka.awm.bjt > ka.awm.bju) { ka.awm.bkb = eg.Lost; }
                         ka.awm.bju = ka.awm.bjt;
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
        if (ka.cix() == kn.cix()) { return true; }
        Status cc = ka.cii(); Status cc2 = kn.cii();
        // True for the same car, or when the other car is exactly one row ahead.
        if (cc2.blc.Column - cc.blc.Column < 2 && cc2.blc.Column - cc.blc.Column > 0) { return true; }
        return false;
    }

    public int CompareToLeader(Location mp)
    {
        // Result is relative to the selected car: -1 when mp is on a lower band, 1 when higher, 0
        // when level.
        int base_y = CurrentVehicle().awm.blc.GetRow();
        int pz = mp.GetRow();
        int pres = base_y - pz;
        if (pres > 0) { return -1; }
        if (pres < 0) { return 1; }
        return 0;
    }

    public int TryApplyAction(Route ay, int cr)
    {
        // Returns -1 under codes Six or Two, and 0 when the slot's xt refuses. Otherwise it marks
        // the action pending (aws).
        if (ay.cii().cnu(CodeValues.CodeSix) == true) { return -1; }
        if (ay.cii().cnu(CodeValues.CodeTwo) == true) { return -1; }
        Route ka = ay;
        int pz = cr;
        if (!ka.awt[pz].xt()) { return 0; }
        ka.aws = true;
           return 1;
    }
    public int TryAction(Route ay, ad mp)
    {
        Route ka = ay;
        int pz = ka.cjf(mp);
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
    public int FindActionSlot(Route ay, ad mp)
    {
        for (int pz = 0; pz < 4; pz++)
        {
            PendingAction c = ay.awt[pz];
            // A slot is usable only if it holds this action, has count above 0, and xq is not set.
            if (c.xo == mp && c.xp>0 && c.xq == false) { return pz; }
        }
        return -1;
}
    //Probe how many cars are left/right near each car, used as a gap fix
    public void LinkBlockers()
    {
        for (int pz = 0; pz < Vehicles.Count; pz++)
        {
            Route ka = Vehicles[pz];
            Status cc = ka.awm;
            if (cc.bjp) { continue; }
            bool filtered = false;
            cc.bjl = false;
            for (int pid = 0; pid < Vehicles.Count; pid++) {
                if (pid != pz && filtered == false)
                {
                    Status cc2 = Vehicles[pid].awm;
                    if (!cc2.bjp && ka.axk(cc2))
                    {
                        // Once a side-by-side partner is found, the remaining cars are not
                        // checked, unless code Five on either car cleared the flag.
                        if (CheckSideBySide(cc2, cc, 10) == 1) { filtered = true; }
                        if (cc2.cnu(CodeValues.CodeFive) || cc.cnu(CodeValues.CodeFive)) { filtered = false; }
                        ka.awm.bjl = filtered; if (filtered) { ka.awv = Vehicles[pid]; }
                    }
                }
            }
        }
    }
    
    private int CheckSideBySide(Status kn, Status ac, int pxn)
    {
        int po = kn.blc.Column; int pm = ac.blc.Column;
        // In multi-band mode, a car whose row is lower than ours is treated as one lap ahead by
        // adding the segment count.
        if (Track.ViewMode > 1 && pm > po) { po += Track.GetSegmentCount(); }
        if (po == pm)
        {
            if (kn.blc.Lane < ac.blc.Lane) { return -1; }
            // On the same row, the other car counts as alongside only when it is more than 10
            // columns ahead.
            if (kn.blc.Lane - 10 > ac.blc.Lane) { return 1; }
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
         if (kn.cii().bjl)
         {
             return true;
         }
         return false;
     }

     public int ChooseStep(Route ay) {
         Route pxn = ay;
        int move = 1;

         df da = pxn.awn;
         Status cc = pxn.awm;
         Status cc2 = null;
         if (cc.bjy> -1)
         {
             cc2 = Vehicles[cc.bjy].awm;
         }
        // The base step is a random value plus 2. Personality then overrides it: Aggressive 5,
        // Tactical 5 (2 when in first place), Steady 2, and Shadow 1 while its tracked car bjy is
        // placed behind it.
        move = KeyMap.Random(4)+2;
        if (da.ajx == bm.Aggressive) { move= 5; }
        if (da.ajx == bm.Tactical) { move = 5; if (cc.bjt == 1) { move = 2; } }
        if (da.ajx == bm.Steady) { move = 2; }
        if (da.ajx == bm.Shadow) { if (cc2 != null) { if (cc2.bjt > cc.bjt) { move = 1; } } }
        return pxn.cjq(move);
     }
     public MoveResult ScanAhead(Route kn)
     {
         Route pxn = kn;
         int pz, pt;
         Status cc = pxn.awm;
         MoveResult pab = MoveResult.None;
         pt = pxn.cir();
         int pg = cc.blc.Depth;
         int pks = cc.blc.Lane;
         dz wepdata;
         wepdata = pxn.awm.bji;
         bool filtered = false;
         Cell[,] matrix = Track.GetCellGrid(cc.blc.Column);
         // A pending sideways input is dropped when bjh is below 1.
         if (wepdata != dz.None && pxn.awm.bjh < 1) { wepdata = dz.None; }
                
             for (pz = 0; pz < pt; pz++)
             {
                 pks++;
                 // Looks pt cells ahead in the car's lane. The path counts as blocked at the grid
                 // edge (Large) or at a Blocked cell. Each Hazard cell passed calls cjd(1).
                 if (pks >= Dimensions.Large) { filtered = true; } else {  if (matrix[pg, pks].re==CellState.Blocked) { filtered = true; } if (matrix[pg, pks].re==CellState.Hazard) { pxn.cjd(1); }   } 
                 if (filtered == true)
                 {
                    break;
                }
             }
            if (filtered == true) { pab = MoveResult.Stopped; } 
           //Calc Final DX
             pxn.awm.bji = wepdata;
             // The car advances pt single steps. Forced means one of those steps ended the race
             // for it.
             for (pz = 0; pz < pt; pz++)
             {
                 if (StepVehicle(pxn, 1, pt, pxn.awm.bji) == true) { pab = MoveResult.Finished; }
             }
             return pab;
     }

     public bool TryMoveFlag(Route kn, int cr, int pxn, int pa)
     {
         dz wepdata = dz.None;
         if (pa < 0) { wepdata =  dz.Left; }
         if (pa > 0) { wepdata =  dz.Right; }
         return StepVehicle(kn, cr, pxn, wepdata);
     }
     public bool StepVehicle(Route kn, int cr, int pxn, dz wepdata)
     {
         Status cc = kn.cii();
         SegmentInfo wda3;
         InputKind srr3;
         dz srr2;
         InputKind srr;
         int row = cc.blc.Column;
         int lane = 0;
         int column = cc.blc.Lane + cr;
         int band = cc.bjn;
         srr = InputKind.Straight;
         kn.awm.blc.GetRow();
         wda3 = Track.GetSegmentData(row);
         int xm = Track.GetBandCount(row);
         srr2 = dz.None;
         // A Drain tile takes 1 from bks on every step unless code Five is set.
         if (!cc.cnu(CodeValues.CodeFive) && wda3.bvc == Session.Sand) { kn.awm.bks -= 1; }
         //Exchange then we are on a road workzone, not intersection
         if (cc.blc.Column != cc.bld.Column)
         {
             srr3 = Track.GetSegmentState(cc.blc.Column);
             InputKind last = Track.GetSegmentState(cc.bld.Column);
             if (srr3 != InputKind.Straight)
             {
                 if (last == InputKind.Straight)
                 {
                     if (srr3 == InputKind.Right) { srr2 = dz.Left; }
                     if (srr3 == InputKind.Left) { srr2 = dz.Right; }
                 }
                 else
                 {
                     if (srr3 == InputKind.Right) { srr2 = dz.Left; }
                     if (srr3 == InputKind.Left) { srr2 = dz.Right; }
                 }
             }
         }
         //Override heap if force occured
         if (srr2 == dz.None)
         {
             // With no forced steering, a negative cjd(0) can snap the target column to the
             // current band, and player input is ignored.
             if (kn.cjd(0) < 0)
             {
                 if (KeyMap.Random(100) > 40)
                 {
                     kn.awm.bjd = kn.awm.blc.GetRow();
                 }
             }
             else if (wepdata != dz.None) {   srr = cc.bli(wepdata, xm); } 
         }
         else
        { 
            srr = cc.bli(srr2, xm); }
         
         if (wda3.bvc == Session.Mud && !cc.cnu(CodeValues.CodeFive))
         {
             // On Drift tiles, every 10 steps the target column shifts one either way at random,
             // clamped to 0 to 4.
             if (cc.bje <= 0)
             {
                 cc.bje = 10;
                 if (KeyMap.Random(100) > 50) {cc.bjd++;} else { cc.bjd--; }
                   if(cc.bjd<0) { cc.bjd=0; }
                   if (cc.bjd > 4) { cc.bjd = 4; }   
             }
             cc.bje--;
         }
         else
         {
             cc.bje = 0;
         }
         // The lane moves at most 1 toward the centre of the target column per step. For example,
         // with a Unit of 10 and target column 2, the target is 25.
         int target = cc.bjd * Dimensions.Unit + (Dimensions.Unit / 2);
         if (cc.blc.Depth == target) { lane = cc.blc.Depth; }
         else
         if (cc.blc.Depth < target)
         {
             lane = cc.blc.Depth + 1;
         }
         else
         {
             lane = cc.blc.Depth - 1;
         }

         //High speed turbulence at high speeds
         if (!cc.cnu(CodeValues.CodeFive))
         {
             if (wda3.bvc == Session.Water)
             {
                 // On Turbulent tiles, the last sideways input (bjj) keeps pushing the car one
                 // lane per step even without new input.
                 if (cc.bji == dz.Right) { cc.bjj = dz.Right; }
                 if (cc.bji == dz.Left) { cc.bjj = dz.Left; }
                 if (cc.bjj == dz.Right)
                 {
                     lane = cc.blc.Depth + 1;

                 }
                 if (cc.bjj == dz.Left)
                 {
                     lane = cc.blc.Depth - 1;
                 }
                 if (lane < 0) { lane = 0; }
                 if (lane >= Dimensions.Medium) { lane = Dimensions.Medium; }

             }
             else if (wda3.bvc != Session.Mud)
             {
                 if (wda3.bvc == Session.Spring)
                 {
                     // Breakdown tiles set bkv when the random draw is above 97.
                     if (KeyMap.Random(100) > 97)
                     {
                         cc.bkv = true;
                     }
                 }
                 else
                 {
                     if (cc.bji == dz.None) { cc.bjj = dz.None; }
                     if (cc.bji == dz.Right) { cc.bjj = dz.Right; }
                     if (cc.bji == dz.Left) { cc.bjj = dz.Left; }
                 }
             }
         }
         // Steering against the tile's curve costs an extra column of advance.
         if (wda3.buw == InputKind.Left && cc.bjj == dz.Right) { column++; }
         if (wda3.buw == InputKind.Right && cc.bjj == dz.Left) { column++; }

         int pxn2 = Track.AdvanceCellPosition(ref row, ref lane, ref column, ref band);
         // The sign returned by AdvanceCellPosition records a wall contact. That later sets bku to
         // 2 or 3, and either value costs 1 bkt.
         if (pxn2 < 0) { srr = InputKind.Left; }
         if (pxn2 > 0) { srr = InputKind.Right; }

         MoveVehicle(kn, row, lane, column, band);
         // bja counts consecutive steps without sideways input, and bjb counts steps with it. Each
         // resets the other.
         if (wepdata != dz.None)
         {
             kn.awm.bja = 0;
             kn.awm.bjb+=1;

         }
         else
         {
             kn.awm.bja += 1;
             kn.awm.bjb = 0;
         }
         kn.awm.bku = 0;
         if (srr == InputKind.Right) { kn.awm.bku = 2; }
         if (srr == InputKind.Left) { kn.awm.bku = 3; }

         if (kn.awm.bku > 1) { kn.awm.bkt -= 1; } //Damage Done!
         if (kn.awm.bku > 0) {
             cc.bjj = dz.None;
         } 

         // The car finishes when its band reaches ViewMode (only when ViewMode is positive) or
         // when it is on a Finish tile. bji is left as set on that step.
         if ((Track.ViewMode > 0 && band >= Track.ViewMode) || wda3.bvc == Session.Goal)
         {
             MarkFinished(kn);
              
             return true;
         }
         cc.bji = dz.None;
         return false; 
     }
     //AI steering and item use for one car
     public bool DecideAction(Route ay)
     {
         Status cc;
         Route pxn = ay;
         df da = pxn.awn;
            cc = pxn.awm;
         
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
         int wap4 = Track.GetRowCount(cc.cnq().Column);
         Session wda2 = Track.GetSegmentTile(cc.blc.Column);

         ChooseStep(pxn);
         // snk is the middle column index: rows divided by Unit, halved.
         int snk = wap4 / Dimensions.Unit / 2;
         Track.GetSegmentInfo(cc.blc.Column);
         Track.GetSegmentInfo(cc.blc.Column + 1);
        
         // wap is this car's place minus the reserve count. It indexes PendingVehicles as wap - 1.
         wap = cc.bjt - ReserveVehicles.Count;
         cc.bji = dz.None;

         if (cc.cnt() == false) { return false; }
         steer = InputKind.Straight;

         if (da.ajw == g.Planner) { steer = Track.GetSegmentState (cc.blc.Column);
             if (steer == InputKind.Straight) { steer = Track.GetLookaheadState(cc.blc.Column, 2); } }
         if (da.ajw == g.Follower) { steer = Track.GetSegmentState(cc.blc.Column);
             if (steer == InputKind.Straight) { steer = Track.GetLookaheadState(cc.blc.Column, 1); } }
         if (da.ajw == g.Cautious) { if (choice < 30) {
                 if (cc.cnq().GetRow() < snk) { steer = InputKind.Right; }
                    if(cc.cnq().GetRow() > snk) { steer = InputKind.Left; }
             }
             else { steer = Track.GetLookaheadState(cc.blc.Column, 1); }
             
         }
 if (da.ajw == g.Erratic) { if (choice < 30)
    {
        steer = InputKind.Right;
    }
    if (choice > 70) { steer = InputKind.Left; }
 }
//Attack Ahead!
if (da.ajy == gq.Attacker) {
            ig = pxn.aww;
    if (ig != null) {
                if (pxn.cii().bjd > ig.cii().bjd) { steer = InputKind.Left; }
                if (pxn.cii().bjd < ig.cii().bjd) { steer = InputKind.Right; }
                if (pxn.cii().bjd == ig.cii().bjd) { forward = true; }
            }
 }
         if (da.ajy == gq.Rusher || da.ajy == gq.Evasive)
         {
            foreach (Route cc2 in Vehicles)
            {
                if (cc2 != pxn && cc2.axw() == pxn.axw() && cc.blc.Lane > cc2.cip().Lane - 2 && cc.blc.Lane < cc2.cip().Lane + 2)
                 {
                    vbk = ActionAtCell(pxn, cc2.cip());
                    if (vbk != InputKind.Straight) { steer=vbk; }
                 }
            }
         }
//Rush ahead and keep left
        if (da.ajy == gq.Rusher && wap > 1)
        {
            caro = PendingVehicles[wap - 1];
            wda = pxn.axv();
            wda2b = caro.axv();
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
         if (Track.GetSegmentTile(ay.axw()) != Session.Ice)
         {
             lane = -1;
             useItems = false;
             if (da.ajz == am.Rare && choice > 98) { useItems = true; }
             if (da.ajz == am.Occasional && choice > 96) { useItems = true; }
             // Late users fire only in the last quarter of the segments in single-band mode, for
             // example rows above 30 of 40, or only on the final band otherwise.
             if (da.ajz == am.Late && choice > 90) { if (Track.ViewMode < 2) { if (cc.blc.Column > Track.GetSegmentCount() / 4 * 3) { useItems = true; } } else { if (cc.bjn == Track.ViewMode) { useItems = true; } } }
             if (da.ajv == dc.NoItems) { useItems = false; }
             if (useItems)
             {
                 if (KeyMap.Random(10) > 7) { lane = 3; } else if (cc.bjt == 1) { lane = 0; } else { lane = 2; }
                 TryApplyAction(ay, lane);

                 pz = FindActionSlot(ay, ad.Boost);
                 if (pz > -1)
                 {
                     if (da.ajx == bm.Steady && zone == ZoneKind.Back) { TryApplyAction(ay, pz); }
                     if (da.ajx == bm.Aggressive && zone == ZoneKind.Clear) { TryApplyAction(ay, pz); }
                     if (da.ajx == bm.Tactical && cc.bkd == eg.FrontFar) { TryApplyAction(ay, pz); }
                     if (da.ajx == bm.Shadow && zone == ZoneKind.Back) { TryApplyAction(ay, pz); }
                 }
                 pz = FindActionSlot(ay, ad.Block);
                 if (pz > -1 && (cc.bke == eg.BehindClose || crowded)) { TryApplyAction(ay, pz); }
                 pz = FindActionSlot(ay, ad.Oil);
                 if (pz > -1)
                 {
                     if (cc.bke == eg.BehindClose || cc.bke == eg.Diverging) { TryApplyAction(ay, pz); }
                 }
                 if (wap > 1)
                 {
                     target = PendingVehicles[wap - 1];
                     pz = FindActionSlot(ay, ad.Bump);
                     if (pz > -1)
                     {
                         if (cc.bkd == eg.FrontClose || cc.bkd == eg.Level || cc.bkd == eg.Converging || cc.bkd == eg.Diverging) { TryApplyAction(ay, pz); }
                     }
                     pz = FindActionSlot(ay, ad.Missile);
                     if (pz > -1 && target.axv() == pxn.axv())
                     {
                         if (cc.bkd == eg.FrontFar || cc.bkd == eg.Converging) { TryApplyAction(ay, pz); }
                     }
                 }
                 pz = FindActionSlot(ay, ad.Patch);
                 if (pz > -1 && ay.cii().bkt < 10) { TryApplyAction(ay, pz); }
                 pz = FindActionSlot(ay, ad.Patch);
                 if (pz > -1 && (zone == ZoneKind.Back || crowded)) { TryApplyAction(ay, pz); }
                 pz = FindActionSlot(ay, ad.Shield);
                 if (pz > -1)
                 {
                     if (crowded || cc.bkd == eg.FrontClose) { TryApplyAction(ay, pz); }
                 }
                 pz = FindActionSlot(ay, ad.Armor);
                 if (pz > -1)
                 {
                     if (crowded || ay.cii().bkt < 10) { TryApplyAction(ay, pz); }
                 }
                 pz = FindActionSlot(ay, ad.Smoke);
                 if (pz > -1)
                 {
                     if (crowded || ay.cii().bkt < 10) { TryApplyAction(ay, pz); }
                 }
                 pz = FindActionSlot(ay, ad.Nitro);
                 if (pz > -1)
                 {
                     if (crowded || cc.bkd == eg.FrontClose || cc.bke == eg.BehindClose) { TryApplyAction(ay, pz); }
                 }
                 pz = FindActionSlot(ay, ad.Jump);
                 if (pz > -1)
                 {
                     if (zone == ZoneKind.Back || cc.bkd == eg.FrontClose || cc.bkd == eg.Level) { TryApplyAction(ay, pz); }
                 }
             }
             // Fuel and Repair checks run even when useItems is false, but never on NoActions
             // tiles.
             pz = FindActionSlot(ay, ad.Fuel);
             if (pz > -1 && ay.cii().bks < 1) { TryApplyAction(ay, pz); }
             pz = FindActionSlot(ay, ad.Repair);
             if (pz > -1 && ay.cii().bkt < 1) { TryApplyAction(ay, pz); }
         }
        lowReserve = false;
        // The reserve counts as low when the remaining rows times 25 exceed bkr. For example, 10
        // rows left need 250. When low, forward is cancelled and the car follows the segment
        // state.
        if ((Track.GetSegmentCount() - cc.cnq().Column) * 25 > cc.bkr) { lowReserve = true; }
        if (!cc.bjl)
        {
            if(da.ajx==bm.Aggressive && choice > 91){forward = true;}
            if(da.ajx==bm.Steady && cc.bjn==Track.ViewMode && choice > 91){forward = true;}
            if(da.ajx==bm.Tactical && choice > 95 && cc.bkd==eg.FrontFar){forward = true;}
            if (da.ajx == bm.Shadow && choice > 95 && cc.bkd == eg.FrontClose) { forward = true; }
        }
        //Overtake (arcade sys overtake)
        if (zone == ZoneKind.Back)
        {
            if (da.ajx == bm.Shadow || da.ajx == bm.Steady || da.ajx == bm.Tactical)
            {
                if (caro != null) { steer = ActionAtCell(pxn, caro.cip()); }
                forward = true;
            }
        }
        if (!cc.bjl && da.ajy == gq.Rusher)
                    {
                        forward = true;
                    }
        if (lowReserve) { forward = false; }
        volatile1 = pxn.cii().bjd;
        if (steer == InputKind.Right) { volatile1 += 1; }
        if (steer == InputKind.Left) { volatile1 -= 1; }
        // If the column it would steer into is a Hazard, the car goes straight, or turns inward
        // when already on an edge column.
        if (Track.GetCellStateDefault(cc.blc.Column, 0, volatile1)==CellState.Hazard) { steer = InputKind.Straight; if (pxn.cii().cnq().GetRow() == 0) { steer = InputKind.Right; } if (pxn.cii().cnq().GetRow() >= wap4 / Dimensions.Unit - 1) { steer = InputKind.Left; } }
if (wda2 == Session.Warp && !pxn.cii().cnu(CodeValues.CodeFive) && zone != ZoneKind.Back)
        {
            
            // On a pit lane outside contested zones, awu is set when damage, fuel or reserve is
            // low.
            if (pxn.cii().bkt < 5 || pxn.cii().bks < 5 || pxn.cii().bkr<20 )
            {
                pxn.awu = true;
            }
           
        }

        // forward is applied before the final steering overrides. NoSteering is checked last, so
        // it always wins.
        if (forward) { ay.cio(); }

        if (lowReserve) { steer = Track.GetSegmentState(cc.blc.Column); }
        if (da.ajv == dc.NoSteering) { steer = InputKind.Straight; }
        if (steer == InputKind.Right) { pxn.awm.bji = dz.Right; }
        if (steer == InputKind.Left) { pxn.awm.bji = dz.Left; }
         return false; 
    }
    //Calc dx vect
    public InputKind ActionAtCell(Route ay, Location mp)
    {
        InputKind ft = InputKind.Straight;
        Location cc2 = ay.cip();
        // Only reacts to a car on the same row within one lateral unit. It steers Left when our
        // lateral position is smaller.
        if (cc2.Column == mp.Column && cc2.Depth > mp.Depth - 2 && cc2.Depth < mp.Depth + 2)
        {
            if (cc2.Depth < mp.Depth) { ft = InputKind.Left; }
            if (cc2.Depth > mp.Depth) { ft = InputKind.Right; }
        }
        return ft;
    }
    public bool SnapToGrid(Route ay, Route by)
    {
        SegmentInfo me;
        Status cc = ay.cii(); Status cc2 = by.cii();
        Track.GetRowCount(cc2.cnq().Column);
        int pxn = 0;
        if (cc.blc.Depth < cc2.blc.Depth) { pxn = Dimensions.Unit; }
        if (cc.blc.Depth > cc2.blc.Depth) { pxn = -Dimensions.Unit; }
        //Now calc it for cell types
        pxn = (cc2.blc.Depth + pxn) / Dimensions.Unit * Dimensions.Unit + Dimensions.Unit / 2;
        pxn -= cc2.blc.Depth;
        me = Track.GetStepSegment(cc2.blc, pxn, 0);
        cc2.blc.Depth = me.buy;
        cc2.blc.Lane = me.bva;
        cc2.blc.Column = me.bvd;
        return true;
    }
    
    public Route FindOtherReady(Route ay)
    {
        foreach (Route cc in SortedVehicles)
        {
            if (cc.cix() != ay.cix() && !cc.ciw() && !cc.cji()) { return cc; }
        }
        return null;
    }

    public void AddToReserve(Route x)
    {
        // Ids are kept unique in the reserve list.
        foreach (Route cc in ReserveVehicles)
        {
            if (cc.cix() == x.cix()) { return; }
        }
           ReserveVehicles.Add(x);
        }

    public bool IsFinished(Route ay) { if (ay.cii().bjo)
        {
            return true;
        }
        return false;
    }
    public bool IsOnSpecial(Route kn) { Location p = kn.cii().cnq(); if (Track.GetCellGrid(p.Column)[p.Depth, p.Lane].re == CellState.Hazard) { return true; } return false; }

    //Check if fewer than two cars are still racing - used to end race
    public bool FewActiveRemain() { int pid = 0;
        // The race can end once fewer than 2 cars are still running.
        foreach (Route ay in Vehicles){ if (!ay.cin() && !ay.cit() && !ay.ciw() && ay.ayb() >= 1 && ay.ayd() >= 1) { pid++; } }
            if (pid < 2) { return true; }
        return false; }
}
