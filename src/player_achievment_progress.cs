/*
 * Keeps the player's percentage progress for each achievement, keyed by platform achievement id,
 * in a list of entries. Each entry pushes its changes to the platform and remembers whether the
 * platform accepted them. Counted events arrive through report_progress by type, are scaled into
 * percent and capped at 100. Reaching 100 fires the earned handler, which pays the crystal reward
 * and shows a popup unless suppressed. The list is saved and loaded in the same field order, and
 * entries that were not accepted can be resent with try_report_achievement_progress.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Linq;

public class player_achievment_progress
{

    public delegate void on_achievement_earned_delegate(string id);
    public on_achievement_earned_delegate on_achievement_earned;

    protected List<achieve_progress> _progress;

    /// <summary>
    /// One entry per achievement id. Its setter is the only path that changes progress, reports it
    /// and may fire the earned callback.
    /// </summary>
    protected class achieve_progress 
    {
        private float _progress;
        public on_achievement_earned_delegate on_achievement_earned;
        public string id;
        public float progress {
            get { return _progress; }
            // Caps the value at 100 and does nothing when the value is unchanged, so setting 100
            // again does not fire the callback twice. Any change clears is_reported before the new
            // report goes out.
            set { value = Math.Min(value, 100); 

                if (_progress != value)
                {
                    _progress = value;
                    is_reported = false;

                    // Fires only at exactly 100, which the cap makes reachable by overshoot: 95
                    // plus 10 gives 105, which is stored as 100 and fires.
                    if (_progress == 100 && on_achievement_earned != null) {
                        on_achievement_earned(id);
                    }
                    report();
                }

            } 
        }
        public bool is_reported = false;
   
        public void report()
        {
            // The platform answers whether it took the progress: false while its user is not signed in.
            main.instance.current_splat.ReportProgress(id, progress, (bool is_success) => is_reported = is_success);
        }
    }

    /// <summary>
    /// Checked only by process_achievement_earned_event; load_save_data and player_stats switch it
    /// on around bulk updates.
    /// </summary>
    protected bool _is_suppress_earned_event = false;

    public player_achievment_progress()
    {
        _progress = new List<achieve_progress>();
    }

    /// <summary>
    /// Writes the count, then the id, reported flag and progress of each entry; load_save_data
    /// reads them in the same order.
    /// </summary>
    public void write_save_data(PFBinaryWriter writer) {
        writer.Write(_progress.Count);
        foreach (achieve_progress info in _progress) {
            writer.Write(info.id);
            writer.Write(info.is_reported);
            writer.Write(info.progress);
        }
    }

    /// <summary>
    /// Counts only entries at 100 that the platform accepted, adding each matching achievement's
    /// score. Throws when the local user is not signed in, and First throws if a saved id has no
    /// matching achievement.
    /// </summary>
    public int achievements_score
    {
        get {
            int score = 0;
            if (!main.instance.current_splat.localUser.authenticated) {
                throw new FieldAccessException("Can't get achievements score when user not authenticated");
            }
            foreach (achieve_progress progress in _progress)
            {
                if (progress.is_reported && progress.progress == 100)
                {
                    score += main.instance.achievments.First(
                        a =>  a.gamecenter_id == progress.id).
                        achievement_score;
                }
            }
            return score;
        }
    }

    /// <summary>
    /// Suppresses the earned handler for the whole load and appends to the existing list rather
    /// than replacing it.
    /// </summary>
    public void load_save_data(PFBinaryReader reader) {
        _is_suppress_earned_event = true;
        int count = reader.ReadInt32();
        for (int i = 0; i < count; i++) {
            // The object initializer assigns progress before the callback, so the setter has no
            // handler yet while loading; the saved is_reported is set after it, as the setter clears it.
            string id = reader.ReadString();
            bool is_reported = reader.ReadBoolean();
            _progress.Add(new achieve_progress() {
                id = id,
                progress = reader.ReadSingle(),
                on_achievement_earned = process_achievement_earned_event,
                is_reported = is_reported
            });
        }

        _is_suppress_earned_event = false;
    }

    /// <summary>
    /// Adds the achievement's crystal_reward to player money and shows the popup for its id; does
    /// neither while suppressed.
    /// </summary>
    public void process_achievement_earned_event(string id) {
        if (!_is_suppress_earned_event) {
            main.instance.stats.RealMoney += main.instance.achievments.First(a => a.gamecenter_id == id).crystal_reward;
            main.ui.show_achiev_popup(id);
        }
    }

    /// <summary>
    /// Resends each entry whose last report was not accepted.
    /// </summary>
    public void try_report_achievement_progress() {
        foreach (achieve_progress info in _progress) {
            if (!info.is_reported) {
                info.report();
            }
        }
    }

    public bool is_completed_achievement(string id) {
        return _progress.Any(a => a.id == id && a.progress == 100);
    }

    /// <summary>
    /// Sets an absolute percentage. A missing entry is created with it, an unfinished entry is
    /// overwritten, and an entry already at 100 is left untouched.
    /// </summary>
    public void report_progress(float value, achievement_struct achievement) {
        achieve_progress reported_achievement = _progress.FirstOrDefault(a => a.id == achievement.gamecenter_id);
        // A new entry takes any value; the setter caps it at 100.
        if (reported_achievement == null) {
            _progress.Add(new achieve_progress()
            {
                id = achievement.gamecenter_id,
                on_achievement_earned = process_achievement_earned_event,
                progress = value
            });
        } else if (reported_achievement != null && reported_achievement.progress < 100)
        {
            reported_achievement.progress = value;
        }
    }

    public bool is_suppress_earned_event {
        get { return _is_suppress_earned_event; }
        set { _is_suppress_earned_event = value; }
    }

    /// <summary>
    /// For each achievement of the type, converts delta units into percent of achieve.value and
    /// adds that to the saved progress. For example, value "20" and delta 5 give 5 / 0.2 = 25
    /// percent, so 50 becomes 75. The value must parse as a float.
    /// </summary>
    public void report_progress(float delta, achievement_struct.achievement_types achieve_type) {
        var available_achives = main.instance.achievments.Where(a => a.type == achieve_type);
        foreach (achievement_struct achieve in available_achives)
        {
            var saved_achieve = _progress.FirstOrDefault(a => a.id == achieve.gamecenter_id);
            if (saved_achieve == null)
            {
                float total_to_earn = float.Parse(achieve.value);
                float delta_normalized = delta / (total_to_earn / 100f);
                report_progress(delta_normalized, achieve);
            }
            else
            {
                float total_to_earn = float.Parse(achieve.value);
                float delta_normalized = delta / (total_to_earn / 100f);
                report_progress(saved_achieve.progress + delta_normalized, achieve);
            }
        }
    }

    /// <summary>
    /// Resets the progress of each unfinished achievement of the type to 0.
    /// </summary>
    public void clear_progress(achievement_struct.achievement_types achieve_type)
    {
        var available_achives = main.instance.achievments.Where(a => a.type == achieve_type);
        foreach (achievement_struct achieve in available_achives)
        {
            var saved_achieve = _progress.FirstOrDefault(a => a.id == achieve.gamecenter_id);
            if (saved_achieve == null)
            {
                // A new entry set to 0 does not change the setter's stored value, so it stays
                // unreported and is not sent until try_report_achievement_progress.
                report_progress(0, achieve);
            }
            else
            {
                // Only an unfinished streak is reset; a completed one stays earned.
                if (saved_achieve.progress < 100) {
                    report_progress(0, achieve);
                }                
            }
        }        
    }

}
