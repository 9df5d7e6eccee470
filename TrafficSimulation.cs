using System.Collections.Generic;

//Game Engine Main class - this is where all the magic happpinins - i.e. trafffiiic!
public sealed partial class TrafficSimulation
{
    public TrackPattern Pattern;
    public Lane SpareWatcher;
    public Lane CommentWatcher;
    public Lane LogWatcher;
    public List<Route> Vehicles, SortedVehicles, RunningVehicles, FinishedVehicles;
    public TrackBoard Track;
    int lineupCursor, selectedVehicleId;
    public int Tempo = 1;
    //Constructor - setup the traffic system
    public TrafficSimulation() { Vehicles = new List<Route>(); SortedVehicles = new List<Route>(); RunningVehicles = new List<Route>(); FinishedVehicles = new List<Route>(); SpareWatcher = new Lane(); CommentWatcher = new Lane(); CommentWatcher.Simulation = this; LogWatcher = new Lane(); LogWatcher.Simulation = this; SpareWatcher.Simulation = this; Pattern = TrackPattern.None; }
    //Attach map
    public void AttachTrack(TrackBoard track) { Track = track; CommentWatcher.Track = Track; LogWatcher.Track = Track; SpareWatcher.Track = Track; }
    //Get Current Selected Car
    public Route CurrentVehicle() { return FindVehicleById(selectedVehicleId); }
    public int RemainingLaps() { return Track.LapCount - CurrentVehicleState().Laps; }
    //Get player car stats 
    public Status CurrentVehicleState() { return FindVehicleById(selectedVehicleId).GetState(); }
    public Direction CurrentVehicleColor() { return VehicleColorAt(selectedVehicleId); }
    public Direction VehicleColorAt(int id) { return FindVehicleById(id).GetColor(); }
    public ItemRecord CurrentSegment() { return SegmentAhead(0); }
    public ItemRecord SegmentAhead(int offset) { int index = Track.OffsetFromCursor(offset); return Track.GetSegment(index); }
    public int VehicleCount() { return Vehicles.Count; }
    public List<Route> VehicleList() { return Vehicles; }
    public List<Route> SortedVehicleList() { return SortedVehicles; }
    public Route VehicleAt(int index) { return Vehicles[index]; }
    //Get car by ID
    public Route ResolveVehicle(Route vehicle) { return FindVehicleById(vehicle.GetId()); }
    public Route SortedVehicleAt(int index) { return SortedVehicles[index]; }
    public List<Route> GetRunningVehicles() { return RunningVehicles; }
    public List<Route> GetFinishedVehicles() { return FinishedVehicles; }
    public Route ResolveSorted(Route vehicle) { return FindVehicleById(vehicle.GetId()); }
    public Status StateAt(int index) { return Vehicles[index].State; }
    //Get driver profile
    public DriverProfile ProfileAt(int index) { return Vehicles[index].GetDriver(); }
    //Get ID
    public int VehicleIdAt(int index) { return Vehicles[index].GetId(); }
    //Get ID by car
    public int VehicleIdOf(Route vehicle) { return vehicle.GetId(); }
    public Route FindVehicleById(int id) { foreach (Route vehicle in Vehicles) { if (vehicle.GetId() == id) { return vehicle; }  }
        return null; }
    /// <summary>
    /// Linear race progress: lap times segment count plus current segment. For example, lap 2 with 40
    /// segments at segment 7 gives 87. Gap and ordering checks compare these values.
    /// </summary>
    public int ProgressOf(Route vehicle) { return vehicle.GetState().Laps * Track.GetSegmentCount() + vehicle.GetState().Position.Segment; }
    public int ProgressAt(Location position, int lap) { return lap * Track.GetSegmentCount() + position.Segment; }
    public int PreviousProgressOf(Route vehicle) { return vehicle.GetState().Laps * Track.GetSegmentCount() + vehicle.GetState().PreviousPosition.Segment; }
    public void SetTempoForAll(int tempo) { foreach (Route vehicle in Vehicles) { vehicle.SetTempo(tempo);  } }
    public int ProgressById(int id) { Route vehicle = FindVehicleById(id); return vehicle.GetState().Laps * Track.GetSegmentCount() + vehicle.GetState().Position.Segment; }
    public Status StateById(int id) { Route vehicle = FindVehicleById(id); if (vehicle == null) { return null; }  return vehicle.State;  }
    public int RemainingLapsOf(Route vehicle) { return Track.LapCount - vehicle.GetState().Laps; }
    /// <summary>
    /// Uses segment length here, not segment count as in ProgressOf.
    /// </summary>
    public int PositionWithOffset(Route vehicle) { return vehicle.GetState().Laps * Track.GetSegmentLength() + vehicle.GetState().Position.Segment; }
    public int RowStart(Route vehicle) { return vehicle.GetState().Laps * Track.LapCount; }
    public SpeedClassKind SpeedClass(int number)
    {
        // Values outside 2 to 10 fall back to Class1.
        SpeedClassKind speedClass = SpeedClassKind.Class1;
        if (number == 2) { speedClass = SpeedClassKind.Class2; }
        if (number == 3) { speedClass = SpeedClassKind.Class3; }
        if (number == 4) { speedClass = SpeedClassKind.Class4; }
        if (number == 5) { speedClass = SpeedClassKind.Class5; }
        if (number == 6) { speedClass = SpeedClassKind.Class6; }
        if (number == 7) { speedClass = SpeedClassKind.Class7; }
        if (number == 8) { speedClass = SpeedClassKind.Class8; }
        if (number == 9) { speedClass = SpeedClassKind.Class9; }
        if (number == 10) { speedClass = SpeedClassKind.Class10; }
        return speedClass;
    }
    public Route SpawnVehicle(int carCount, int budget, int code, string name, Direction color)
    {
        Route vehicle = new Route();
        vehicle.Initialize(code, name);
        Status state = vehicle.State;
        int pick, slot, sequence, spent;
        int bandCount = Track.GetBandCount(state.GetPosition().Segment);
        vehicle.Tempo = Tempo;
        vehicle.SegmentCount = Track.GetSegmentLength();
        state.SpeedClass = SpeedClass(state.Id);
        state.Color = color;
        state.DrawnColor = color;
        sequence = Vehicles.Count + 1;
        state.StartPlace = sequence;
        state.DriverCode = code;
        // code picks one of ten driving personalities. Any other value leaves Driver as Route set it
        // up.
        if (code == 1) {
            vehicle.Driver.Path = PathStyle.Cautious;
            vehicle.Driver.Pace = PaceStyle.Normal;
            vehicle.Driver.Attack = AttackStyle.Passive;
            vehicle.Driver.ItemUse = ItemUseStyle.Occasional;
            }
        if (code == 2) {
            vehicle.Driver.Path = PathStyle.Erratic;
            vehicle.Driver.Pace = PaceStyle.Normal;
            vehicle.Driver.Attack = AttackStyle.Passive;
            vehicle.Driver.ItemUse = ItemUseStyle.Never;
            }
        if (code == 3) {
            vehicle.Driver.Path = PathStyle.Erratic;
            vehicle.Driver.Pace = PaceStyle.Tactical;
            vehicle.Driver.Attack = AttackStyle.Passive;
            vehicle.Driver.ItemUse = ItemUseStyle.Never;
            }
        if (code == 4) {
            vehicle.Driver.Path = PathStyle.Cautious;
            vehicle.Driver.Pace = PaceStyle.Aggressive;
            vehicle.Driver.Attack = AttackStyle.Attacker;
            vehicle.Driver.ItemUse = ItemUseStyle.Occasional;
            }
        if (code == 5) {
            vehicle.Driver.Path = PathStyle.Cautious;
            vehicle.Driver.Pace = PaceStyle.Tactical;
            vehicle.Driver.Attack = AttackStyle.Passive;
            vehicle.Driver.ItemUse = ItemUseStyle.Late;
            }
        if (code == 6) {
            vehicle.Driver.Path = PathStyle.Cautious;
            vehicle.Driver.Pace = PaceStyle.Steady;
            vehicle.Driver.Attack = AttackStyle.Passive;
            vehicle.Driver.ItemUse = ItemUseStyle.Never;
            }
        if (code == 7) {
            vehicle.Driver.Path = PathStyle.Follower;
            vehicle.Driver.Pace = PaceStyle.Tactical;
            vehicle.Driver.Attack = AttackStyle.Passive;
            vehicle.Driver.ItemUse = ItemUseStyle.Occasional;
            }
        if (code == 8) {
            vehicle.Driver.Path = PathStyle.Follower;
            vehicle.Driver.Pace = PaceStyle.Steady;
            vehicle.Driver.Attack = AttackStyle.Evasive;
            vehicle.Driver.ItemUse = ItemUseStyle.Rare;
            }
        if (code == 9) {
            vehicle.Driver.Path = PathStyle.Planner; 
            vehicle.Driver.Pace = PaceStyle.Shadow;
            vehicle.Driver.Attack = AttackStyle.Attacker;
            vehicle.Driver.ItemUse = ItemUseStyle.Occasional; 
            }
        if (code == 10) {
            vehicle.Driver.Path = PathStyle.Planner;
            vehicle.Driver.Pace = PaceStyle.Aggressive;
            vehicle.Driver.Attack = AttackStyle.Rusher;
            vehicle.Driver.ItemUse = ItemUseStyle.Late;
        }

            // Sequence numbers start at 1 (Count + 1). PlaceInSlot uses that number as the grid
            // sequence number, so the spawn order fixes the grid slot.
            PlaceInSlot(bandCount, carCount, sequence, state);
            vehicle.ItemCosts= new int[4];
            vehicle.ItemCounts =new int[4]; spent = 0;
            vehicle.ItemCosts[0]=2; vehicle.ItemCosts[1]=3; vehicle.ItemCosts[2]=4; vehicle.ItemCosts[3]=5;
            // budget limits the picks. Each pick adds its slot index plus 2, matching the costs 2 to 5 in
            // ItemCosts. The loop stops once the total passes budget, and the pick that crossed it is
            // kept. For example, with a budget of 5, picks 1 and then 2 reach 7, and both are
            // kept.
            for(pick=0;pick<budget;pick++)
            {
                slot= KeyMap.Random(4);
                vehicle.ItemCounts[slot]++;
                spent += slot; spent += 2;
                if(spent>budget){break;}
            }

            Vehicles.Add(vehicle);

        return vehicle;
    }

