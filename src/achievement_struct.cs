/*
 * Describes one achievement loaded as serialized data. Its type and value drive how progress is
 * counted, and its platform id keys the saved progress. Its title and description come lazily from
 * a single localized string.
 */
using UnityEngine;
using System;
using Random = UnityEngine.Random;

[Serializable]
public class achievement_struct
{
    public int achievement_score;
    public string gamecenter_id;
    public achievement_types type;
    public achievement_category category;
    public string localization_key;
    /// <summary>
    /// Starts with two empty slots, so the first read of title or description triggers
    /// localization. After that the array holds the pieces of the localized text, title first.
    /// </summary>
    protected string[] _localized_text = new string[2];
    public string title
    {
        get
        {
            if (_localized_text[0] == null) {
                _localize();
            }
            return _localized_text[0];
        }
    }
    public string description
    {
        get
        {
            if (_localized_text[0] == null) {
                _localize();
            }
            Debug.Log(_localized_text.Length);
            Debug.Log(localization_key);
            return _localized_text.Length > 1 ? _localized_text[1] : string.Empty;
        }
    }
    protected void _localize() {
        // Replaces the array with the split result; a localized string with no '|' leaves no
        // description entry, which description reads as empty.
        _localized_text = Localization.instance.Get(localization_key).Split('|');
    }
    public string ico_name;
    /// <summary>
    /// Compared as text for some types, such as a tower name followed by its grade; for counted
    /// types it is parsed as the number of units to earn.
    /// </summary>
    public string value;
    public enum achievement_category {
        challenge,
        story,
        battle
    }
    public int crystal_reward;
    public enum achievement_types
    {
        open_towers,
        bosses_kill,
        pass_waves_without_damage,
        pass_bonus_submission,
        pass_mission,
        build_tower,
        sell_tower,
        upgrade_all_towers_to_grade,
        complete_game,
        pass_waves,
        pass_submissions_total
    }
}
