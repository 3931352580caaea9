using System;

/// <summary>
/// One wave of a level: its packs, the paths whose flying warnings show when it starts, the
/// energy paid when it is cleared and the seconds before the next wave starts (0: at once).
/// </summary>
[Serializable]
public class unit_wave
{
	public unit_wave_item[] items;
	public path[] flying_units_paths;
	public int money_drop;
	public float time_before_next;
}
