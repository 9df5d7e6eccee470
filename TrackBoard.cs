/*
 * Keeps a looping race track as a list of segments, each holding a grid of cells with
 * Dimensions.Medium rows and Dimensions.Large columns. LoadLayout expands level points into
 * segments, then BuildCollisionMap sets each cell's state from the segment's band count and from a
 * turn direction worked out from the grid coordinates of neighbouring segments. Navigation helpers
 * wrap indices around the loop, count cells between positions across segments and laps, and move
 * positions past blocked cells. RenderTrack then works out screen corners and centres for the
 * cells, segment by segment, carrying the origin and rotation angle between calls in private
 * fields that LoadLayout resets.
 */
using System;
using System.Collections.Generic;
using System.Linq;



using System.Drawing;


/// <summary>
/// Track state is mutable and mostly public: callers read and write the fields directly, and the
/// cursor fields steer both the navigation helpers and which part of the track RenderTrack lays
/// out.
/// </summary>
public sealed class TrackBoard//트랙 관련 클래스
{
    public BufferedGraphics Backbuffer;
    /// <summary>
    /// Each record's Info.Index equals its position in this list after LoadLayout. Most index
    /// helpers wrap modulo Count, and GetSegment is the only one that checks for an empty list,
    /// returning null.
    /// </summary>
    public List<ItemRecord> Segments;
    /// <summary>
    /// Set by LoadLayout, which reads only Settings.LapCount, and only to decide whether the last
    /// point closes the loop. The LapCount field below is not set from it here.
    /// </summary>
    public LevelSettings Settings;

    /// <summary>
    /// Segment index of the cursor. AdvanceForward and StepBack wrap it around the loop, and
    /// RenderTrack chooses its layout window from it.
    /// </summary>
    public int CursorIndex = 0;
    public int PrimaryLane = -1;
    public int TileLimit = 150;

    public int PendingCount = 0;
    /// <summary>
    /// -1 means nothing has been laid out yet. RenderTrack stores 0 or 1 here and skips the work
    /// while the computed mode still matches.
    /// </summary>
    public int LastLayoutMode = -1;
    public TrackKind Kind = TrackKind._3차선;
    /// <summary>
    /// 0 makes RenderTrack lay out every segment in one pass, and makes GetTotalSlots count a
    /// single lap. With 1, ClassifyPosition uses the plain segment index.
    /// </summary>
    public int LapCount = 3;
    /// <summary>
    /// Lap the cursor is on. RenderTrack uses it to retile segment 0 as Goal or Item.
    /// </summary>
    public int CursorLap = 0;
    /// <summary>
    /// Last segment handed to LayoutHexRow. While it is -1, RenderTrack picks a fresh origin and
    /// starts at segment 0.
    /// </summary>
    private int lastLaidOutIndex = -1;
    /// <summary>
    /// Screen point returned by the previous LayoutHexRow call, where the next segment's layout
    /// starts.
    /// </summary>
    private Point layoutOrigin;
    /// <summary>
    /// Running rotation in degrees, moved by plus or minus 60 per turn segment in ApplySegmentAngle
    /// and never wrapped back into a range.
    /// </summary>
    private int layoutAngle = 0;
    public TrackBoard()
    {

        // Only the list is created here. Settings stays null until LoadLayout runs.
        Segments = new List<ItemRecord>();
    }
    /// <summary>
    /// Every 20th segment gets an Item tile. Otherwise a roll of 4 or below from KeyMap.Random(10)
    /// paints a run of 3 segments with a random tile, and the loop then skips ahead past that run.
    /// </summary>
    public void AssignRandomTiles()
    {
        // The bound Count - 1 leaves the final segment's tile untouched.
        for (int index = 0; index < Segments.Count - 1; index++)
        {
            ItemRecord segment = Segments[index];
            if (index % 20 == 0)
            {
                segment.Info.Tile = Session.Item;
            }
            else
            {
                // Bump is written first, so a segment keeps it unless the roll starts a run.
                segment.Info.Tile = Session.Bump;
                if (KeyMap.Random(10) <= 4)
                {
                    // Picks 0 to 5 map to the six run tiles; any other value leaves tileType as
                    // Bump.
                    int pick = KeyMap.Random(6);
                    Session tileType = Session.Bump;
                    if (pick == 0) { tileType = Session.Spring; }
                    if (pick == 1) { tileType = Session.Sand; }
                    if (pick == 2) { tileType = Session.Water; }
                    if (pick == 3) { tileType = Session.Mud; }
                    if (pick == 4) { tileType = Session.Warp; }
                    if (pick == 5) { tileType = Session.Ice; }

                    for (int step = 0; step < 3; step++)
                    {
                        Segments[index].Info.Tile = tileType;
                        index++;
                        // The break keeps index below Count - 1, so a run near the end never
                        // reaches the final segment.
                        if (index >= Segments.Count - 1) { break; }

                    }
                }
            }
        }


    }
    public void ResetTiles()
    {
        // Starting at 1 and stopping before the last index leaves the first and last segments'
        // tiles alone, such as a Goal that LoadLayout put on the last segment.
        for (int index = 1; index < Segments.Count - 1; index++)
        {
            ItemRecord segment = Segments[index];
            Segments[index].Info.Tile = Session.Bump;

        }
    }
    /// <summary>
    /// No bounds check: row must be below Dimensions.Medium and column below Dimensions.Large.
    /// BuildCollisionMap calls this several times per cell and relies on the last call winning.
    /// </summary>
    public void SetCellState(int segmentIndex, int row, int column, CellState state)//테트  셋 콜리젼
    {
        Segments[segmentIndex].Cells[row, column].State = state;
    }
    /// <summary>
    /// The tag groups markers so that ClearCellsByTag can remove all markers with the same tag in
    /// one call.
    /// </summary>
    public void SetCellValues(int segmentIndex, int row, int column, int value, int tag)//테트  셋 콜리젼
    {
        Segments[segmentIndex].Cells[row, column].Marker = value;
        Segments[segmentIndex].Cells[row, column].MarkerTag = tag;
    }
    /// <summary>
    /// Gives 0 for a cell whose marker was cleared by ClearCellsByTag.
    /// </summary>
    public int GetCellValue(int segmentIndex, int row, int column)
    {

        return Segments[segmentIndex].Cells[row, column].Marker;
    }
    //방향 화살표 함수
    public void ClearCellsByTag(int tag)
    {
        for (int segmentIndex = 0; segmentIndex < Segments.Count; segmentIndex++)
        {
            for (int row = 0; row < Dimensions.Medium; row++)
            {
                for (int column = 0; column < Dimensions.Large; column++)
                {
                    if (Segments[segmentIndex].Cells[row, column].MarkerTag == tag)
                    {
                        Segments[segmentIndex].Cells[row, column].Marker = 0;
                    }
                }
            }
        }
    }
    //
    public ZoneKind ClassifyPosition(Status status)
    {
        // Middle is the default, returned when neither end test matches.
        ZoneKind zone = ZoneKind.Middle;
        if (LapCount == 1)
        {
            // Integer division comes first. Example with 62 segments: 62 / 6 = 10, so segments 0
            // to 9 are Front and segments above 50 are Back.
            if (status.Position.Segment < GetSegmentCount() / 6)
            {
                zone = ZoneKind.Front;
            }
            if (status.Position.Segment > GetSegmentCount() / 6 * 5)
            {
                zone = ZoneKind.Back;
            }
        }
        else
        {
            // Outside LapCount 1, position counts across laps: the lap (Laps) times the length, plus
            // the segment. The first and last sixths of the total are classed as Front or Back
            // zones.
            int progress = status.Laps * GetSegmentLength() + status.Position.Segment;
            // Example: 60 segments and 3 laps give 180 slots, so Front is below 30 and Back above
            // 150. Lap 2 at segment 40 gives 160, which is Back. With LapCount 0, GetTotalSlots
            // counts one lap.
            if (progress < GetTotalSlots() / 6) { zone = ZoneKind.Front; }
            if (progress > GetTotalSlots() / 6 * 5) { zone = ZoneKind.Back; }
        }
        return zone;
    }
    private bool IsRowInBand(int band, int row)
    {
        // Rows are grouped into bands of Dimensions.Unit rows, and row / Unit is the band number.
        // With Unit at 4, rows 4 to 7 are band 1.
        if (band == row / Dimensions.Unit)//view 화면 차선에 잡혔나.
        {
            return true;
        }
        return false;
    }
    /// <summary>
    /// Each segment is painted in passes: every cell reset to None, side bands set from the band
    /// count, the turn shape blocked, then whole rows blocked by BandCount. Each SetCellState
    /// overwrites, so a later pass wins over an earlier one.
    /// </summary>
    private void BuildCollisionMap()
    {

        for (int segmentIndex = 0; segmentIndex < Segments.Count; segmentIndex++)
        {
            int rowCount = Dimensions.Medium;
            int bandCount = Segments[segmentIndex].Info.BandCount;
            // Unused bands: the bands across the full width minus BandCount. With 5 bands across
            // and BandCount 3, sideSpace is 2 and halfSpace is 1.
            int sideSpace = Dimensions.Medium / Dimensions.Unit - bandCount;

            for (int row = 0; row < rowCount; row++)
            {
                for (int column = 0; column < Dimensions.Large; column++)
                {
                    this.SetCellState(segmentIndex, row, column, CellState.None);
                    // When the bands fill the full width, the two outermost bands become Hazard
                    // instead of Blocked.
                    if (sideSpace == 0)//1차선
                    {
                        if (this.IsRowInBand(0, row))
                        {
                            this.SetCellState(segmentIndex, row, column, CellState.Hazard);
                        }
                        if (this.IsRowInBand(rowCount / Dimensions.Unit - 1, row))
                        {
                            this.SetCellState(segmentIndex, row, column, CellState.Hazard);
                        }
                    }
                    else
                    {
                        // Otherwise the outermost bands are Blocked and the bands halfSpace in
                        // from each edge are Hazard. With sideSpace 2 that is bands 0 and 4
                        // Blocked, bands 1 and 3 Hazard. With sideSpace 1, halfSpace is 0 and the
                        // later Hazard writes replace Blocked on the edges.
                        int halfSpace = sideSpace / 2;
                        if (this.IsRowInBand(0, row))
                        {
                            this.SetCellState(segmentIndex, row, column, CellState.Blocked);
                        }
                        if (this.IsRowInBand(rowCount / Dimensions.Unit - 1, row))
                        {
                            this.SetCellState(segmentIndex, row, column, CellState.Blocked);
                        }
                        if (this.IsRowInBand(halfSpace, row))
                        {
                            this.SetCellState(segmentIndex, row, column, CellState.Hazard);
                        }
                        if (this.IsRowInBand(rowCount / Dimensions.Unit - 1 - halfSpace, row))
                        {
                            this.SetCellState(segmentIndex, row, column, CellState.Hazard);
                        }
                    }
                }
            }
            // 0, 1 and -1 are stored as Straight, Left and Right in Info.Turn, which layout and
            // the lookahead helpers read later.
            int direction = GetTurnDirection(segmentIndex);
            if (direction == 0)
            {
                Segments[segmentIndex].Info.Turn = InputKind.Straight;
                for (int row = 0; row < rowCount; row++)
                {
                    // A straight segment loses its last rowCount / 2 columns in every row. That
                    // leaves the same number of open columns that LayoutHexRow lays out as its
                    // straight part.
                    for (int column = Dimensions.Large - 1; column >= Dimensions.Large - rowCount / 2; column--)
                    {
                        this.SetCellState(segmentIndex, row, column, CellState.Blocked);
                    }
                }
            }
            if (direction == 1)//좌회전
            {
                Segments[segmentIndex].Info.Turn = InputKind.Left;
                for (int row = 0; row < rowCount; row++)
                {
                    // A left turn blocks everything from column row+2 on. Lower rows keep fewer
                    // cells, which gives the inner side of the corner its shorter length.
                    for (int column = row + 2; column < Dimensions.Large; column++)
                    {
                        this.SetCellState(segmentIndex, row, column, CellState.Blocked);
                    }
                }
            }
            if (direction == -1)//우회전
            {
                Segments[segmentIndex].Info.Turn = InputKind.Right;
                for (int row = 0; row < rowCount; row++)
                {
                    // A right turn blocks the last row columns of each row, so row r keeps Large -
                    // r columns and row 0 keeps them all. LayoutHexRow gives each row the same
                    // count of cells for a right turn: one straight cell plus Large - 1 - r
                    // slanted ones.
                    for (int column = Dimensions.Large - 1; column > Dimensions.Large - 1 - row; column--)
                    {
                        this.SetCellState(segmentIndex, row, column, CellState.Blocked);
                    }
                }
            }
            // Whole-row pass: BandCount 1 blocks every row except the middle one, BandCount 3
            // blocks only the first and last rows, and BandCount 5 breaks out before blocking
            // anything.
            for (int row = 0; row < rowCount; row++)
            {
                if (Segments[segmentIndex].Info.BandCount != 1 || row != rowCount / 2)
                {
                    if (Segments[segmentIndex].Info.BandCount != 3 || row == 0 || row == rowCount - 1)
                    {
                        if (Segments[segmentIndex].Info.BandCount == 5) { break; }
                        for (int column = 0; column < Dimensions.Large; column++)
                        {
                            this.SetCellState(segmentIndex, row, column, CellState.Blocked);
                        }
                    }
                }
            }
        }
    }
    public int GetSegmentCount()
    {
        return Segments.Count;
    }//
    public void FillAllTiles(Session type)
    {
        // A count of -1 means the whole list, starting from 0.
        this.FillTilesRange(0, -1, type);
    }

