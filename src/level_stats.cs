/*
 * ScriptableObject with one player_money value; its constructor and load are empty.
 */
using UnityEngine;
using P31RestKit;

public class level_stats : ScriptableObject
{
    public int player_money;

    public level_stats()
    {

    }

    public void load()
    {
    }
}
