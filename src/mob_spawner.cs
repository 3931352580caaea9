/*
 * Gives a unit child mobs that join the level when it dies. Awake clones each configured prefab
 * under the unit at its offset, applies any speed override and deactivates the clone. On death,
 * the clones are moved to the unit container, activated, made briefly invulnerable and started on
 * the parent's path from the parent's current point.
 */
using UnityEngine;
using System;

[RequireComponent(typeof(unit))]
public class mob_spawner : MonoBehaviour {
	
	public float time_invulnerable = 1.0f;
	public mob_spawner_item[] spawned_items;

	protected unit _target;
	protected GameObject[] _spawns;
	
	void Awake()
	{
		_spawns = new GameObject[spawned_items.Length];
		_target = gameObject.GetComponent<unit>();
		_target.on_death += _on_target_death;
		
		for (int i = 0; i < spawned_items.Length; i ++) {
			mob_spawner_item item = spawned_items[i];
			
			if (item.unit == null) {
				// A missing prefab throws during Awake, so the items after it are never set up.
				throw new System.ArgumentNullException("for " + i + " item spawn item not set!");
			}
			
			GameObject clone = (GameObject) Instantiate(item.unit);
			clone.transform.parent = _target.transform;
			clone.transform.localPosition = item.spawn_offset;
			
			// A zero override keeps the prefab's own speed.
			if (item.speed_override != 0) {
				clone.GetComponent<unit>().speed = item.speed_override;
			}
			
			_spawns[i] = clone;
			clone.SetActive(false);
		}
	}
	
	protected void _on_target_death(unit target)
	{
		// The container's unit count grows by the number of children before any of them starts.
		game.instance.get_units().current_unit_count += spawned_items.Length;
		
		for (int i = 0; i < spawned_items.Length; i ++) {
			GameObject clone = _spawns[i];
			
			// The clone is still parented to the dying unit here, so mother is that unit; the
			// reparenting on the next line drops this link.
			unit mother = clone.transform.parent.gameObject.GetComponent<unit>();
			
			clone.transform.parent = game.instance.get_units().gameObject.transform;
			clone.SetActive(true);
			
			unit target_unit = clone.GetComponent<unit>();
			target_unit.set_invulnerability(time_invulnerable);
			
			target_unit.start(_target.cur_path, mother.current_path_point);
		}
	}
}

[Serializable]
public class mob_spawner_item {
	public Vector2 spawn_offset;
	public GameObject unit;
	public float speed_override;
}