    public void FillTilesRange(int start, int count, Session type)
    {
        int index;
        int length = count;
        // A negative count stands for Segments.Count, so the fill runs to the end of the list.
        if (length < 0)
        {
            length = Segments.Count;
        }
        for (index = start; index < start + length; index++)
        {
            // The range is cut off at the end of the list and does not wrap. Start 10 with count 5
            // fills 10 to 14.
            if (index >= Segments.Count) { break; }
            Segments[index].Info.Tile = type;
        }
    }

    /// <summary>
    /// Expands level points into segments by stepping one grid unit at a time, diagonals included,
    /// toward each next point. The last point closes the loop back to point 0 unless LapCount is 0, in
    /// which case the final segment is tiled as the line. The course is then laid out afresh.
    /// </summary>
    public void LoadLayout(LevelData level)
    {

        Settings = level.Settings;
        ItemRecord record;
        int pointIndex;
        List<SegmentInfo> points = level.Points;
        Segments.Clear();
        // Resetting these makes the next RenderTrack pick a new origin and start at angle 0. It
        // always lays out again, because -1 never equals the computed mode.
        LastLayoutMode = -1; lastLaidOutIndex = -1; layoutAngle = 0;
        for (pointIndex = 0; pointIndex < points.Count; pointIndex++)
        {

            SegmentInfo next;
            SegmentInfo current = null;
            int gridX, gridY;
            current = null;
            next = null;

            bool add = false;
            // Each point is paired with the one after it, and the last point is paired with point
            // 0 so the course closes into a loop.
            if (pointIndex < points.Count - 1)
            {
                current = points[pointIndex];
                next = points[pointIndex + 1];
            }
            else
            {
                current = points[pointIndex];
                next = points[0];
                if (Settings.LapCount == 0)
                {
                    // This throws when the level has one point and LapCount is 0, because no segment
                    // has been added yet.
                    ItemRecord last = Segments[Segments.Count - 1];
                    // The updated record is written back into the list after its tile changes.
                    last.Info.Tile = Session.Goal;
                    Segments[Segments.Count - 1] = last;
                    break;
                }

            }
            gridX = current.X; gridY = current.Y;

            // Each pass adds a segment at the current grid cell, then moves at most one unit on
            // each axis toward next, diagonals included. The next point itself is not added; it
            // starts the following pair. From (0,0) to (3,1) this adds (0,0), (1,1) and (2,1).
            while ((next.X != gridX || next.Y != gridY) || add)
            {
                record = new ItemRecord();

                record.Info.X = gridX;
                record.Info.Y = gridY;
                // Index matches the list position, which GetNeighbour and ToPosition rely on.
                record.Info.Index = Segments.Count;
                // Band count, tile code and stop id are copied from the pair's starting point, so
                // every segment between two points shares them.
                record.Info.BandCount = points[pointIndex].BandCount;
                record.Info.TileCode = points[pointIndex].TileCode;
                record.Info.StopId = points[pointIndex].StopId;
                if (add) { record.Info.TileCode = next.TileCode; }
                // Codes 0 to 8 map to tiles; any other code leaves Tile unassigned here.
                if (record.Info.TileCode == 0) { record.Info.Tile = Session.Bump; }
                if (record.Info.TileCode == 1) { record.Info.Tile = Session.Spring; }
                if (record.Info.TileCode == 2) { record.Info.Tile = Session.Sand; }
                if (record.Info.TileCode == 3) { record.Info.Tile = Session.Water; }
                if (record.Info.TileCode == 4) { record.Info.Tile = Session.Mud; }
                if (record.Info.TileCode == 5) { record.Info.Tile = Session.Warp; }
                if (record.Info.TileCode == 6) { record.Info.Tile = Session.Item; }
                if (record.Info.TileCode == 7) { record.Info.Tile = Session.Goal; }
                if (record.Info.TileCode == 8) { record.Info.Tile = Session.Ice; }

                Segments.Add(record);
                if (next.X > gridX) { gridX++; }
                if (next.X < gridX) { gridX--; }
                if (next.Y > gridY) { gridY++; }
                if (next.Y < gridY) { gridY--; }
                if (add) { break; }
            }
        }
        // The collision map is built only once every segment exists, because GetTurnDirection
        // reads the neighbours on both sides, wrapping around the ends.
        this.BuildCollisionMap();
    }
    public void ApplyOverrides(List<Grid> grids)
    {
        // A null list rebuilds the collision map from the current segments and their coordinates.
        if (grids == null)
        {
            this.BuildCollisionMap();
            return;
        }
        for (int index = 0; index < grids.Count; index++)
        {
            if (index >= Segments.Count) { break; }
        }
    }
    public List<SegmentInfo> GetSegmentInfos()//전체 트랙리턴
    {
        // The new list holds the same Info objects as the segments, so changes made through it
        // show up on the track.
        List<SegmentInfo> list = new List<SegmentInfo>();
        for (int index = 0; index < Segments.Count; index++)
        {
            list.Add(Segments[index].Info);
        }
        return list;
    }
    /// <summary>
    /// Wraps from the last segment to 0 without touching CursorLap, and always returns false.
    /// </summary>
    public bool AdvanceForward()
    {
        int next = OffsetFromCursor(1);
        CursorIndex = next;


        return false;
    }
    public int GetCursorIndex()
    {
        return CursorIndex;
    }
    public void SetCursor(int index, int lap)
    {
        // No range check. The navigation helpers wrap indices taken relative to this cursor.
        CursorIndex = index;
        CursorLap = lap;
    }
    public bool StepBack()
    {
        // Wraps from 0 to the last segment, and always returns false.
        int previous = OffsetFromCursor(-1);
        CursorIndex = previous;
        return false;
    }
    public int WrapIndex(int index)
    {
        // Works for index down to -Count. With 10 segments, -3 gives 7 and 13 gives 3.
        if (index < 0) { index += Segments.Count; }
        if (index < Segments.Count) { return index; }
        return index % Segments.Count;
    }
    public ItemRecord GetSegmentWrapped(int index)
    {
        int wrapped = index;
        // Same wrapping as WrapIndex, but the record is returned instead of the index.
        if (index < 0) { index += Segments.Count; wrapped = index; }
        if (index >= Segments.Count) { wrapped = index % Segments.Count; }
        return Segments[wrapped];
    }
    public bool IsWithinRadius(int index, int centre, int radius)
    {
        // Holds centre - i and centre + i for i from 0 to radius - 1, each wrapped once, so only
        // indices less than radius away match. Centre 0, radius 2, 10 segments gives 0, 9, 0, 1.
        // Radius 0 gives an empty array and always false.
        int[] candidates = new int[radius * 2];
        int i = 0;
        for (; i < radius; i++)
        {
            candidates[i] = centre - i;
            candidates[i + radius] = centre + i;
            if (candidates[i] < 0) { candidates[i] = candidates[i] + Segments.Count; }
            if (candidates[i + radius] >= Segments.Count) { candidates[i + radius] = candidates[i + radius] - Segments.Count; }
        }
        i = 0;
        for (; i < candidates.Length; i++)
        {
            if (index == candidates[i]) { return true; }
        }
        return false;
    }
    public int OffsetFromCursor(int offset)
    {
        return OffsetIndex(CursorIndex, offset);
    }
    public int OffsetIndex(int index, int offset)
    {
        int result = index;
        result += offset;
        // With 10 segments, index 9 plus 3 gives 2, and index 1 minus 3 gives 8. Offsets below
        // -Count stay negative.
        if (result < 0) { result = Segments.Count + result; }
        if (result >= Segments.Count) { result %= Segments.Count; }
        return result;
    }
    public ItemRecord GetNeighbour(ItemRecord record, int offset)
    {
        // Uses the record's stored Info.Index rather than searching the list for it.
        int index = record.Info.Index;
        index = OffsetIndex(index, offset);
        return Segments[index];

    }
    public Location ToPosition(SegmentInfo info)
    {
        // Grid X becomes Across, Y becomes Along and Height becomes Layer, with Segment taken from
        // the stored index.
        return new Location { Segment = info.Index, Across = info.X, Layer = info.Height, Along = info.Y };
    }
    public SegmentInfo GetStepSegment(Location position, int rowOffset, int steps)
    {
        return ComputeSegmentAt(position.Segment, position.Across, position.Along, rowOffset, steps);
    }
    /// <summary>
    /// Clamps the row into the grid, then moves one column per step. Running past the last column
    /// or onto a Blocked cell moves to column 0 of the next segment, wrapping to segment 0 without
    /// counting laps. With Large at 6, column 4 and 3 steps give column 5, then column 0 of the
    /// next segment, then column 1. The result puts the row in X and the column in Y.
    /// </summary>
    public SegmentInfo ComputeSegmentAt(int segmentIndex, int row, int column, int rowOffset, int steps)
    {
        int segment, targetRow, targetColumn;
        SegmentInfo result;
        int step, rowCount;
        Cell[,] cells;
        SegmentInfo info;
        // The grid and info are fetched once for segmentIndex: the Blocked test reads this grid
        // and the returned Tile comes from this info.
        cells = GetCellGrid(segmentIndex);
        info = GetSegmentInfo(segmentIndex);
        result = new SegmentInfo();
        segment = segmentIndex;
        targetRow = row + rowOffset;
        targetColumn = column;
        rowCount = GetRowCount(segmentIndex);
        if (targetRow < 0) { targetRow = 0; }
        if (targetRow > rowCount - 1) { targetRow = rowCount - 1; }
        for (step = 0; step < steps; step++)
        {
            targetColumn = targetColumn + 1;
            if (targetColumn > Dimensions.Large - 1)
            {
                segment = segment + 1;
                targetColumn = 0;
            }
            else
            {
                if (cells[targetRow, targetColumn].State == CellState.Blocked)
                {
                    segment = segment + 1;
                    targetColumn = 0;
                }
            }
            if (segment >= Segments.Count) { segment = 0; }
        }
        result.Index = segment;
        result.X = targetRow;
        result.Y = targetColumn;
        result.Tile = info.Tile;
        return result;
    }
    public SegmentInfo GetSegmentInfo(int index)
    {
        ItemRecord record = GetSegment(index);
        if (record == null)
        {
            return null;
        }
        return record.Info;
    }
    /// <summary>
    /// Always Dimensions.Medium; the record fetched is not consulted.
    /// </summary>
    public int GetRowCount(int index)
    {
        ItemRecord record = GetSegment(index);
        return Dimensions.Medium;
    }
    public int GetBandCount(int index)
    {
        ItemRecord record = GetSegment(index);
        if (record == null)
        {
            // An empty track reports the full number of bands across.
            return Dimensions.Medium / Dimensions.Unit;
        }
        return record.Info.BandCount;
    }
    public SegmentInfo GetSegmentData(int index)
    {
        ItemRecord record = GetSegment(index);
        if (record == null)
        {
            return null;
        }
        return record.Info;
    }
    public Cell[,] GetCellGrid(int index)
    {
        ItemRecord record = GetSegment(index);
        if (record == null)
        {
            return null;
        }
        return record.Cells;
    }
    public Cell[,] GetCellGridAt(int index)
    {
        ItemRecord record = GetSegment(index);
        if (record == null)
        {
            return null;
        }
        return record.Cells;
    }
    public Cell GetCellAt(Location position)
    {
        // Along is passed on as the step count.
        return FindCell(position.Segment, position.Across, position.Along);
    }
    /// <summary>
    /// The segment argument is an offset from CursorIndex, because GetSegmentAhead adds the cursor.
    /// Each step reads the cell at the current column; a Blocked cell moves to column 0 of the next
    /// segment first. With 0 steps a default Cell comes back.
    /// </summary>
    public Cell FindCell(int segmentIndex, int row, int steps)
    {
        int column;
        int current = segmentIndex;
        column = 0;
        int step;
        ItemRecord record;
        Cell found = new Cell();
        for (step = 0; step < steps; step++)
        {
            record = GetSegmentAhead(current);
            if (record.Cells[row, column].State == CellState.Blocked)
            {
                current = OffsetIndex(current, 1);
                column = 0;
                record = GetSegmentAhead(current);
            }
            found = record.Cells[row, column];
            column = column + 1;
        }
        return found;
    }