        public void AssignBand(Route vehicle, int band) { vehicle.GetState().Position.Across = band * Dimensions.Unit; vehicle.GetState().TargetBand = band; }

    //Fix grid slots for car positions
    public void RelayoutAll()
    {
        int bandCount = Track.GetBandCount(CurrentVehicleState().GetPosition().Segment);
        foreach (Route vehicle in Vehicles)
        {
            PlaceInSlot(bandCount, Vehicles.Count, vehicle.GetId(), vehicle.GetState());
        }
    }

    //Starting grid slot for a car by its sequence number
    public void PlaceInSlot(int bands, int total, int seq, Status state)
    {
        int gridRow = 0;
        // With 3 bands the band cycles 1, 2, 3 by seq modulo 3. Band counts other than 3 or 5
        // keep the old band and use row 0.
        if (bands == 3)
        {
            if (seq % 3 == 0) { state.TargetBand = 1; }
            if (seq % 3 == 1) { state.TargetBand = 2; }
            if (seq % 3 == 2) { state.TargetBand = 3; }
        }
        if (bands == 5)
        {
            if (seq % 3 == 0) { state.TargetBand = 4; }
            if (seq % 3 == 1) { state.TargetBand = 2; }
            if (seq % 3 == 2) { state.TargetBand = 0; }
            // Rows fill from the back. For example, with 8 cars, seq 1 to 3 go to row 3, seq 4 to
            // 6 to row 2, and the rest to row 0. Seq 5 has remainder 2, so it lands in band 0,
            // row 2.
            if (total < 4) { gridRow = 0; }
            else if (total < 7) { if (seq < 4) { gridRow = 2; } else { gridRow = 0; } }
            else if (total < 10) { if (seq < 4) { gridRow = 3; } else if (seq < 7) { gridRow = 2; } else { gridRow = 0; } }
            else if (seq < 4) { gridRow = 3; }
            else if (seq < 7) { gridRow = 2; }
            else if (seq < 10) { gridRow = 1; }
            else { gridRow = 0; }
        }
        state.Position.Segment = 0;
        // Lateral position is centred in the band: band times Unit plus half a Unit.
        state.Position.Across = state.TargetBand * Dimensions.Unit + Dimensions.Unit / 2;
        state.Position.Along = gridRow * Dimensions.Unit;
    }

    public int SelectVehicle(int index)
    {
        Route vehicle = VehicleAt(index);
        Status state = vehicle.State;
        // Marks the car as human controlled and remembers its id for CurrentVehicle.
        vehicle.ControlMode = 1;
        state.Controller = ControllerKind.Human;
        state.SecondController = ControllerKind.Human;
        state.ThirdController = ControllerKind.All;
        selectedVehicleId = vehicle.GetId();
        return state.Id;
    }

    public void MoveVehicle(Route vehicle, int segment, int row, int column, int lap)
    {
        Status state = vehicle.State;
        // A car under Held, Warp or Guard only runs HoldPosition and does not move.
        if (state.HasEffect(CodeValues.Held) || state.HasEffect(CodeValues.Warp) || state.HasEffect(CodeValues.Guard)) { vehicle.HoldPosition(); return; }
        if (state.Fuel < 1) { return; }
        if (state.Durability < 1) { return; }
        // Changing column uses one unit of the Fuel reserve, except while the car is flagged as
        // running in a slipstream (InSlipstream).
        if (state.Position.Along != column && !state.InSlipstream) { state.Fuel--; }
        vehicle.SavePosition();
        state.Laps = lap;
        state.Position.Segment = segment;
        state.Position.Along = column;
        if (!state.LateralLocked) { state.Position.Across = row; }
        // Lateral position is clamped so the car's centre stays half a Unit inside both edges of
        // the Medium width.
        if (state.Position.Across < Dimensions.Unit / 2) { state.Position.Across = Dimensions.Unit / 2; }
        if (state.Position.Across > Dimensions.Medium - Dimensions.Unit / 2) { state.Position.Across = Dimensions.Medium - Dimensions.Unit / 2; }
        // After finishing, the car keeps moving for 10 more steps. On the 11th it is marked
        // retired (Parked).
        if (state.Finished && !state.Parked)
        {
            state.MovesSinceFinish++;
            if (state.MovesSinceFinish > 10) { state.Parked = true; }
        }
        state.MoveCountdown--;
        if (state.Position.GetLane() != state.PreviousPosition.GetLane()) { state.LastBand = state.Position.GetLane(); }
    }

