/*
 * Base asset for battle buffs, holding price, cooldown and a type that each subclass sets when
 * enabled. During the tutorial the price getter returns zero.
 */
using UnityEngine;

public class base_buff_struct : ScriptableObject
{
    public enum buff_types
    {
        enemies_slowdown,
        towers_speedup,
        hp_restore,
        airstrike,
        cloud
    }

    [SerializeField]
    protected buff_types __type;
    public buff_types type
    {
        get { return __type; }
    }

    [SerializeField]
    private int __price;
    public int price
    {
        get
        {
            if (main.is_in_tutorial) {
                return 0;
            }
            return __price;
        }
    }

    [SerializeField]
    private float __cooldown;
    public float cooldown {
        get { return __cooldown; }
    }
}