    public ItemRecord GetSegment(int index)
    {
        int wrapped = index;
        // An empty track gives null. Otherwise one addition brings back a negative index and
        // modulo handles the rest: with 10 segments, -1 gives 9 and 25 gives 5.
        if (Segments.Count == 0) { return null; }
        if (wrapped < 0) { wrapped += Segments.Count; }
        if (wrapped >= Segments.Count) { wrapped %= Segments.Count; }
        return Segments[wrapped];
    }

    public ItemRecord GetCurrentSegment()
    {
        return GetSegmentAhead(0);
    }
    public ItemRecord GetSegmentAhead(int offset)
    {
        // Negative offsets look behind the cursor, and GetSegment wraps the sum.
        int index = CursorIndex + offset;
        return GetSegment(index);
    }
    /// <summary>
    /// Returns whichever of first - second or second - first is non-negative and below the track
    /// length, or the length when neither is. With 10 segments, 7 and 3 give 4. The shorter way
    /// around the loop is not tried.
    /// </summary>
    public int GetShortestSpan(int first, int second)
    {
        int i;
        int span = 0;
        int[] differences = new int[2 * 2];
        differences[0] = first - second;
        differences[1] = second - first;
        span = GetSegmentLength();
        for (i = 0; i < 2; i++)
        {
            if (differences[i] >= 0 && differences[i] < span)
            {
                span = differences[i];
            }
        }
        return span;
    }

