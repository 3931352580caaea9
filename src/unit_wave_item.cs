using System;

/// <summary>
/// A pack of count units of one prefab sent along path. Packs on a path go one after another in
/// query_position order; a pack starts timeout_before_start seconds after its turn comes and
/// then releases a unit every timeout_between_units seconds.
/// </summary>
[Serializable]
public class unit_wave_item
{
	public unit.unit_prefab unit_prefab;
	public int count;
	public path path;
	public int query_position;
	public float timeout_before_start;
	public float timeout_between_units;
	public bool is_hidden_in_wave_info;

	[NonSerialized]
	public float time_since_waiting_start;
	[NonSerialized]
	public float time_since_last_unit_release;
	[NonSerialized]
	public int units_released;
}
