/*
 * Saves and restores every tower that is a child of this object. Saving writes the child count and
 * then each tower's own data. Loading reads the count, instantiates each prefab by its saved name
 * and parents it here, lets the tower read its fields, enables it, and sets its tile's value to
 * false.
 */
using UnityEngine;

public class buildings : MonoBehaviour
{
	void Start ()
	{
	
	}
	
	void Update ()
	{
	}

    public void write_save_data(PFBinaryWriter writer)
    {
        writer.Write (transform.childCount);        
        foreach(Transform t in transform)
        {
			building t_building = t.gameObject.GetComponent<building>();
            t_building.write_save_data(writer);
        }
    }

    public void load_save_data(PFBinaryReader reader)
    {
        int child_count = reader.ReadInt32();
        for(int i = 0; i < child_count; i++)
        {
            string name = reader.ReadString();
            GameObject tower = game.instance.get_tower_prefab(name);    
            GameObject tower_obj = (GameObject) GameObject.Instantiate(tower);
            tower_obj.transform.parent = transform;
            building building = tower_obj.GetComponent<building>();
            building.read_save_data(reader);
            building.enabled = true;
            game.instance.get_level().tiles.set_tile_val(building.tile_pos, false);
        }
    }
}