    public int CountActive()
    {
        int index;
        int count = 0;
        // With both lists empty, every car counts as active. Otherwise only running cars with both
        // GetFuel() and GetDurability() positive are counted.
        if (RunningVehicles.Count == 0 && FinishedVehicles.Count == 0) { return Vehicles.Count; }
        for (index = 0; index < RunningVehicles.Count; index++)
        {
            Route vehicle = RunningVehicles[index];
            if (vehicle.GetFuel() > 0 && vehicle.GetDurability() > 0) { count++; }
        }
        return count;
    }

    public void MarkFinished(Route vehicle)
    {
        Status state = vehicle.GetState();
        // The guard keeps the first finishing place. A car's own earlier finish never counts
        // against it.
        if (state.Finished) { return; }
        // Place is 1 plus the number of other cars already finished. For example, two cars already
        // home gives place 3.
        int place = 1;
        foreach (Route other in Vehicles)
        {
            if (other.GetId() != vehicle.GetId() && other.State.Finished) { place++; }
        }
        state.Finished = true;
        state.FinishPlace = place;
        if (state.FinishTime == 0) { state.FinishTime = AppSettings.Clock.Now(); }
    }

    public Direction ColorForCode(int code)
    {
        // Codes outside 2 to 10 fall back to Silver.
        Direction color = Direction.Silver;
        if (code == 2) { color = Direction.Black; }
        if (code == 3) { color = Direction.Silver; }
        if (code == 4) { color = Direction.Silver; }
        if (code == 5) { color = Direction.White; }
        if (code == 6) { color = Direction.White; }
        if (code == 7) { color = Direction.Purple; }
        if (code == 8) { color = Direction.Red; }
        if (code == 9) { color = Direction.Yellow; }
        if (code == 10) { color = Direction.Blue; }
        return color;
    }

    public Direction RandomColor()
    {
        Direction color = Direction.Silver;
        int pick = KeyMap.Random(7);
        // Values above 6 are clamped to 6, which maps to Blue.
        if (pick > 6) { pick = 6; }
        if (pick == 0) { color = Direction.Black; }
        if (pick == 1) { color = Direction.Silver; }
        if (pick == 2) { color = Direction.White; }
        if (pick == 3) { color = Direction.Purple; }
        if (pick == 4) { color = Direction.Red; }
        if (pick == 5) { color = Direction.Yellow; }
        if (pick == 6) { color = Direction.Blue; }
        return color;
    }

    public void ResetAll() { ResetMatching(null); }
    public void ResetMatching(Route vehicle)
    {
        foreach (Route candidate in Vehicles)
        {
            if (vehicle == null || candidate.GetId() == vehicle.GetId()) { candidate.ClearRequests(); candidate.ClearSideInput(); }
        }
    }
    public void ReleaseMatching(Route vehicle)
    {
        foreach (Route candidate in Vehicles)
        {
            if (vehicle == null || candidate.GetId() == vehicle.GetId()) { candidate.ClearRequests(); }
        }
    }

    //Return the other car near the given position
    public Route FindCollider(Route vehicle, Location position)
    {
        foreach (Route other in Vehicles)
        {
            if (other.GetId() != vehicle.GetId() && other.IsNear(position))
            { return other; }
        }
        return null;
    }

    public int ScanForBlocker(Route vehicle, int dir, int distance)
    {
        Status state = vehicle.State; Status otherState;
        foreach (Route other in Vehicles)
        {
            otherState = other.State;
            // Only cars on the same band (GetLane) are considered. The first car in list order
            // within distance is returned, and it need not be the nearest. A negative difference also
            // passes, so a car on the opposite side matches too.
            if (vehicle.GetId() != otherState.Id && state.Position.GetLane() == otherState.Position.GetLane())
            {
                int gap = 0;
                if (dir == 1)
                {
                    gap = otherState.Position.Across - state.Position.Across;
                }
                else
                {
                    gap = state.Position.Across - otherState.Position.Across;
                }
                if (gap <= distance)
                {
                    // Returns the car's Id, or -1 when no car matches.
                    return otherState.Id;
                }
            }
        }
        return -1;
    }

