/*
 * Slowdown buff with a strength and a length. When enabled, it takes its hue from the freeze tower
 * prefab if a game instance exists; otherwise the hue keeps its default.
 */
using UnityEngine;

public class slowdown_buff_struct : base_buff_struct
{    
    public float slowdown_strength;
    public float slowdown_length;

    protected Color _hue;
    public Color hue {
        get { return _hue; }
    }

    private void OnEnable()
    {
        if (game.instance) {
            _hue = game.instance.get_tower_prefab(game.towers_name.freeze).
                                        GetComponent<building>().
                                        effect_hue;
        }        
        __type = buff_types.enemies_slowdown;
    }
}