    public int MeasureRouteDistance(Route route, Target target)
    {
        Route targetRoute = new Route();
        // The target's position is copied into a fresh Route so it can be measured like another
        // route.
        targetRoute.GetPosition().CopyFrom(target.GetPosition());
        return this.MeasureSignedDistance(route, targetRoute);
    }

    /// <summary>
    /// Signed cell distance between routes. The sign is -1 when the second route's GetLaps() is
    /// larger. The loop takes whole laps off from.Segment, at most 100 of them, until it is within one
    /// lap of to.
    /// </summary>
    public int MeasureSignedDistance(Route first, Route second)
    {
        int i;
        int sign = 1;
        if (first.GetLaps() == second.GetLaps())
        {
            // On the same lap the result is never negative, because CountCellsBetween only counts
            // up.
            return MeasureSameLapDistance(first, second);
        }
        Location from = first.GetPositionOverLaps();
        Location to = second.GetPositionOverLaps();
        if (second.GetLaps() > first.GetLaps())
        {
            from = second.GetPositionOverLaps();
            to = first.GetPositionOverLaps();
            sign = -1;
        }
        // Example with 50 segments: from.Segment 125 and to.Segment 20 go to 75, then 25, and stop
        // because 5 is below 50.
        for (i = 0; i < 100; i++)
        {
            if (from.Segment - to.Segment < Segments.Count) { break; }
            from.Segment -= Segments.Count;
        }
        return this.CountCellsBetween(from, to) * sign;
    }
    public int MeasureSameLapDistance(Route first, Route second)//차선거리를 리턴
    {
        // The route with the lower GetPlace value is passed as the from position.
        if (first.GetPlace() > second.GetPlace())
        {
            return this.CountCellsBetween(second.GetPositionOverLaps(), first.GetPositionOverLaps());
        }
        return this.CountCellsBetween(first.GetPositionOverLaps(), second.GetPositionOverLaps());
    }
    /// <summary>
    /// Counts the free cells along row to.Across from the lower position to the higher one, stopping
    /// each segment at its first blocked cell. Dividing by Unit gives the distance in whole Units.
    /// </summary>
    public int CountCellsBetween(Location from, Location to)
    {
        int i, column;
        int count = 0;
        new Cell();
        int segmentSpan = to.Segment;
        // Plain segment difference, capped at the track length by GetShortestSpan.
        segmentSpan = GetShortestSpan(to.Segment, from.Segment);
        int endColumn = from.Along;
        int startColumn = to.Along;
        // Positions are ordered by Segment*100 + Along, which assumes Along stays below 100.
        if (to.Segment * 100 + to.Along > from.Segment * 100 + from.Along)
        {
            endColumn = to.Along;
            startColumn = from.Along;
        }
        // Walks forward from to.Segment over span + 1 segments, along row to.Across. Example with
        // Large 6 and nothing blocked: to at segment 3 column 2, from at segment 5 column 1. That
        // counts 4 cells in segment 3, 6 in segment 4 and 1 in segment 5, 11 in all.
        for (i = 0; i <= segmentSpan; i++)
        {
            int segmentIndex = OffsetIndex(to.Segment, i);
            ItemRecord segment = GetSegment(segmentIndex);
            int start = 0;
            if (i == 0)
            {
                start = startColumn;
            }
            for (column = start; column < Dimensions.Large; column++)
            {
                if ((i == segmentSpan && column >= endColumn) || segment.Cells[to.Across, column].State == CellState.Blocked)
                {
                    break;
                }
                count = count + 1;
            }
        }
        // Integer division drops the remainder, so fewer than Unit cells count as 0.
        return count / Dimensions.Unit;
    }
    public int NormalizeIndex(int index)
    {
        int result = index;
        // Removes whole track lengths one at a time. With 50 segments, 120 becomes 70, then 20.
        // Negative input comes back unchanged.
        while (result >= GetSegmentLength())
        {
            result -= GetSegmentLength();
        }
        return result;
    }
    public int CircularDistance(int first, int second)
    {
        int normalizedFirst = NormalizeIndex(first);
        int normalizedSecond = NormalizeIndex(second);
        // Plain absolute difference after normalizing, without going around the loop. With 50
        // segments, 48 and 2 give 46.
        if (normalizedFirst >= normalizedSecond)
        {
            return normalizedFirst - normalizedSecond;
        }
        return normalizedSecond - normalizedFirst;
    }
    public Location ComputeOffset(Location from, Location to)
    {
        Location result = new Location();
        Location lower, upper, end;
        Location start = new Location();
        end = new Location();
        end.Segment = GetSegmentCount();
        new Cell();
        // Across stays signed (to minus from). Along is signed only when both positions share a
        // segment and is made positive otherwise.
        result.Across = to.Across - from.Across;
        if (from.Segment == to.Segment)
        {
            result.Along = to.Along - from.Along;
        }
        else
        {
            lower = new Location();
            upper = new Location();
            if (to.Segment > from.Segment)
            {
                lower.CopyFrom(from);
                upper.CopyFrom(to);
            }
            else
            {
                lower.CopyFrom(to);
                upper.CopyFrom(from);
            }
            // Example with 60 segments: segments 10 and 20 are under half the track apart and are
            // counted directly. Segments 5 and 50 are counted from 50 up to the end marker plus
            // from the start marker up to 5.
            if (upper.Segment - lower.Segment < GetSegmentCount() / 2)
            {
                result.Along = CountPathCells(upper, lower);
            }
            else
            {
                result.Along = CountPathCells(end, upper);
                result.Along = result.Along + CountPathCells(lower, start);
            }
            if (result.Along < 0)
            {
                result.Along = -result.Along;
            }
        }
        return result;
    }
    /// <summary>
    /// Counts cells along row from.Across, moving forward from to up to from. The count starts at
    /// -1, so the first cell reached adds nothing. With Large 6, to at segment 2 column 1 and from
    /// at segment 3 column 2 give 5 plus 3 cells, which is 7.
    /// </summary>
    public int CountPathCells(Location from, Location to)
    {
        int i, column;
        int count = -1;
        int span = from.Segment - to.Segment;
        for (i = 0; i <= span; i++)
        {
            int segmentIndex = OffsetIndex(to.Segment, i);
            ItemRecord segment = GetSegment(segmentIndex);
            for (column = 0; column < Dimensions.Large; column++)
            {
                if (i != 0 || column >= to.Along)
                {
                    if ((i == span) && (column > from.Along))
                    {
                        break;
                    }
                    else if (segment.Cells[from.Across, column].State == CellState.Blocked)
                    {
                        break;
                    }
                    count++;
                }
            }
        }
        // A count still at -1 means nothing was counted, for example because from lies behind to.
        // The walk is then repeated from from up to to, and a positive result is negated to mark
        // the direction.
        if (count < 0)
        {
            span = to.Segment - from.Segment;
            for (i = 0; i <= span; i++)
            {
                int segmentIndex = OffsetIndex(from.Segment, i);
                ItemRecord segment = GetSegment(segmentIndex);
                for (column = 0; column < Dimensions.Large; column++)
                {
                    if (i != 0 || column >= from.Along)
                    {
                        if ((i == span) && (column > to.Along))
                        {
                            break;
                        }
                        else if (segment.Cells[to.Across, column].State == CellState.Blocked)
                        {
                            break;
                        }
                        count++;
                    }
                }
            }
            if (count > 0)
            {
                count = -count;
            }
        }
        return count;
    }
    public int GetCurrentTurnClass()
    {
        return GetTurnDirection(CursorIndex);
    }
    /// <summary>
    /// Sign of the 2D cross product of the vectors from the middle segment to its two neighbours,
    /// wrapping at both ends. Previous (0,0), current (1,0), next (1,1) give (-1)(1) - (0)(0) = -1,
    /// which BuildCollisionMap treats as Right.
    /// </summary>
    public int GetTurnDirection(int index)
    {
        int i;
        Point[] points = new Point[3];
        int cross;

        for (i = 0; i < 3; i++)
        {
            int neighbour = index + i - 1;
            if (neighbour < 0) { neighbour = Segments.Count - 1; }
            if (neighbour >= Segments.Count) { neighbour = 0; }

            SegmentInfo info = Segments[neighbour].Info;
            points[i].X = info.X;
            points[i].Y = info.Y;
        }

        cross = ((points[0].X - points[1].X) * (points[2].Y - points[1].Y)) - ((points[0].Y - points[1].Y) * (points[2].X - points[1].X));
        if (cross < 0)
        {
            return -1;
        }
        else if (cross > 0)
        {
            return 1;
        }
        return 0;
    }
    public int ComputeTurnAngle()//로드 경사에 의한 회전 각도값
    {
        double angle;
        // GetSegmentData takes absolute indices wrapped by GetSegment, so these are the last
        // segment, segment 0 and segment 1.
        SegmentInfo previousInfo = GetSegmentData(-1);
        SegmentInfo currentInfo = GetSegmentData(0);
        SegmentInfo nextInfo = GetSegmentData(1);
        double baseAngle;

        Point previousPoint = new Point(previousInfo.X, previousInfo.Y);
        Point currentPoint = new Point(currentInfo.X, currentInfo.Y);
        Point nextPoint = new Point(nextInfo.X, nextInfo.Y);
        Point toPrevious = new Point(previousPoint.X - currentPoint.X, previousPoint.Y - currentPoint.Y);
        Point toNext = new Point(nextPoint.X - currentPoint.X, nextPoint.Y - currentPoint.Y);
        baseAngle = Math.Atan2(toPrevious.Y, toPrevious.X);
        // The difference between the two directions is wrapped into -180 to 180 degrees. Previous
        // (0,0), current (1,0), next (2,0) give 0 - π, which is -180. Next at (1,1) gives π/2 - π,
        // which is -90.
        angle = Math.Atan2(toNext.Y, toNext.X) - baseAngle;
        if (angle > Math.PI)
        {
            angle -= 2.0d * Math.PI;
        }
        else if (-Math.PI > angle)
        {
            angle += 2.0d * Math.PI;
        }
        // The cast to int drops the fraction, rounding toward zero.
        return (int)((angle / Math.PI) * 180d);

    }
    public int AdvancePosition(ref Location position, ref int lap)
    {
        return this.AdvanceCellPosition(ref position.Segment, ref position.Across, ref position.Along, ref lap);
    }
    /// <summary>
    /// Does not advance the column itself; it clamps the row and moves to the next segment when the
    /// column is past the grid or Blocked. It returns -1 or 1 for the side the row was clamped on,
    /// 0 otherwise. Passing the last segment wraps to 0 and adds a lap.
    /// </summary>
    public int AdvanceCellPosition(ref int segment, ref int row, ref int column, ref int lap)//이동방향에 의하여 집입과 출입방향에 유용
    {
        int clampSide = 0;
        Cell[,] cells;
        int margin;
        bool pastEnd;
        cells = GetCellGrid(segment);
        // Half the rows outside the used bands on each side. With Medium 20, Unit 4 and BandCount
        // 3, the margin is 4 and rows 4 to 15 are allowed.
        margin = Dimensions.Medium - GetBandCount(segment) * Dimensions.Unit;
        margin /= 2;
        pastEnd = false;
        if (row < margin) { row = margin; clampSide = -1; }
        if (row > Dimensions.Medium - margin - 1) { row = Dimensions.Medium - margin - 1; clampSide = 1; }
        if (column > Dimensions.Large - 1)
        {
            pastEnd = true;
        }
        else if (cells[row, column].State == CellState.Blocked)
        {
            pastEnd = true;
        }
        if (pastEnd)
        {
            segment = segment + 1;
            if (segment >= GetSegmentCount())
            {
                lap = lap + 1;
                segment = 0;
            }
            column = 0;
        }
        return clampSide;
    }