    /// <summary>
    /// Pass 0 rebuilds SortedVehicles with every car. Pass 1 then assigns places and rebuilds
    /// RunningVehicles.
    /// </summary>
    public void SortAll() { SortBy(0); SortBy(1); }
    public void SortBy(int pass)
    {
        int index;
        List<Page> keys = new List<Page>();
        for (index = 0; index < Vehicles.Count; index++)
        {
            // Pass 1 leaves finished cars out of the list being sorted, so they keep the place
            // they already hold.
            if (pass != 1 || !IsFinished(Vehicles[index]))
            {
                Page key = new Page();
                // Sort key is progress times 100 plus column. For example, progress 87 at column
                // 12 gives 8712. Columns of 100 or more would spill into the next progress step.
                key.SortKey = ProgressOf(Vehicles[index]) * 100 + Vehicles[index].GetPosition().Along;
                key.VehicleIndex = index;
                keys.Add(key);
            }
        }
        ListSorter sorter = new ListSorter(); keys = sorter.SortDescending(keys);
        if (pass == 1)
        {
            int finishedCount = 0;
            for (index = 0; index < Vehicles.Count; index++)
            {
                Route vehicle = Vehicles[index];
                if (IsFinished(vehicle))
                {
                    finishedCount++;
                    vehicle.State.SetStanding(vehicle.GetFinishPlace());
                }
            }
            RunningVehicles.Clear();

            // Running cars are numbered after the finished cars. With 2 finished, the leading
            // running car gets place 3.
            int place = finishedCount;
            for (index = 0; index < keys.Count; index++)
            {
                Route vehicle = VehicleAt(keys[index].VehicleIndex);
                vehicle.GetState().PreparePlace();
                if (IsFinished(vehicle) || (!vehicle.GetState().Parked && vehicle.GetState().Durability>=1))
                {
                    place++;
                    vehicle.State.SetPlace(place);
                    vehicle.State.SetStanding(place);
                    RunningVehicles.Add(vehicle);
                }
            }
            // Every stalled or wrecked car (Parked set or Durability below 1) shares the one place
            // after the last running car, rather than getting a place each.
            place++;
            for (index = 0; index < keys.Count; index++)
            {
                Route vehicle = VehicleAt(keys[index].VehicleIndex);
                if (!IsFinished(vehicle))
                {
                    if (vehicle.GetState().Parked || vehicle.GetState().Durability<1) { 
                    vehicle.State.SetPlace(place);
                    vehicle.State.SetStanding(place);
                    RunningVehicles.Add(vehicle);
                    }
                }
            }
            return;
        }
        SortedVehicles.Clear();
        for (index = 0; index < keys.Count; index++) { SortedVehicles.Add(VehicleAt(keys[index].VehicleIndex)); }
    }
    public bool AllFinished() { for (int index = 0; index < Vehicles.Count; index++) { if (Vehicles[index].GetFinishPlace() < 1) { return false; } }  return true; }
    /// <summary>
    /// Picks the eligible car with the lowest GetPlace(). Returns null if that car's GetSegment() is
    /// below position.Segment.
    /// </summary>
    public Route FindFrontRunner(Location position) { int index; Route leader = null; for (index = 0; index < Vehicles.Count; index++) { Route car = Vehicles[index]; if (!car.GetState().HasEffect(CodeValues.Guard) && !car.IsOut()) { if (leader == null) { leader = car; } else { if (car.GetPlace() < leader.GetPlace()) { leader = car; } } } }
        if (leader == null) { return leader; } if (leader.GetSegment() < position.Segment) { leader = null; } return leader; }
    public Route FindByPlace(int place) { for (int index = 0; index < Vehicles.Count; index++)
        { if (Vehicles[index].GetPlace() == place) { return Vehicles[index]; }  } return null; }
    public Route FindByRank(int rank) { for (int index = 0; index < Vehicles.Count; index++)
        { if (Vehicles[index].GetStanding() == rank) { return Vehicles[index]; }  }  return null; }
    /// <summary>
    /// Lap offset starts at lap 1, so lap 1 adds nothing.
    /// </summary>
    public int ProgressMinusLapOf(Route vehicle) { int lapOffset = Track.GetSegmentLength() * (vehicle.GetState().Laps - 1); return vehicle.GetPosition().Segment + lapOffset; }
    public int PreviousProgressMinusLapOf(Route vehicle) { int lapOffset = Track.GetSegmentLength() * (vehicle.GetState().Laps - 1); return vehicle.GetPreviousPosition().Segment + lapOffset; }
    public void ClearPlaceChanges() { for (int index = 0; index < Vehicles.Count; index++) { Vehicles[index].State.ClearPlaceChange(); }
    }
    /// <summary>
    /// Level when the two differences are equal. Otherwise the result depends on the shortest spans
    /// between the cars' progress less one lap, before and now.
    /// </summary>
    public RelationKind RelativeMotion(Route vehicle, Route other) { RelationKind trend = RelationKind.None; int previousGap = PreviousProgressOf(vehicle) - PreviousProgressOf(other); int gap = ProgressOf(vehicle) - ProgressOf(other);
    int previousSpan = Track.GetShortestSpan(PreviousProgressMinusLapOf(vehicle), PreviousProgressMinusLapOf(other));
    int span = Track.GetShortestSpan(ProgressMinusLapOf(vehicle), ProgressMinusLapOf(other));
        if (previousSpan > span) { trend = RelationKind.Diverging; } if (previousSpan < span) { trend = RelationKind.Converging; } if (previousGap == gap) { trend = RelationKind.Level; }
        return trend; 
    }
    public RelationKind GapTrend(Route vehicle, Route other) { RelationKind trend = RelationKind.None; int previousGap = PreviousProgressOf(vehicle) - PreviousProgressOf(other); int gap = ProgressOf(vehicle) - ProgressOf(other);
        // Compares the gap from PreviousProgressOf (PreviousPosition segment) with the gap from
        // ProgressOf (Position segment).
        if (previousGap > gap) { trend = RelationKind.Diverging; } if (previousGap < gap) { trend = RelationKind.Converging; } if (previousGap == gap) { trend = RelationKind.Level; }
        return trend; 
    }
    public RelationKind ClassifyPair(Route vehicle, Route ahead, Route behind)
    {
        RelationKind gapClass = RelationKind.None;
        if (ahead != null)
        {
            int gap = ProgressOf(ahead) - ProgressOf(vehicle);
            // A gap of exactly 2 ahead, or 2 to 3 behind, leaves the result as None.
            if (gap > 2) { gapClass = RelationKind.FrontFar; }
            if (gap < 2) { gapClass = RelationKind.FrontClose; }
        }
        else if (behind != null)
        {
            int gapBehind = ProgressOf(vehicle) - ProgressOf(behind);
            if (gapBehind > 3) { gapClass = RelationKind.BehindFar; }
            if (gapBehind < 2) { gapClass = RelationKind.BehindClose; }
        }
        return gapClass;
    }
    //Update race course overview
    public void RecomputeLinks()
    {
        ClearPlaceChanges(); for (int index = 0; index < Vehicles.Count; index++) { for (int otherIndex = 0; otherIndex < Vehicles.Count; otherIndex++) { 
        if (index != otherIndex) { 
                    Route vehicle = Vehicles[index]; Route other = Vehicles[otherIndex];
                    if (!vehicle.IsOutOfRace() && !other.IsOutOfRace()) {
                        vehicle.State.GapTrendAhead=RelationKind.None; vehicle.State.GapTrendBehind=RelationKind.None;
                       
                        Route ahead = FindByPlace(vehicle.State.Place - 1);
                        Route behind = FindByPlace(vehicle.State.Place + 1);

                        vehicle.CarAhead = ahead;
                        vehicle.CarBehind = behind;

                        if (ahead != null) { vehicle.State.GapTrendAhead = GapTrend(vehicle, ahead); }
                        if (behind != null) { vehicle.State.GapTrendBehind = GapTrend(vehicle, behind); }

                        vehicle.State.GapClass = ClassifyPair(vehicle, ahead, behind);
                         // Gained when the place number dropped since the last update, and Lost
                         // when it rose. PreviousPlace stores the place for the next comparison.
                         if(vehicle.State.Place< vehicle.State.PreviousPlace){vehicle.State.PlaceChange=RelationKind.Gained;}
                        if (vehicle.State.Place > vehicle.State.PreviousPlace) { vehicle.State.PlaceChange = RelationKind.Lost; }
                         vehicle.State.PreviousPlace = vehicle.State.Place;
                    }
} } }
        Route first, second, third;
        first = FindByRank(1);
        second = FindByRank(2);
        third = FindByRank(3);
        int leadGap=0; int secondGap=0;
        if (second != null && first!=null) { leadGap = ProgressOf(first) - ProgressOf(second);
            
            if (third != null) { secondGap = ProgressOf(second) - ProgressOf(third);
            }
        }
        // LeaderAway when first leads second by more than 2. Otherwise SecondAway when second
        // leads third by more than 2. Otherwise Pack.
        Pattern = TrackPattern.None;
            if (leadGap>2) { Pattern = TrackPattern.LeaderAway;
         return;
            }
            if (secondGap > 2) { Pattern = TrackPattern.SecondAway;
                return; 
            }
       
        Pattern = TrackPattern.Pack;
        }

    public bool IsOneSegmentAhead(Route vehicle, Route other)
    {
        if (vehicle.GetId() == other.GetId()) { return true; }
        Status state = vehicle.GetState(); Status otherState = other.GetState();
        // True for the same car, or when the other car is exactly one segment ahead.
        if (otherState.Position.Segment - state.Position.Segment < 2 && otherState.Position.Segment - state.Position.Segment > 0) { return true; }
        return false;
    }

    public int SideFromCurrentVehicle(Location position)
    {
        // Result is relative to the selected car: -1 when position is on a lower band, 1 when
        // higher, 0 when level.
        int currentBand = CurrentVehicle().State.Position.GetLane();
        int band = position.GetLane();
        int difference = currentBand - band;
        if (difference > 0) { return -1; }
        if (difference < 0) { return 1; }
        return 0;
    }

