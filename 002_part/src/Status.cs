/// <summary>
/// A car's state in a race: laps, positions, meters, effects.
/// </summary>
public sealed class Status
{
	public bool bjl;
	public int biu;
	public int biw;
	public int bku;
	public int bjg;
	public int bkn;
	public int bja;
	public int bjb;
	public int bjc;
	public int bkt;
	public bool bjo;
	public int bjt;
}