    public InputKind GetSegmentTurn(int index)
    {
        return GetSegment(index).Info.Turn;
    }
    public InputKind GetLookaheadTurn(int index, int distance)
    {
        int i;
        ItemRecord record;
        // Returns the first turn found among the segments index+1 to index+distance. If all are
        // straight, the turn of segment index+distance+1 is returned whatever it is.
        for (i = 1; i < distance + 1; i++)
        {
            record = GetSegment(index + i);
            if (record.Info.Turn != InputKind.Straight) { return record.Info.Turn; }
        }
        record = GetSegment(index + i);
        return record.Info.Turn;
    }


    public Session GetSegmentTile(int index)
    {
        return GetSegment(index).Info.Tile;
    }
    public Session GetLookaheadTile(int index, int distance)
    {
        int i = 1;
        // With distance 1 or more this returns the tile of segment index+1. With distance 0 or
        // below it returns Bump.
        while (i < distance + 1)
        {
            return GetSegment(index + i).Info.Tile;
        }
        return Session.Bump;
    }
    //
    public CellState GetCellStateDefault(int index, int offset, int band)
    {
        // Straight leaves the band where it is.
        return this.GetCellStateForKind(index, offset, band, InputKind.Straight);
    }
    /// <summary>
    /// Shifts the band by one to the side of kind, clamps it to the band range, and reads
    /// the state at that band's middle row in column 0.
    /// </summary>
    public CellState GetCellStateForKind(int index, int offset, int band, InputKind kind)
    {
        int shiftedBand;

        shiftedBand = band;
        int rowCount = GetRowCount(index);
        if (kind == InputKind.Right)
        {
            shiftedBand++;
        }
        if (kind == InputKind.Left)
        {
            shiftedBand--;
        }
        if (shiftedBand < 0)
        {
            shiftedBand = 0;
        }
        if (shiftedBand >= rowCount / Dimensions.Unit)
        {
            shiftedBand = rowCount / Dimensions.Unit - 1;
        }
        // The middle row of the band: with Unit 4, band 2 reads row 10. The row count comes from
        // index, but the cell is read from segment index+offset.
        int row = (shiftedBand * Dimensions.Unit) + (Dimensions.Unit / 2);
        return GetSegment(index + offset).Cells[row, 0].State;
    }
    /// <summary>
    /// Left moves each of the eight Direction2 values one place along a fixed cycle and Right moves
    /// it the opposite way, so Left followed by Right gives back the start. Any other kind or value
    /// is returned unchanged.
    /// </summary>
    private Direction2 RotateDirection(Direction2 direction, InputKind kind)
    {
        if (kind == InputKind.Left)
        {
            if (direction == Direction2._왼쪽방향) { return Direction2._밑쪽방향; }
            if (direction == Direction2._밑쪽방향) { return Direction2._오른쪽끝; }
            if (direction == Direction2._오른쪽끝) { return Direction2._오른쪽아래끝; }
            if (direction == Direction2._오른쪽아래끝) { return Direction2._오른쪽위끝; }
            if (direction == Direction2._오른쪽위끝) { return Direction2._위쪽방향; }
            if (direction == Direction2._위쪽방향) { return Direction2._오른쪽방향; }
            if (direction == Direction2._오른쪽방향) { return Direction2._아래쪽방향; }
            if (direction == Direction2._아래쪽방향) { return Direction2._왼쪽방향; }
        }
        if (kind == InputKind.Right)
        {
            if (direction == Direction2._왼쪽방향) { return Direction2._아래쪽방향; }
            if (direction == Direction2._아래쪽방향) { return Direction2._오른쪽방향; }
            if (direction == Direction2._오른쪽방향) { return Direction2._위쪽방향; }
            if (direction == Direction2._위쪽방향) { return Direction2._오른쪽위끝; }
            if (direction == Direction2._오른쪽위끝) { return Direction2._오른쪽아래끝; }
            if (direction == Direction2._오른쪽아래끝) { return Direction2._오른쪽끝; }
            if (direction == Direction2._오른쪽끝) { return Direction2._밑쪽방향; }
            if (direction == Direction2._밑쪽방향) { return Direction2._왼쪽방향; }
        }
        return direction;
    }
    /// <summary>
    /// Right adds 60 and Left subtracts 60 from the running angle, and every cell of the segment
    /// gets the result. On a turn, column 0 of each row instead copies the Angle of the previous
    /// segment's cell at [4,5]. The return value becomes the rotAngle for the next segment.
    /// </summary>
    private int ApplySegmentAngle(int segmentIndex, int angle)
    {
        int newAngle = angle;
        int i, j;
        ItemRecord current, previous;
        int previousIndex = OffsetIndex(segmentIndex, -1);
        current = Segments[segmentIndex];
        previous = Segments[previousIndex];
        int rowCount = GetRowCount(segmentIndex);
        if (current.Info.Turn == InputKind.Right)
        {
            newAngle += 60;
        }
        if (current.Info.Turn == InputKind.Left)
        {
            newAngle -= 60;
        }
        for (i = 0; i < rowCount; i++)
        {
            for (j = 0; j < Dimensions.Large; j++) { Segments[segmentIndex].Cells[i, j].Angle = newAngle; }
            if ((current.Info.Turn == InputKind.Right) || (current.Info.Turn == InputKind.Left))
            {
                Segments[segmentIndex].Cells[i, 0].Angle = previous.Cells[4, 5].Angle;
            }
        }
        return newAngle;
    }
    private void ResetAllSegments()
    {
        foreach (ItemRecord record in Segments)
        {
            record.ClearLaidOut();
        }
    }
    /// <summary>
    /// Clears only the flags; corners and centres stay as they were.
    /// </summary>
    public void ClearLaidOutFlags()
    {
        foreach (ItemRecord record in Segments)
        {
            record.LaidOut = false;
        }
    }