    public int TryApplyAction(Route vehicle, int slot)
    {
        // Returns -1 under Held or Warp, and 0 when the slot's TrySelect refuses. Otherwise it marks
        // the action pending (ItemRequested).
        if (vehicle.GetState().HasEffect(CodeValues.Held) == true) { return -1; }
        if (vehicle.GetState().HasEffect(CodeValues.Warp) == true) { return -1; }
        if (!vehicle.ItemSlots[slot].TrySelect()) { return 0; }
        vehicle.ItemRequested = true;
           return 1;
    }
    public int TryAction(Route vehicle, DriverItemKind kind)
    {
        int slot = vehicle.FindDriverItemSlot(kind);
        if (slot < 0) { return -1; }
            return TryApplyAction(vehicle, slot);
    }
    public int CountWithin(Route vehicle, int distance)
    {
        int index;
        int count = 0;
        for (index = 0; index < Vehicles.Count; index++)
        {
            Route other = Vehicles[index];
            if (Track.MeasureSignedDistance(vehicle, other) <= distance) { count++; }
        }
        return count;
    }
    public int FindActionSlot(Route vehicle, DriverItemKind kind)
    {
        for (int slot = 0; slot < 4; slot++)
        {
            PendingAction action = vehicle.ItemSlots[slot];
            // A slot is usable only if it holds this action, has count above 0, and Spent is not set.
            if (action.DriverItem == kind && action.Count>0 && action.Spent == false) { return slot; }
        }
        return -1;
}
    //Flag each car running in the slipstream of a car ahead in its band
    public void LinkSlipstreams()
    {
        for (int index = 0; index < Vehicles.Count; index++)
        {
            Route vehicle = Vehicles[index];
            Status state = vehicle.State;
            if (state.Parked) { continue; }
            bool inSlipstream = false;
            state.InSlipstream = false;
            for (int otherIndex = 0; otherIndex < Vehicles.Count; otherIndex++) {
                if (otherIndex != index && inSlipstream == false)
                {
                    Status otherState = Vehicles[otherIndex].State;
                    if (!otherState.Parked && vehicle.SharesBand(otherState))
                    {
                        // Once a slipstream leader is found, the remaining cars are not
                        // checked, unless Ghost on either car cleared the flag.
                        if (CheckAheadWithin(otherState, state, 10) == 1) { inSlipstream = true; }
                        if (otherState.HasEffect(CodeValues.Ghost) || state.HasEffect(CodeValues.Ghost)) { inSlipstream = false; }
                        vehicle.State.InSlipstream = inSlipstream; if (inSlipstream) { vehicle.SlipstreamLeader = Vehicles[otherIndex]; }
                    }
                }
            }
        }
    }
    
