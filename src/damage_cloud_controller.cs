/*
 * Spawns a damaging cloud where its unit dies: Awake subscribes to the unit's on_death event, and
 * the handler clones the cloud prefab, loads it with a new id and the tuning values, places it at
 * the unit's x and y, and registers it in the game's cloud list.
 */
using UnityEngine;

public class damage_cloud_controller : MonoBehaviour {
	
	public float duration;
	public float damage;
	public float damage_period;
	public float radius;
	public GameObject cloud;
	
	protected unit _target;
	
	private static int id = 0;

	// Use this for initialization
	void Awake () {
		_target = gameObject.GetComponent<unit>();
		
		_target.on_death += _on_target_death;
	}
	
	protected void _on_target_death(unit target)
	{
		// The static counter is shared by every controller, so each spawned cloud gets its own id.
		id++;
		
		cloud = (GameObject)Instantiate(cloud);
		cloud.GetComponent<damage_cloud_item>().load(id, duration, damage, damage_period, radius);
		cloud.transform.localPosition = new Vector3(_target.transform.localPosition.x, _target.transform.localPosition.y, -200);
		cloud.SetActive(true);
		
		game.instance.get_clouds().Add(cloud);
	}
}