    /// <summary>
    /// Builds the four screen corners of every cell in one segment, starting from (originX,
    /// originY), and returns the point where the next segment begins. The straight part uses square
    /// cells; turn parts use slanted cells whose height is cellHeight*sqrt(3)/2.
    /// </summary>
    public System.Drawing.Point LayoutHexRow(int segmentIndex, int originX, int originY, float cellWidth, float cellHeight, InputKind turn, int rotAngle)
    {
        Point[] corners;
        int row, column;
        ItemRecord segment;
        Point[] cellCorners;

        // Height of an equilateral triangle with side cellHeight; the slanted cells use it as their
        // vertical step.
        float slantHeight = (float)((cellHeight / 2f) * Math.Sqrt(3d));
        Point endPoint;
        int straightColumns;//기준로드

        endPoint = new Point();

        segment = Segments[segmentIndex];

        int rowCount = GetRowCount(segmentIndex);

        Point zeroPoint;
        Point[] startCorners = new Point[] { new Point(originX, originY), new Point(originX, originY), new Point(originX, originY), new Point(originX, originY) };
        corners = new Point[4];

        // A turn lays out one straight column (column 0) before its slanted columns. A straight
        // segment gets Large - rowCount + ceil(rowCount / 2) columns. With Large 10 and 5 rows
        // that is 8, the same 8 columns that BuildCollisionMap leaves open.
        straightColumns = 1;
        if (turn == InputKind.Straight)
        {
            straightColumns = Dimensions.Large - rowCount + (int)Math.Ceiling(rowCount / 2f);
        }

        // Rows step right along X by cellWidth and columns step up on screen by cellHeight. Corner
        // 0 is bottom-left, 1 bottom-right, 2 top-right and 3 top-left.
        for (row = 0; row < rowCount; row++)
        {
            for (column = 0; column < straightColumns; column++)
            {
                zeroPoint = new Point(0, 0); corners[0] = zeroPoint; corners[1] = zeroPoint; corners[2] = zeroPoint; corners[3] = zeroPoint;

                corners[0].X = startCorners[0].X + (int)(cellWidth * row);
                corners[0].Y = startCorners[0].Y - (int)(cellHeight * column);
                corners[1].X = corners[0].X + (int)cellWidth;
                corners[1].Y = corners[0].Y;
                corners[2].X = corners[1].X;
                corners[2].Y = corners[1].Y - (int)cellHeight;
                corners[3].X = corners[0].X;
                corners[3].Y = corners[0].Y - (int)cellHeight;

                for (int corner = 0; corner < 4; corner++)
                {
                    segment.Cells[row, column].Corners[corner] = corners[corner];
                }
            }
        }

        if ((turn == InputKind.Right) || (turn == InputKind.Left))
        {
            int ty, tx;
            tx = startCorners[0].X;
            ty = startCorners[0].Y - ((int)(cellHeight * straightColumns));

            for (row = 0; row < rowCount; row++)
            {
                // Row r gets Large - 1 - r slanted cells, placed from column 1 on. For a left turn
                // the rows are mirrored through layoutRow.
                for (column = 0; column < Dimensions.Large - 1 - row; column++)
                {

                    int layoutRow = row;
                    for (int corner = 0; corner < 4; corner++)
                    {
                        corners[corner] = new Point(0, 0);
                    }
                    if (turn == InputKind.Left)
                    {
                        layoutRow = rowCount - 1 - row;
                    }
                    // Each slanted column moves half a cell width sideways and slantHeight up.
                    // Left then subtracts a full width per column, so its cells lean the other way
                    // by half a width.
                    corners[0].X = tx + (int)((cellWidth * layoutRow) + ((cellWidth / 2d) * column));
                    corners[0].Y = ty - (int)(slantHeight * column);
                    if (turn == InputKind.Left)
                    {
                        corners[0].X -= (int)(cellWidth * column);
                    }
                    corners[1].X = corners[0].X + (int)(cellWidth / 2f);
                    corners[1].Y = corners[0].Y + (int)slantHeight;
                    corners[2].X = corners[0].X + (int)cellWidth;
                    corners[2].Y = corners[0].Y;
                    corners[3].X = corners[1].X;
                    corners[3].Y = corners[0].Y - (int)slantHeight;

                    // From the second slanted cell on, corners are copied from neighbouring cells
                    // already placed, so adjacent cells share edges without rounding gaps. The
                    // indices column+straightColumns±1 depend on straightColumns being 1 for turns.
                    if (turn == InputKind.Left)
                    {
                        if (column > 0)
                        {
                            if (row == 0)
                            {
                                corners[1].X = segment.Cells[layoutRow, column + straightColumns - 1].Corners[0].X;
                                corners[1].Y = segment.Cells[layoutRow, column + straightColumns - 1].Corners[0].Y;
                                corners[2].X = segment.Cells[layoutRow, column + straightColumns - 1].Corners[3].X;
                                corners[2].Y = segment.Cells[layoutRow, column + straightColumns - 1].Corners[3].Y;
                            }
                            else
                            {
                                corners[3].X = segment.Cells[layoutRow + 1, column + straightColumns + 1].Corners[0].X;
                                corners[3].Y = segment.Cells[layoutRow + 1, column + straightColumns + 1].Corners[0].Y;
                                corners[2].X = segment.Cells[layoutRow + 1, column + straightColumns + 1].Corners[1].X;
                                corners[2].Y = segment.Cells[layoutRow + 1, column + straightColumns + 1].Corners[1].Y;
                                corners[1].X = segment.Cells[layoutRow, column + straightColumns - 1].Corners[0].X;
                                corners[1].Y = segment.Cells[layoutRow, column + straightColumns - 1].Corners[0].Y;
                            }
                        }
                    }
                    else
                    {
                        if (column > 0)
                        {
                            if (layoutRow == 0)
                            {
                                corners[0].X = segment.Cells[layoutRow, column + straightColumns - 1].Corners[3].X;
                                corners[0].Y = segment.Cells[layoutRow, column + straightColumns - 1].Corners[3].Y;
                                corners[1].X = segment.Cells[layoutRow, column + straightColumns - 1].Corners[2].X;
                                corners[1].Y = segment.Cells[layoutRow, column + straightColumns - 1].Corners[2].Y;
                            }
                            else
                            {
                                corners[3].X = segment.Cells[layoutRow - 1, column + straightColumns + 1].Corners[2].X;
                                corners[3].Y = segment.Cells[layoutRow - 1, column + straightColumns + 1].Corners[2].Y;
                                corners[0].X = segment.Cells[layoutRow - 1, column + straightColumns + 1].Corners[1].X;
                                corners[0].Y = segment.Cells[layoutRow - 1, column + straightColumns + 1].Corners[1].Y;
                                corners[1].X = segment.Cells[layoutRow, column + straightColumns - 1].Corners[2].X;
                                corners[1].Y = segment.Cells[layoutRow, column + straightColumns - 1].Corners[2].Y;
                            }
                        }
                    }

                    for (int corner = 0; corner < 4; corner++)
                    {
                        // Slanted cells are stored after the straight column, at column +
                        // straightColumns.
                        segment.Cells[layoutRow, column + straightColumns].Corners[corner] = corners[corner];
                    }

                }
            }
        }

        // Only open cells get RowCorners, rotation and a centre. RowCorners is copied before
        // rotation and overwritten column by column, so it ends with the unrotated corners of the
        // row's last open column.
        for (row = 0; row < rowCount; row++)
        {
            for (column = 0; column < Dimensions.Large; column++)
            {
                if (segment.Cells[row, column].State != CellState.Blocked)
                {
                    cellCorners = segment.Cells[row, column].Corners;

                    for (int corner = 0; corner < 4; corner++)
                    {
                        segment.RowCorners[row, corner].X = cellCorners[corner].X;
                        segment.RowCorners[row, corner].Y = cellCorners[corner].Y;
                    }

                    if (rotAngle != 0)
                    {
                        for (int corner = 0; corner < 4; corner++)
                        {
                            // A corner sitting on the origin is skipped; its offset is (0,0), and
                            // ToPolar would then take Atan of 0/0, which is NaN.
                            if ((cellCorners[corner].X != startCorners[0].X) || (cellCorners[corner].Y != startCorners[0].Y))
                            {
                                float rotatedX = cellCorners[corner].X;
                                float rotatedY = cellCorners[corner].Y;// 포인트를 회전합니다.
                                float radians = (float)Math.PI * rotAngle / 180.0f;
                                this.RotatePoint(cellCorners[corner].X, cellCorners[corner].Y, startCorners[0].X, startCorners[0].Y, radians, out rotatedX, out rotatedY);

                                cellCorners[corner].X = (int)rotatedX;
                                cellCorners[corner].Y = (int)rotatedY;
                            }
                        }
                        segment.Cells[row, column].Corners = cellCorners;
                    }


                    // Twice the triangle areas on each side of diagonal 1 to 3, halved with
                    // integer division. Their ratio gives where diagonal 0 to 2 crosses it. Square
                    // corners (0,0), (10,0), (10,-10), (0,-10) give -50 and -50, so the centre is
                    // halfway along, at (5,-5).
                    int firstArea = ((cellCorners[3].X - cellCorners[1].X) * (cellCorners[0].Y - cellCorners[1].Y) - (cellCorners[3].Y - cellCorners[1].Y) * (cellCorners[0].X - cellCorners[1].X)) / 2;
                    int secondArea = ((cellCorners[3].X - cellCorners[1].X) * (cellCorners[1].Y - cellCorners[2].Y) - (cellCorners[3].Y - cellCorners[1].Y) * (cellCorners[1].X - cellCorners[2].X)) / 2;
                    if (firstArea != 0 && secondArea != 0)
                    {
                        segment.Cells[row, column].Centre.X = (cellCorners[0].X + (cellCorners[2].X - cellCorners[0].X) * firstArea / (firstArea + secondArea));
                        segment.Cells[row, column].Centre.Y = (cellCorners[0].Y + (cellCorners[2].Y - cellCorners[0].Y) * firstArea / (firstArea + secondArea));
                        if ((segment.Cells[row, column].Centre.X == 0) && (segment.Cells[row, column].Centre.Y == 0)) { segment.Cells[row, column].Centre.Y = 0; }
                    }
                }
            }
        }

        Segments[segmentIndex] = segment;

        // The returned point is where the next segment starts. Straight uses the top-left of row
        // 0's last straight cell, Right the top-left of row 0's last column, and Left the top-left
        // of row 0's first column.
        if (turn == InputKind.Straight)
        {
            endPoint = segment.Cells[0, straightColumns - 1].Corners[3];
        }
        else if (turn == InputKind.Right)
        {
            endPoint = segment.Cells[0, Dimensions.Large - 1].Corners[3];
        }
        else if (turn == InputKind.Left)
        {
            endPoint = segment.Cells[0, 0].Corners[3];
        }

        return endPoint;
    }

