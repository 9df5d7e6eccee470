/*
 * Plain data structs with public fields and no methods. ScanBuffer holds two 512-byte fixed
 * buffers inline, so it needs an unsafe context, and every copy of it, or of CellLayout which
 * embeds one, carries all 1024 bytes, while ScreenLayout keeps only an array reference. NativeInfo
 * marks its four arrays for marshaling as inline blocks of 4, 4, 20 and 20 elements. The other
 * structs group integers, bytes and flags.
 */
using System.Runtime.InteropServices;

internal struct ScreenLayout
{
    public TableHeader Header;

    public ScanBuffer[] Buffers;
}

internal struct CellLayout
{
    public TableHeader Header;

    public ScanBuffer Buffer;
}

internal unsafe struct ScanBuffer
{
    /// <summary>
    /// Fixed buffers live inside the struct itself, so PageA and PageB are not separate array
    /// objects.
    /// </summary>
    public fixed byte PageA[512];

    public fixed byte PageB[512];
}

internal struct TableHeader
{
    public int Id;
    public int Kind;
    public int Flags;
    public int Width;
    public int Height;
    public int OffsetX;
    public int OffsetY;
    public int Stride;
    public int ItemCount;
    public int Length;
    public int Capacity;
}

internal struct DisplayInfo
{
    public int Left;
    public int Top;
    public int Right;
    public int Bottom;
    public int Width;
    public int Height;
    public int X;
    public int Y;
    public int Z;
    public int Depth;
    public int Index;
    public bool IsVisible;
    public int Alpha;
    public int Red;
    public int Green;
    public int Blue;
    public int Flags;
}

public struct RangeInfo
{
    public int Kind;
    public int Segment;
    public int Lane;
    public int Along;
    public int Damage;
}

public struct ScoreRecord
{
    public int Kind;
    public int VehicleId;
    public int Place;
    public int Time;
    public int Extra;
}

internal struct MetricsBlock
{
    public int Top;
    public int Bottom;
    public int LeftMargin;
    public int RightMargin;
    public int Spacing;
}

public struct ConfigRecord
{
    public int Width;
    public int Height;
    public byte Mode;
    public byte Theme;
    public byte Volume;
    public byte Speed;
    public byte Brightness;
    public byte Contrast;
    public byte Language;
    public int Timeout;
    public int Delay;
    public int Interval;
    public bool IsFullscreen;
    public byte Quality;
    public byte Filter;
    public bool IsMuted;
    public int Seed;
    public byte Difficulty;
    public int Level;
    public byte Palette;
    public byte Layer;
    public byte Channel;
    public byte Gamma;
    public byte Sharpness;
    public byte Saturation;
    public byte Tint;
    public byte Shadow;
    public byte Highlight;
    public byte Border;
    public byte Padding;
}

public struct TripleInt
{
    public int ClientId;
    public int ColorIndex;
    public int VehicleId;
}

internal struct NativeInfo
{
    public int Version;
    public int Size;
    public bool IsEnabled;
    public bool IsLocked;
    public byte Mode;
    public int Offset;
    public byte Group;
    public int Count;
    public byte Status;
    public bool IsReady;

    /// <summary>
    /// SizeConst fixes this native slot at 4 bytes, whatever the managed array's length.
    /// </summary>
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
    public byte[] NameBytes;

    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
    public byte[] TagBytes;

    /// <summary>
    /// Each of the two int arrays takes 20 ints, 80 bytes, in the native layout.
    /// </summary>
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 20)]
    public int[] Values;

    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 20)]
    public int[] Indices;
}

public struct NativeHeader
{
    public int Segment;
    public byte Across;
    public byte Reserved;
    public byte Along;
    public byte Value;
    public int Tag;
}