    private int CheckAheadWithin(Status otherState, Status state, int range)
    {
        int otherSegment = otherState.Position.Segment; int segment = state.Position.Segment;
        // In multi-lap mode, a car whose segment is lower than ours is treated as one lap ahead by
        // adding the segment count.
        if (Track.LapCount > 1 && segment > otherSegment) { otherSegment += Track.GetSegmentCount(); }
        if (otherSegment == segment)
        {
            if (otherState.Position.Along < state.Position.Along) { return -1; }
            // On the same segment, the other car counts as ahead only when it is more than 10
            // columns ahead.
            if (otherState.Position.Along - 10 > state.Position.Along) { return 1; }
            return -1;
        }
        if (otherSegment - segment <= range && otherSegment - segment > 0)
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

     public bool IsInSlipstream(Route vehicle)
     {
         if (vehicle.GetState().InSlipstream)
         {
             return true;
         }
         return false;
     }

     public int ChooseStep(Route vehicle) {
        int move = 1;

         DriverProfile profile = vehicle.Driver;
         Status state = vehicle.State;
         Status watchedState = null;
         if (state.WatchedCarIndex> -1)
         {
             watchedState = Vehicles[state.WatchedCarIndex].State;
         }
        // The base step is a random value plus 2. Personality then overrides it: Aggressive 5,
        // Tactical 5 (2 when in first place), Steady 2, and Shadow 1 while its tracked car
        // (WatchedCarIndex) is placed behind it.
        move = KeyMap.Random(4)+2;
        if (profile.Pace == PaceStyle.Aggressive) { move= 5; }
        if (profile.Pace == PaceStyle.Tactical) { move = 5; if (state.Place == 1) { move = 2; } }
        if (profile.Pace == PaceStyle.Steady) { move = 2; }
        if (profile.Pace == PaceStyle.Shadow) { if (watchedState != null) { if (watchedState.Place > state.Place) { move = 1; } } }
        return vehicle.SetStep(move);
     }
     public MoveResult ScanAhead(Route vehicle)
     {
         int step, stepCount;
         Status state = vehicle.State;
         MoveResult result = MoveResult.None;
         stepCount = vehicle.GetStep();
         int row = state.Position.Across;
         int column = state.Position.Along;
         Side sideInput;
         sideInput = vehicle.State.SideInput;
         bool blocked = false;
         Cell[,] cells = Track.GetCellGrid(state.Position.Segment);
         // A pending sideways input is dropped when SteeringGate is below 1.
         if (sideInput != Side.None && vehicle.State.SteeringGate < 1) { sideInput = Side.None; }
                
             for (step = 0; step < stepCount; step++)
             {
                 column++;
                 // Looks stepCount cells ahead in the car's row. The path counts as blocked at the grid
                 // edge (Large) or at a Blocked cell. Each Hazard cell passed calls AddHandling(1).
                 if (column >= Dimensions.Large) { blocked = true; } else {  if (cells[row, column].State==CellState.Blocked) { blocked = true; } if (cells[row, column].State==CellState.Hazard) { vehicle.AddHandling(1); }   } 
                 if (blocked == true)
                 {
                    break;
                }
             }
            if (blocked == true) { result = MoveResult.Stopped; } 
           //Calc Final DX
             vehicle.State.SideInput = sideInput;
             // The car advances stepCount single steps. Finished means one of those steps ended the
             // race for it.
             for (step = 0; step < stepCount; step++)
             {
                 if (StepVehicle(vehicle, 1, stepCount, vehicle.State.SideInput) == true) { result = MoveResult.Finished; }
             }
             return result;
     }

     public bool StepVehicleBySign(Route vehicle, int cells, int stepCount, int sign)
     {
         Side sideInput = Side.None;
         if (sign < 0) { sideInput =  Side.Left; }
         if (sign > 0) { sideInput =  Side.Right; }
         return StepVehicle(vehicle, cells, stepCount, sideInput);
     }
     public bool StepVehicle(Route vehicle, int cells, int stepCount, Side sideInput)
     {
         Status state = vehicle.GetState();
         SegmentInfo segmentInfo;
         InputKind turn;
         Side forcedSide;
         InputKind wallSide;
         int segment = state.Position.Segment;
         int row = 0;
         int column = state.Position.Along + cells;
         int lap = state.Laps;
         wallSide = InputKind.Straight;
         vehicle.State.Position.GetLane();
         segmentInfo = Track.GetSegmentData(segment);
         int bandCount = Track.GetBandCount(segment);
         forcedSide = Side.None;
         // A Sand tile takes 1 from Energy on every step unless Ghost is set.
         if (!state.HasEffect(CodeValues.Ghost) && segmentInfo.Tile == Session.Sand) { vehicle.State.Energy -= 1; }
         //On entering a turning segment, the car is forced toward the side opposite the turn
         if (state.Position.Segment != state.PreviousPosition.Segment)
         {
             turn = Track.GetSegmentTurn(state.Position.Segment);
             InputKind previousTurn = Track.GetSegmentTurn(state.PreviousPosition.Segment);
             if (turn != InputKind.Straight)
             {
                 if (previousTurn == InputKind.Straight)
                 {
                     if (turn == InputKind.Right) { forcedSide = Side.Left; }
                     if (turn == InputKind.Left) { forcedSide = Side.Right; }
                 }
                 else
                 {
                     if (turn == InputKind.Right) { forcedSide = Side.Left; }
                     if (turn == InputKind.Left) { forcedSide = Side.Right; }
                 }
             }
         }
         //Override the input if force occured
         if (forcedSide == Side.None)
         {
             // With no forced steering, a negative AddHandling(0) can snap the target band to the
             // current band, and player input is ignored.
             if (vehicle.AddHandling(0) < 0)
             {
                 if (KeyMap.Random(100) > 40)
                 {
                     vehicle.State.TargetBand = vehicle.State.Position.GetLane();
                 }
             }
             else if (sideInput != Side.None) {   wallSide = state.MoveTargetBand(sideInput, bandCount); } 
         }
         else
        { 
            wallSide = state.MoveTargetBand(forcedSide, bandCount); }
         
         if (segmentInfo.Tile == Session.Mud && !state.HasEffect(CodeValues.Ghost))
         {
             // On Mud tiles, every 10 steps the target band shifts one either way at random,
             // clamped to 0 to 4.
             if (state.MudCountdown <= 0)
             {
                 state.MudCountdown = 10;
                 if (KeyMap.Random(100) > 50) {state.TargetBand++;} else { state.TargetBand--; }
                   if(state.TargetBand<0) { state.TargetBand=0; }
                   if (state.TargetBand > 4) { state.TargetBand = 4; }   
             }
             state.MudCountdown--;
         }
         else
         {
             state.MudCountdown = 0;
         }
         // The row moves at most 1 toward the centre of the target band per step. For example,
         // with a Unit of 5 and target band 2, the target is 12.
         int targetRow = state.TargetBand * Dimensions.Unit + (Dimensions.Unit / 2);
         if (state.Position.Across == targetRow) { row = state.Position.Across; }
         else
         if (state.Position.Across < targetRow)
         {
             row = state.Position.Across + 1;
         }
         else
         {
             row = state.Position.Across - 1;
         }

         //Tile effects: Water pushes the car sideways, Spring may spin it
         if (!state.HasEffect(CodeValues.Ghost))
         {
             if (segmentInfo.Tile == Session.Water)
             {
                 // On Water tiles, the last sideways input (LatchedSide) keeps pushing the car one
                 // row per step even without new input.
                 if (state.SideInput == Side.Right) { state.LatchedSide = Side.Right; }
                 if (state.SideInput == Side.Left) { state.LatchedSide = Side.Left; }
                 if (state.LatchedSide == Side.Right)
                 {
                     row = state.Position.Across + 1;

                 }
                 if (state.LatchedSide == Side.Left)
                 {
                     row = state.Position.Across - 1;
                 }
                 if (row < 0) { row = 0; }
                 if (row >= Dimensions.Medium) { row = Dimensions.Medium; }

             }
             else if (segmentInfo.Tile != Session.Mud)
             {
                 if (segmentInfo.Tile == Session.Spring)
                 {
                     // Spring tiles set SpinRequest when the random draw is above 97.
                     if (KeyMap.Random(100) > 97)
                     {
                         state.SpinRequest = true;
                     }
                 }
                 else
                 {
                     if (state.SideInput == Side.None) { state.LatchedSide = Side.None; }
                     if (state.SideInput == Side.Right) { state.LatchedSide = Side.Right; }
                     if (state.SideInput == Side.Left) { state.LatchedSide = Side.Left; }
                 }
             }
         }
         // Steering against the tile's curve costs an extra column of advance.
         if (segmentInfo.Turn == InputKind.Left && state.LatchedSide == Side.Right) { column++; }
         if (segmentInfo.Turn == InputKind.Right && state.LatchedSide == Side.Left) { column++; }

         int clampSide = Track.AdvanceCellPosition(ref segment, ref row, ref column, ref lap);
         // The sign returned by AdvanceCellPosition records a wall contact. That later sets
         // WallContact to 2 or 3, and either value costs 1 Durability.
         if (clampSide < 0) { wallSide = InputKind.Left; }
         if (clampSide > 0) { wallSide = InputKind.Right; }

         MoveVehicle(vehicle, segment, row, column, lap);
         // StepsWithoutSteering counts consecutive steps without sideways input, and
         // StepsWithSteering counts steps with it. Each resets the other.
         if (sideInput != Side.None)
         {
             vehicle.State.StepsWithoutSteering = 0;
             vehicle.State.StepsWithSteering+=1;

         }
         else
         {
             vehicle.State.StepsWithoutSteering += 1;
             vehicle.State.StepsWithSteering = 0;
         }
         vehicle.State.WallContact = 0;
         if (wallSide == InputKind.Right) { vehicle.State.WallContact = 2; }
         if (wallSide == InputKind.Left) { vehicle.State.WallContact = 3; }

         if (vehicle.State.WallContact > 1) { vehicle.State.Durability -= 1; } //Damage Done!
         if (vehicle.State.WallContact > 0) {
             state.LatchedSide = Side.None;
         } 

         // The car finishes when its lap reaches LapCount (only when LapCount is positive) or
         // when it is on a Goal tile. SideInput is left as set on that step.
         if ((Track.LapCount > 0 && lap >= Track.LapCount) || segmentInfo.Tile == Session.Goal)
         {
             MarkFinished(vehicle);
              
             return true;
         }
         state.SideInput = Side.None;
         return false; 
     }
     //AI steering and item use for one car
     public bool DecideAction(Route vehicle)
     {
         Status state;
         DriverProfile profile = vehicle.Driver;
            state = vehicle.State;
         
         int slot;
         InputKind steer;
         
         bool forward = false;
        int choice = KeyMap.Random(100);

         bool useItems;
         bool crowded;
         bool lowReserve;
         int runningPlace;
         int pickedSlot;
         int targetBand;
         ZoneKind zone;
         Route ahead;
         InputKind avoidSteer;
         Route runningAhead;
         Route target;
         int band, aheadBand;
         int rowCount = Track.GetRowCount(state.GetPosition().Segment);
         Session tile = Track.GetSegmentTile(state.Position.Segment);

         ChooseStep(vehicle);
         // middleBand is the middle band index: rows divided by Unit, halved.
         int middleBand = rowCount / Dimensions.Unit / 2;
         Track.GetSegmentInfo(state.Position.Segment);
         Track.GetSegmentInfo(state.Position.Segment + 1);
        
         // runningPlace is this car's place minus the finished count. It indexes RunningVehicles as
         // runningPlace - 1.
         runningPlace = state.Place - FinishedVehicles.Count;
         state.SideInput = Side.None;

         if (state.CanDecide() == false) { return false; }
         steer = InputKind.Straight;

         if (profile.Path == PathStyle.Planner) { steer = Track.GetSegmentTurn (state.Position.Segment);
             if (steer == InputKind.Straight) { steer = Track.GetLookaheadTurn(state.Position.Segment, 2); } }
         if (profile.Path == PathStyle.Follower) { steer = Track.GetSegmentTurn(state.Position.Segment);
             if (steer == InputKind.Straight) { steer = Track.GetLookaheadTurn(state.Position.Segment, 1); } }
         if (profile.Path == PathStyle.Cautious) { if (choice < 30) {
                 if (state.GetPosition().GetLane() < middleBand) { steer = InputKind.Right; }
                    if(state.GetPosition().GetLane() > middleBand) { steer = InputKind.Left; }
             }
             else { steer = Track.GetLookaheadTurn(state.Position.Segment, 1); }
             
         }
 if (profile.Path == PathStyle.Erratic) { if (choice < 30)
    {
        steer = InputKind.Right;
    }
    if (choice > 70) { steer = InputKind.Left; }
 }
//Attack Ahead!
if (profile.Attack == AttackStyle.Attacker) {
            ahead = vehicle.CarAhead;
    if (ahead != null) {
                if (vehicle.GetState().TargetBand > ahead.GetState().TargetBand) { steer = InputKind.Left; }
                if (vehicle.GetState().TargetBand < ahead.GetState().TargetBand) { steer = InputKind.Right; }
                if (vehicle.GetState().TargetBand == ahead.GetState().TargetBand) { forward = true; }
            }
 }
         if (profile.Attack == AttackStyle.Rusher || profile.Attack == AttackStyle.Evasive)
         {
            foreach (Route other in Vehicles)
            {
                if (other != vehicle && other.GetSegment() == vehicle.GetSegment() && state.Position.Along > other.GetPosition().Along - 2 && state.Position.Along < other.GetPosition().Along + 2)
                 {
                    avoidSteer = SteerAwayFrom(vehicle, other.GetPosition());
                    if (avoidSteer != InputKind.Straight) { steer=avoidSteer; }
                 }
            }
         }
//Rush ahead and keep left
        if (profile.Attack == AttackStyle.Rusher && runningPlace > 1)
        {
            runningAhead = RunningVehicles[runningPlace - 1];
            band = vehicle.GetBand();
            aheadBand = runningAhead.GetBand();
            if (ProgressOf(runningAhead) - ProgressOf(vehicle) < 3)
            {
                steer = InputKind.Left; 
                if (band > middleBand) {
                    steer = InputKind.Left;
                }
                if (band < middleBand) {
                    steer = InputKind.Right;
                }
            }
            else
            {
                steer = InputKind.Straight;
                 if (band > aheadBand)
                {
                    steer = InputKind.Left;
                }
                if (band < aheadBand)
                {
                    steer = InputKind.Right;
                }
            }
        }

         // Near the start (progress below 5), steering is forced straight.
         if (ProgressOf(vehicle) < 5) { steer = InputKind.Straight; }
        
        zone = Track.ClassifyPosition(state);
        crowded = false;
         // Crowded means at least half the field is measured within 2 of this car by
         // MeasureSignedDistance.
         if (CountWithin(vehicle, 2) >= Vehicles.Count / 2) { crowded = true; }
         runningAhead = null;
         // runningAhead is only set when the running list is long enough to hold index
         // runningPlace - 1.
         if (runningPlace > 1 && RunningVehicles.Count >= runningPlace) { runningAhead = RunningVehicles[runningPlace - 1]; }
         if (Track.GetSegmentTile(vehicle.GetSegment()) != Session.Ice)
         {
             pickedSlot = -1;
             useItems = false;
             if (profile.ItemUse == ItemUseStyle.Rare && choice > 98) { useItems = true; }
             if (profile.ItemUse == ItemUseStyle.Occasional && choice > 96) { useItems = true; }
             // Late users fire only in the last quarter of the segments in single-lap mode, for
             // example segments above 30 of 40, or only when Laps equals LapCount otherwise.
             if (profile.ItemUse == ItemUseStyle.Late && choice > 90) { if (Track.LapCount < 2) { if (state.Position.Segment > Track.GetSegmentCount() / 4 * 3) { useItems = true; } } else { if (state.Laps == Track.LapCount) { useItems = true; } } }
             if (profile.Limit == DriverLimit.NoItems) { useItems = false; }
             if (useItems)
             {
                 if (KeyMap.Random(10) > 7) { pickedSlot = 3; } else if (state.Place == 1) { pickedSlot = 0; } else { pickedSlot = 2; }
                 TryApplyAction(vehicle, pickedSlot);

                 slot = FindActionSlot(vehicle, DriverItemKind.Boost);
                 if (slot > -1)
                 {
                     if (profile.Pace == PaceStyle.Steady && zone == ZoneKind.Back) { TryApplyAction(vehicle, slot); }
                     if (profile.Pace == PaceStyle.Aggressive && zone == ZoneKind.Middle) { TryApplyAction(vehicle, slot); }
                     if (profile.Pace == PaceStyle.Tactical && state.GapTrendAhead == RelationKind.FrontFar) { TryApplyAction(vehicle, slot); }
                     if (profile.Pace == PaceStyle.Shadow && zone == ZoneKind.Back) { TryApplyAction(vehicle, slot); }
                 }
                 slot = FindActionSlot(vehicle, DriverItemKind.Block);
                 if (slot > -1 && (state.GapTrendBehind == RelationKind.BehindClose || crowded)) { TryApplyAction(vehicle, slot); }
                 slot = FindActionSlot(vehicle, DriverItemKind.Oil);
                 if (slot > -1)
                 {
                     if (state.GapTrendBehind == RelationKind.BehindClose || state.GapTrendBehind == RelationKind.Diverging) { TryApplyAction(vehicle, slot); }
                 }
                 if (runningPlace > 1)
                 {
                     target = RunningVehicles[runningPlace - 1];
                     slot = FindActionSlot(vehicle, DriverItemKind.Bump);
                     if (slot > -1)
                     {
                         if (state.GapTrendAhead == RelationKind.FrontClose || state.GapTrendAhead == RelationKind.Level || state.GapTrendAhead == RelationKind.Converging || state.GapTrendAhead == RelationKind.Diverging) { TryApplyAction(vehicle, slot); }
                     }
                     slot = FindActionSlot(vehicle, DriverItemKind.Missile);
                     if (slot > -1 && target.GetBand() == vehicle.GetBand())
                     {
                         if (state.GapTrendAhead == RelationKind.FrontFar || state.GapTrendAhead == RelationKind.Converging) { TryApplyAction(vehicle, slot); }
                     }
                 }
                 slot = FindActionSlot(vehicle, DriverItemKind.Patch);
                 if (slot > -1 && vehicle.GetState().Durability < 10) { TryApplyAction(vehicle, slot); }
                 slot = FindActionSlot(vehicle, DriverItemKind.Patch);
                 if (slot > -1 && (zone == ZoneKind.Back || crowded)) { TryApplyAction(vehicle, slot); }
                 slot = FindActionSlot(vehicle, DriverItemKind.Shield);
                 if (slot > -1)
                 {
                     if (crowded || state.GapTrendAhead == RelationKind.FrontClose) { TryApplyAction(vehicle, slot); }
                 }
                 slot = FindActionSlot(vehicle, DriverItemKind.Armor);
                 if (slot > -1)
                 {
                     if (crowded || vehicle.GetState().Durability < 10) { TryApplyAction(vehicle, slot); }
                 }
                 slot = FindActionSlot(vehicle, DriverItemKind.Smoke);
                 if (slot > -1)
                 {
                     if (crowded || vehicle.GetState().Durability < 10) { TryApplyAction(vehicle, slot); }
                 }
                 slot = FindActionSlot(vehicle, DriverItemKind.Nitro);
                 if (slot > -1)
                 {
                     if (crowded || state.GapTrendAhead == RelationKind.FrontClose || state.GapTrendBehind == RelationKind.BehindClose) { TryApplyAction(vehicle, slot); }
                 }
                 slot = FindActionSlot(vehicle, DriverItemKind.Jump);
                 if (slot > -1)
                 {
                     if (zone == ZoneKind.Back || state.GapTrendAhead == RelationKind.FrontClose || state.GapTrendAhead == RelationKind.Level) { TryApplyAction(vehicle, slot); }
                 }
             }
             // Fuel and Repair checks run even when useItems is false, but never on Ice
             // tiles.
             slot = FindActionSlot(vehicle, DriverItemKind.Fuel);
             if (slot > -1 && vehicle.GetState().Energy < 1) { TryApplyAction(vehicle, slot); }
             slot = FindActionSlot(vehicle, DriverItemKind.Repair);
             if (slot > -1 && vehicle.GetState().Durability < 1) { TryApplyAction(vehicle, slot); }
         }
        lowReserve = false;
        // The reserve counts as low when the remaining segments times 25 exceed Fuel. For example,
        // 10 segments left need 250. When low, forward is cancelled and the car follows the
        // segment turn.
        if ((Track.GetSegmentCount() - state.GetPosition().Segment) * 25 > state.Fuel) { lowReserve = true; }
        if (!state.InSlipstream)
        {
            if(profile.Pace==PaceStyle.Aggressive && choice > 91){forward = true;}
            if(profile.Pace==PaceStyle.Steady && state.Laps==Track.LapCount && choice > 91){forward = true;}
            if(profile.Pace==PaceStyle.Tactical && choice > 95 && state.GapTrendAhead==RelationKind.FrontFar){forward = true;}
            if (profile.Pace == PaceStyle.Shadow && choice > 95 && state.GapTrendAhead == RelationKind.FrontClose) { forward = true; }
        }
        //Overtake (arcade sys overtake)
        if (zone == ZoneKind.Back)
        {
            if (profile.Pace == PaceStyle.Shadow || profile.Pace == PaceStyle.Steady || profile.Pace == PaceStyle.Tactical)
            {
                if (runningAhead != null) { steer = SteerAwayFrom(vehicle, runningAhead.GetPosition()); }
                forward = true;
            }
        }
        if (!state.InSlipstream && profile.Attack == AttackStyle.Rusher)
                    {
                        forward = true;
                    }
        if (lowReserve) { forward = false; }
        targetBand = vehicle.GetState().TargetBand;
        if (steer == InputKind.Right) { targetBand += 1; }
        if (steer == InputKind.Left) { targetBand -= 1; }
        // If the band it would steer into is a Hazard, the car goes straight, or turns inward
        // when already on an edge band.
        if (Track.GetCellStateDefault(state.Position.Segment, 0, targetBand)==CellState.Hazard) { steer = InputKind.Straight; if (vehicle.GetState().GetPosition().GetLane() == 0) { steer = InputKind.Right; } if (vehicle.GetState().GetPosition().GetLane() >= rowCount / Dimensions.Unit - 1) { steer = InputKind.Left; } }
if (tile == Session.Warp && !vehicle.GetState().HasEffect(CodeValues.Ghost) && zone != ZoneKind.Back)
        {
            
            // On a Warp tile outside the Back zone, WarpRequested is set when durability, energy or
            // fuel is low.
            if (vehicle.GetState().Durability < 5 || vehicle.GetState().Energy < 5 || vehicle.GetState().Fuel<20 )
            {
                vehicle.WarpRequested = true;
            }
           
        }

        // forward is applied before the final steering overrides. NoSteering is checked last, so
        // it always wins.
        if (forward) { vehicle.IncreaseStep(); }

        if (lowReserve) { steer = Track.GetSegmentTurn(state.Position.Segment); }
        if (profile.Limit == DriverLimit.NoSteering) { steer = InputKind.Straight; }
        if (steer == InputKind.Right) { vehicle.State.SideInput = Side.Right; }
        if (steer == InputKind.Left) { vehicle.State.SideInput = Side.Left; }
         return false; 
    }
    //Calc dx vect
    public InputKind SteerAwayFrom(Route vehicle, Location otherPosition)
    {
        InputKind steer = InputKind.Straight;
        Location position = vehicle.GetPosition();
        // Only reacts to a car on the same segment within one lateral unit. It steers Left when our
        // lateral position is smaller.
        if (position.Segment == otherPosition.Segment && position.Across > otherPosition.Across - 2 && position.Across < otherPosition.Across + 2)
        {
            if (position.Across < otherPosition.Across) { steer = InputKind.Left; }
            if (position.Across > otherPosition.Across) { steer = InputKind.Right; }
        }
        return steer;
    }
    public bool SnapToGrid(Route winner, Route loser)
    {
        SegmentInfo moved;
        Status winnerState = winner.GetState(); Status loserState = loser.GetState();
        Track.GetRowCount(loserState.GetPosition().Segment);
        int rowShift = 0;
        if (winnerState.Position.Across < loserState.Position.Across) { rowShift = Dimensions.Unit; }
        if (winnerState.Position.Across > loserState.Position.Across) { rowShift = -Dimensions.Unit; }
        //Now snap it to the centre of a band
        rowShift = (loserState.Position.Across + rowShift) / Dimensions.Unit * Dimensions.Unit + Dimensions.Unit / 2;
        rowShift -= loserState.Position.Across;
        moved = Track.GetStepSegment(loserState.Position, rowShift, 0);
        loserState.Position.Across = moved.X;
        loserState.Position.Along = moved.Y;
        loserState.Position.Segment = moved.Index;
        return true;
    }
    
    public Route FindOtherReady(Route vehicle)
    {
        foreach (Route other in SortedVehicles)
        {
            if (other.GetId() != vehicle.GetId() && !other.IsFinished() && !other.IsOut()) { return other; }
        }
        return null;
    }

    public void AddFinished(Route vehicle)
    {
        // Ids are kept unique in the finished list.
        foreach (Route finished in FinishedVehicles)
        {
            if (finished.GetId() == vehicle.GetId()) { return; }
        }
           FinishedVehicles.Add(vehicle);
        }

    public bool IsFinished(Route vehicle) { if (vehicle.GetState().Finished)
        {
            return true;
        }
        return false;
    }
    public bool IsOnHazard(Route vehicle) { Location position = vehicle.GetState().GetPosition(); if (Track.GetCellGrid(position.Segment)[position.Across, position.Along].State == CellState.Hazard) { return true; } return false; }

    //Check if fewer than two cars are still racing - used to end race
    public bool FewActiveRemain() { int active = 0;
        // The race can end once fewer than 2 cars are still running.
        foreach (Route vehicle in Vehicles){ if (!vehicle.IsParked() && !vehicle.IsDisabled() && !vehicle.IsFinished() && vehicle.GetFuel() >= 1 && vehicle.GetDurability() >= 1) { active++; } }
            if (active < 2) { return true; }
        return false; }
}