    /// <summary>
    /// Lays out a segment by stacking cells onto the first column of segment previousIndex, then
    /// rotates them. Straight segments fill only columns Large/2 down to 0.
    /// </summary>
    public Point LayoutRowPoints(int segmentIndex, int previousIndex, int cellWidth, int cellHeight, InputKind turn, int rotAngle)
    {
        int row, column, corner;
        Point[] cellCorners;
        Point[] basePoints = new Point[4];
        Point[] corners = new Point[4];
        ItemRecord segment, previous;
        // cellHeight / 2 is an integer division taken before multiplying, so cellHeight 7 gives 3
        // times √3, truncated to 5. LayoutHexRow works in floats instead.
        int slantHeight = (int)(cellHeight / 2 * Math.Sqrt(3d));
        Point endPoint = new Point();

        segment = Segments[segmentIndex];
        previous = Segments[previousIndex];
        int rowCount = this.GetRowCount(segmentIndex);

        // Each row starts from the previous segment's column-0 cell in the same row. Every new
        // cell's top edge is the prior cell's bottom edge, its bottom edge is slantHeight lower on
        // screen, and it shifts half a width sideways (the other way for Left). The new cell then
        // becomes the base for the next one.
        if ((turn == InputKind.Right) || (turn == InputKind.Left))
        {
            for (row = 0; row < rowCount; row++)
            {
                for (corner = 0; corner < 4; corner++)
                {
                    basePoints[corner].X = previous.Cells[row, 0].Corners[corner].X;
                    basePoints[corner].Y = previous.Cells[row, 0].Corners[corner].Y;
                }
                for (column = 0; column < Dimensions.Large; column++)
                {
                    for (corner = 0; corner < 4; corner++)
                    {
                        corners[corner] = new Point(0, 0);
                    }
                    corners[3].X = basePoints[0].X;
                    corners[3].Y = basePoints[0].Y;
                    corners[2].X = basePoints[1].X;
                    corners[2].Y = basePoints[1].Y;
                    corners[0].X = basePoints[0].X + cellWidth / 2;
                    corners[0].Y = basePoints[0].Y + slantHeight;
                    corners[1].X = basePoints[1].X + cellWidth / 2;
                    corners[1].Y = basePoints[1].Y + slantHeight;
                    if (turn == InputKind.Left)
                    {
                        corners[0].X = corners[0].X - cellWidth;
                        corners[1].X = corners[1].X - cellWidth;
                    }
                    for (corner = 0; corner < 4; corner++)
                    {
                        segment.Cells[row, column].Corners[corner] = corners[corner];
                    }
                    for (corner = 0; corner < 4; corner++)
                    {
                        basePoints[corner].X = corners[corner].X;
                        basePoints[corner].Y = corners[corner].Y;
                    }
                }
            }
        }
        else
        {
            for (row = 0; row < rowCount; row++)
            {
                for (corner = 0; corner < 4; corner++)
                {
                    basePoints[corner].X = previous.Cells[row, 0].Corners[corner].X;
                    basePoints[corner].Y = previous.Cells[row, 0].Corners[corner].Y;
                }
                // Straight cells stack one full cellHeight down from the base, filling only
                // columns Large / 2 down to 0.
                for (column = Dimensions.Large / 2; column > -1; column--)
                {
                    for (corner = 0; corner < 4; corner++)
                    {
                        corners[corner] = new Point(0, 0);
                    }
                    corners[3].X = basePoints[0].X;
                    corners[3].Y = basePoints[0].Y;
                    corners[2].X = basePoints[1].X;
                    corners[2].Y = basePoints[1].Y;
                    corners[0].X = basePoints[0].X;
                    corners[0].Y = basePoints[0].Y + cellHeight;
                    corners[1].X = basePoints[1].X;
                    corners[1].Y = basePoints[1].Y + cellHeight;
                    for (corner = 0; corner < 4; corner++)
                    {
                        segment.Cells[row, column].Corners[corner] = corners[corner];
                    }
                    for (corner = 0; corner < 4; corner++)
                    {
                        basePoints[corner].X = corners[corner].X;
                        basePoints[corner].Y = corners[corner].Y;
                    }
                }
            }
        }

        for (row = 0; row < rowCount; row++)
        {
            for (corner = 0; corner < 4; corner++)
            {
                // The base points are the previous segment's column-0 corners for this row and do
                // not move within the row. Each corner is rotated about the matching base corner,
                // and a corner already on its base corner is skipped.
                basePoints[corner].X = previous.Cells[row, 0].Corners[corner].X;
                basePoints[corner].Y = previous.Cells[row, 0].Corners[corner].Y;
            }
            for (column = 0; column < Dimensions.Large; column++)
            {
                if (segment.Cells[row, column].State != CellState.Blocked)
                {
                    cellCorners = segment.Cells[row, column].Corners;
                    if (rotAngle != 0)
                    {
                        for (corner = 0; corner < 4; corner++)
                        {
                            if ((cellCorners[corner].X != basePoints[corner].X) || (cellCorners[corner].Y != basePoints[corner].Y))
                            {
                                float rotatedX = cellCorners[corner].X;
                                float rotatedY = cellCorners[corner].Y;// 포인트를 회전합니다.
                                float radians = (float)Math.PI * rotAngle / 180.0f;
                                this.RotatePoint(cellCorners[corner].X, cellCorners[corner].Y, basePoints[corner].X, basePoints[corner].Y, radians, out rotatedX, out rotatedY);

                                cellCorners[corner].X = (int)rotatedX;
                                cellCorners[corner].Y = (int)rotatedY;
                            }
                        }
                        segment.Cells[row, column].Corners = cellCorners;
                    }
                    int firstArea = ((cellCorners[3].X - cellCorners[1].X) * (cellCorners[0].Y - cellCorners[1].Y) - (cellCorners[3].Y - cellCorners[1].Y) * (cellCorners[0].X - cellCorners[1].X)) / 2;
                    int secondArea = ((cellCorners[3].X - cellCorners[1].X) * (cellCorners[1].Y - cellCorners[2].Y) - (cellCorners[3].Y - cellCorners[1].Y) * (cellCorners[1].X - cellCorners[2].X)) / 2;
                    // The extra sum test prevents dividing by zero when the two areas cancel.
                    if (firstArea != 0 && secondArea != 0 && firstArea + secondArea != 0)
                    {
                        segment.Cells[row, column].Centre.X = (cellCorners[0].X + (cellCorners[2].X - cellCorners[0].X) * firstArea / (firstArea + secondArea));
                        segment.Cells[row, column].Centre.Y = (cellCorners[0].Y + (cellCorners[2].Y - cellCorners[0].Y) * firstArea / (firstArea + secondArea));
                        if ((segment.Cells[row, column].Centre.X == 0) && (segment.Cells[row, column].Centre.Y == 0)) { segment.Cells[row, column].Centre.Y = 0; }
                    }
                }
            }
        }
        Segments[segmentIndex] = segment;

        // Straight ends at the top-left of row 0, column Large / 2. Right ends at the bottom-right
        // of the last column, and Left at the top-left of column 0.
        if (turn == InputKind.Straight)
        {
            endPoint = segment.Cells[0, Dimensions.Large / 2].Corners[3];
        }
        else if (turn == InputKind.Right)
        {
            endPoint = segment.Cells[0, Dimensions.Large - 1].Corners[1];
        }
        else if (turn == InputKind.Left)
        {
            endPoint = segment.Cells[0, 0].Corners[3];
        }

        return endPoint;
    }

