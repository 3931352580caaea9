/*
 * Buff asset that restores health; enabling it sets its type to hp_restore.
 */
using UnityEngine;

public class hp_restoration_buff : base_buff_struct {

    public int restore_amount;

    private void OnEnable()
    {
        __type = buff_types.hp_restore;
    }
}
