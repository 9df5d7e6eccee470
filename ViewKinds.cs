using System.Drawing;
using System.Windows.Forms;

/// <summary>
/// A picture of the board views, used by number: a car's own kind (Status.Icon), or the fixed
/// pictures BoardView.OnInitialize loads (11 to 39, 45 to 51).
/// </summary>
public enum IconKind
{
}

/// <summary>
/// Where a BoardView picture comes from: a 3D mesh, a 3D sprite, or a flat bitmap.
/// </summary>
internal static class IconSource
{
	public static int Mesh = 1;
	public static int Sprite = 2;
	public static int Bitmap = 3;
}

/// <summary>
/// A picture slot of CardBoardView: its id, its picture and where it goes.
/// </summary>
internal struct SlotEntry
{
	public int Id;
	public Image Image;
	public Rectangle Bounds;
}

/// <summary>
/// The control a board view draws its scene on (CardBoardView.ScreenPanel).
/// </summary>
internal sealed class LayerPanel : Control
{
}

public static partial class AppSettings
{
	/// <summary>
	/// Half the side of a car's or an item's square on the board, in pixels; BoardView sets it once.
	/// </summary>
	public static int CellRadius;
}