    public void SwapPoints(ref Point first, ref Point second)
    {
        Point temp = second;
        second = first;
        first = temp;
    }


    public int GetCellWidth(Rectangle bounds)
    {
        // Integer division: a 900-pixel width with Medium at 15 gives cells 20 pixels wide.
        return bounds.Width / (Dimensions.Medium * 3);
    }

    /// <summary>
    /// Lays out half the track, or all of it when LapCount is 0, carrying on from the last segment
    /// laid out. Origin and angle carry across calls, so a second layout continues the path rather
    /// than redrawing it.
    /// </summary>
    public void RenderTrack(Rectangle bounds)
    {
        int step;
        int mode = 0;
        // With LapCount 0 the mode stays 0, so the track is laid out once, until LoadLayout puts
        // LastLayoutMode back to -1.
        if (LapCount == 0)
        {
            if (this.LastLayoutMode == mode) { return; }
        }
        else
        {
            // The mode is 1 while the cursor is in the middle third and 0 otherwise. With 60
            // segments, cursors 0 to 20 give 0, 21 to 40 give 1, and 41 to 59 give 0. Layout runs
            // again only when the mode changes.
            if (CursorIndex > Segments.Count / 3) { mode = 1; }
            if (CursorIndex > Segments.Count / 3 * 2) { mode = 0; }
            if (LastLayoutMode > -1 && LastLayoutMode == mode) { return; }
        }
        this.LastLayoutMode = mode;
        int segmentIndex;
        int cellWidth = this.GetCellWidth(bounds);
        int startIndex, drawCount;
        ItemRecord segment;
        int cellHeight = cellWidth;
        if (lastLaidOutIndex < 0)
        {
            // Only the first layout after a reset picks the origin: one cell in from the left edge
            // and two cells up from the bottom.
            layoutOrigin = new Point(bounds.Left + cellWidth, bounds.Bottom - cellWidth * 2);
        }
        startIndex = lastLaidOutIndex;
        startIndex++;
        // Each run lays out half the segments, wrapping around the loop, starting just after the
        // last one laid out.
        drawCount = Segments.Count / 2;
        if (LapCount == 0) { drawCount = Segments.Count; }
        step = 0;
        for (; step < drawCount; step++)
        {
            segmentIndex = OffsetIndex(startIndex, step);
            segment = Segments[segmentIndex];
            segment.LaidOut = true;
            // The segment is laid out with the angle from before its own turn; ApplySegmentAngle
            // then updates the angle for the segment after it.
            layoutOrigin = this.LayoutHexRow(segmentIndex, layoutOrigin.X, layoutOrigin.Y, cellWidth, cellHeight, segment.Info.Turn, layoutAngle); layoutAngle = this.ApplySegmentAngle(segmentIndex, layoutAngle);
            lastLaidOutIndex = segmentIndex;
            // When passing segment 0 on a later lap, it is retiled: as the finish line on the last
            // lap, otherwise as an Item tile.
            if (this.CursorLap > 0 && segmentIndex == 0) { if (this.CursorLap == LapCount - 1) { Segments[0].Info.Tile = Session.Goal; } else { Segments[0].Info.Tile = Session.Item; } }
        }
    } //

    public Point[] GetCellCorners(int segmentIndex, int row, int column)
    {
        // Arrays are reference types, so changes made to the returned array change the cell's
        // corners.
        return Segments[segmentIndex].Cells[row, column].Corners;
    }
    public Point GetCellCentre(int segmentIndex, int row, int column)
    {
        return Segments[segmentIndex].Cells[row, column].Centre;
    }
    public int GetSegmentLength()
    {
        return Segments.Count;
    }
    public int GetTotalSlots()
    {
        // With 60 segments and 3 laps this is 180 slots. LapCount 0 counts as one lap, giving 60.
        int laps = LapCount;
        if (laps == 0)
        {
            laps = 1;
        }
        return GetSegmentLength() * laps;
    }
    public bool IsSegmentLaidOut(int index)
    {
        // Set by RenderTrack and cleared by ClearLaidOutFlags.
        return Segments[index].LaidOut;
    }
    /// <summary>
    /// True when index is the cursor or one of the next 3 segments, wrapping around the loop.
    /// </summary>
    public bool IsNearCursor(int index)
    {
        int i;
        bool found = false;
        for (i = 0; i < 4; i++)
        {
            if (OffsetFromCursor(i) == index)
            {
                return true;
            }
        }
        return found;
    }
    //
    public int FindLastOpenColumn(int segmentIndex, int row)
    {
        int column;
        ItemRecord record = Segments[segmentIndex];
        // Scans down from column 5 and returns the first open column. It also returns 0 when every
        // column checked is Blocked.
        for (column = 5; column > -1; column--)
        {
            if (record.Cells[row, column].State != CellState.Blocked) { return column; }
        }
        return 0;
    }
    public int CompareSegmentOffsets(int lapA, int indexA, int lapB, int indexB)
    {
        ItemRecord recordA = Segments[indexA];
        ItemRecord recordB = Segments[indexB];
        int segmentCount = Segments.Count;
        // Positive when A is further along. With 50 segments, lap 1 index 5 against lap 0 index 40
        // gives 55 - 40 = 15.
        return (lapA * segmentCount + indexA) - (lapB * segmentCount + indexB);
    }

    private void RotatePoint(float x, float y, float centreX, float centreY, float angle, out float x_out, out float y_out)
    {
        // Turns the offset from the centre into polar form, adds the angle, and converts back.
        // Screen Y grows downward, so a positive angle turns clockwise on screen.
        float dx = x - centreX;

        float radius, theta;
        ToPolar(dx, (y - centreY), out radius, out theta);

        float rotated = theta + angle;
        x_out = centreX + radius * (float)Math.Cos(rotated);
        y_out = centreY + radius * (float)Math.Sin(rotated);
    }
    public static void ToPolar(float x, float y, out float radius, out float angle)
    {
        // The angle from Atan is put into a single turn, then moved by π according to the signs of
        // x and y. For x = -1, y = 0, Atan gives -0, which compares equal to 0, so the second
        // branch returns π.
        radius = (float)Math.Sqrt((x * x) + (y * y));
        angle = (float)Math.Atan((double)y / (double)x);
        NormalizeAngleTurns(ref angle);
        if (x < 0.0f && y >= 0.0f && 4.39822971502571d < angle)
        {
            angle = (float)(angle - Math.PI);
            return;
        }
        if (x < 0.0f && y >= 0.0f && angle == 0.0f)
        {
            angle = (float)Math.PI;
            return;
        }
        if (x < 0.0f && y < 0.0f && angle < 1.8849555921538759d)
        {
            angle = (float)(angle + Math.PI);
        }
    }
    public static int NormalizeAngleTurns(ref float angle)
    {
        double value;
        int turns = 0;
        bool positive;
        // Takes off whole turns of 2π, and maps a negative angle to 2π minus its size. It returns
        // the signed number of turns taken off. 7π becomes π with 3 returned; -π/2 becomes 3π/2
        // with 0 returned.
        if (angle < 0.0d)
        {
            positive = false;
            value = -angle;
        }
        else
        {
            positive = true;
            value = angle;
        }
        if (value >= 2.0d * Math.PI)
        {
            value /= Math.PI;
            for (; value >= 2.0d; value -= 2d)
            {
                turns++;
            }
            value *= Math.PI;
        }
        if (!positive)
        {
            value = 2.0d * Math.PI - value;
            turns = -1 * turns;
        }
        angle = (float)value;
        return turns;
    }
}
