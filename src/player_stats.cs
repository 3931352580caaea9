/*
 * Holds the player's persistent state: crystal and research money, opened access ids, submission
 * results, sharing and sign-in flags, audio settings and achievement progress. The money and audio
 * setters notify listeners through public delegates. IsCanUnlockAccess checks price, prerequisites
 * and missions against main.instance data. On success, UnlockAccess adds the id, takes the
 * research price and reports tower achievements. WriteSaveData and ReadSaveData must keep one
 * field order, with the achievement block nested inside it.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using Random = UnityEngine.Random;
using System.Linq;

public class player_stats 
{
    /// <summary>
    /// Crystal balance; change it through RealMoney so that listeners hear of it.
    /// </summary>
    protected int real_money;

    protected int research_money;

    /// <summary>
    /// Ids of opened accesses. IsAccessOpened and the grade queries compare against
    /// access_struct.id.
    /// </summary>
    protected List<int> access_opened;

    /// <summary>
    /// Submission ids already shared to Facebook; saved as an int array.
    /// </summary>
    protected List<int> facebook_shared_submission_ids;

    protected int current_submission_id;

    protected player_achievment_progress achiev_progress;

    /// <summary>
    /// One result per played submission. Its scores feed mission averages and the mission check for
    /// unlocks.
    /// </summary>
    protected List<player_submission_progress> submissions_progress;

    protected bool is_authorized_in_fb;

    /// <summary>
    /// Saved last; it loads as false from saves that end before it.
    /// </summary>
    protected bool is_authorized_in_fb_new;

    /// <summary>
    /// True only for a player built by the starting constructor. It is never saved, so a loaded
    /// player reads false.
    /// </summary>
    protected bool is_first_login;

    public delegate void on_audio_settings_changed_delegate(bool is_enabled);
    public delegate void on_research_money_change_delegate(int value);
    public delegate void on_real_money_change_delegate(int value);
    public delegate void on_achievment_unlocked_delegate(string id);
    public delegate void on_access_unlock_deleagte(int id);

    public on_audio_settings_changed_delegate on_music_changed;
    public on_audio_settings_changed_delegate on_sound_changed;
    public on_research_money_change_delegate on_research_money_changed;
    public on_real_money_change_delegate on_real_money_changed;
    public on_achievment_unlocked_delegate on_achievment_earned;
    public on_access_unlock_deleagte on_access_unlocked;

    /// <summary>
    /// Starting state for a new player, holding the given money and the caller's own access list,
    /// so later unlocks change that list too. The achievements whose value is "machinegun1" and
    /// "machinegun2" are set complete while the earned event is suppressed, so they give no reward
    /// or popup. First throws if either is absent.
    /// </summary>
    public player_stats(int start_real_money, List<int> start_accesses) {     
        real_money = start_real_money;
        facebook_shared_submission_ids = new List<int>();
        access_opened = start_accesses;
		achiev_progress = new player_achievment_progress();
        achiev_progress.is_suppress_earned_event = true;
        achievement_struct achieve1 = main.instance.achievments.First(a => (a.value == "machinegun1"));
        achievement_struct achieve2 = main.instance.achievments.First(a => (a.value == "machinegun2"));
        achiev_progress.report_progress(100,achieve1);
        achiev_progress.report_progress(100,achieve2);
        achiev_progress.is_suppress_earned_event = false;
        submissions_progress = new List<player_submission_progress>();
        is_first_login = true;
    }

    /// <summary>
    /// Used before ReadSaveData. Only achievement progress is created here; the lists stay null
    /// until a save is read.
    /// </summary>
    public player_stats()
    {

        achiev_progress = new player_achievment_progress();
        is_first_login = false;
    }


    public bool IsFirstLogin {
        get { return is_first_login; }
    }

    public int CurrentSubmissionId {
        get { return current_submission_id; }
        set {
            current_submission_id = value;
        }
    }

    /// <summary>
    /// The field order here is the save format, and ReadSaveData reads the same sequence.
    /// is_authorized_in_fb_new, written last, is read back only when data remains.
    /// </summary>
    public void WriteSaveData(PFBinaryWriter writer)
    {        
        writer.Write(real_money);
        writer.Write(access_opened.ToArray());
        writer.Write(current_submission_id);
        achiev_progress.write_save_data(writer);
        writer.Write(is_authorized_in_fb);
        writer.Write(facebook_shared_submission_ids.ToArray());
        writer.Write(research_money);
        writer.Write(is_sound_enabled);
        writer.Write(is_music_enabled);
        writer.Write(submissions_progress.Count);
        for (int i = 0; i < submissions_progress.Count; i++) {
            submissions_progress[i].write_save_data(writer);
        }
        writer.Write(is_authorized_in_fb_new);
    }

    public void ReadSaveData(PFBinaryReader reader)
    {        
        real_money = reader.ReadInt32();
        // Replaces the list with the saved ids, dropping anything set before.
        access_opened = reader.ReadIntArray().ToList();        
        current_submission_id = reader.ReadInt32();
        achiev_progress.load_save_data(reader);
        is_authorized_in_fb = reader.ReadBoolean();
        facebook_shared_submission_ids = reader.ReadIntArray().ToList();
        research_money = reader.ReadInt32();
        is_sound_enabled = reader.ReadBoolean();
        is_music_enabled = reader.ReadBoolean();
        int count = reader.ReadInt32();
        submissions_progress = new List<player_submission_progress>();
        for (int i = 0; i < count; i++) {
            player_submission_progress progress = new player_submission_progress();
            progress.read_save_data(reader);
            submissions_progress.Add(progress);
        }
        is_authorized_in_fb_new = false;
        // PeekChar gives -1 when no data is left, so a save that ends here keeps the flag false.
        if (reader.PeekChar() != -1) {
            is_authorized_in_fb_new = reader.ReadBoolean();
        }
    }

    protected bool is_sound_enabled = true;
    /// <summary>
    /// Only stores the flag and notifies listeners; unlike the music setter it mutes nothing.
    /// </summary>
    public bool IsSoundEnabled
    {
        get { return is_sound_enabled; }
        set
        {
            is_sound_enabled = value;
          
            if (on_sound_changed != null)
            {
                on_sound_changed(value);
            }
        }
    }

    protected bool is_music_enabled = true;
    public bool IsMusicEnabled
    {
        get { return is_music_enabled; }
        set
        {
            is_music_enabled = value;
            // Mutes the main audio and, during battle, the level's audio too, before telling
            // listeners.
            main.instance.audio.mute = !value;
            if (main.instance.screen == main.Screens.battle) {
                game.instance.get_level().audio.mute = !value;
            }

            if (on_music_changed != null)
            {
                on_music_changed(value);
            }
        }
    }

    /// <summary>
    /// The setter notifies listeners with the new value; UnlockAccess spends research money through
    /// it.
    /// </summary>
    public int ResearchMoney
    {
        get { return research_money; }
        set {
            research_money = value;
            if (on_research_money_changed != null) {
                on_research_money_changed(research_money);
            }
        }
    }

    public player_achievment_progress AchievmentProgress
    {
        get { return achiev_progress; }
    }

    public List<int> FacebookSharedSubmissionIds {
        get { return facebook_shared_submission_ids; }
    }

    public bool IsAuthorizedInFb {
        get { return is_authorized_in_fb; }
        set { is_authorized_in_fb = value; }
    }

    public bool IsAuthorizedInFbNew
    {
        get { return is_authorized_in_fb_new; }
        set { is_authorized_in_fb_new = value; }
    }

    public List<player_submission_progress> SubmissionsProgress
    {
        get { return submissions_progress; }
    }

    /// <summary>
    /// Checks unlockability without price, so an access the player cannot yet afford still counts.
    /// The first unopened access that passes returns true.
    /// </summary>
    public bool IsNewUnlocksAvaible {
        get { 
            foreach (access_struct access in main.instance.accesses)
            {
                if (IsCanUnlockAccess(access.id, false) == AccessUnlockResults.success && !IsAccessOpened(access)) {
                    return true;
                }
            }
            return false;
        }
    }
    
    public enum AccessUnlockResults
    {
        undefined,
        success,
        not_enough_research_points,
        tower_is_not_above_grade,
        mission_not_completed,
        main_build_is_low_level,
        not_implemented_yet,
        prev_grade_not_earned
    }

    public List<int> AccessOpened
    {
        get { return access_opened; }
    }

    /// <summary>
    /// Scans every id; an access is open when its id appears in the list.
    /// </summary>
    public bool IsAccessOpened(access_struct access)
    {
        bool result = false;
        foreach (int id in access_opened) {
            if (id == access.id) {
                result = true;   
            } 
        }
        return result;
    }

    /// <summary>
    /// Highest grade among the tower's opened accesses, or 0 when none is open: opened grades 1 and
    /// 3 give 3.
    /// </summary>
    public int GetHighestAvaibleGrade(game.towers_name tower) {
        IEnumerable<access_struct> tower_accesses = main.instance.accesses.Where(access => access.tower == tower);
        int result = 0;
        foreach (access_struct tower_access in tower_accesses)
        {
            if (access_opened.Contains(tower_access.id) && tower_access.grade > result) {
                result = tower_access.grade;
            }
        }
        return result;
    }

    /// <summary>
    /// First throws when no tower entry matches both the tower and the grade.
    /// </summary>
    public tower_struct GetHighestAvaibleStruct(game.towers_name tower)
    {
        var grade = GetHighestAvaibleGrade(tower);
        var query = main.instance.towers.Where(item => item.tower == tower && item.grade == grade);
        return query.First();
    }

    /// <summary>
    /// Checks with price. On success it adds the id, subtracts the price through ResearchMoney so
    /// its listeners fire, then raises on_access_unlocked. Any other result is returned with
    /// nothing changed.
    /// </summary>
    public AccessUnlockResults UnlockAccess(int access_id)
    {
        var is_unlock_result = IsCanUnlockAccess(access_id, true);
        if (is_unlock_result == AccessUnlockResults.success)
        {
            access_opened.Add(access_id);
            ResearchMoney -= main.instance.get_access(access_id).price;
            if (on_access_unlocked != null) {
                on_access_unlocked(access_id);
            }
        }
        return is_unlock_result;
    }

    /// <summary>
    /// A non-forced call does nothing. A forced call on an access that is already open does nothing
    /// either.
    /// </summary>
    public void UnlockAccess(int access_id, bool is_forced) { 
        if (is_forced)
        {
            if (!access_opened.Contains(access_id))
            {
                // The achievement value is the tower name followed by the grade, the same key
                // UnlockAccess by tower uses.
                access_opened.Add(access_id);
                var access_found = main.instance.accesses.First(a => a.id == access_id);
                var tower_name = access_found.tower_name_as_string + access_found.grade.ToString();
                achievement_struct tower_achieve = main.instance.achievments.
                                                        FirstOrDefault(a => a.type == achievement_struct.achievement_types.open_towers &&
                                                            a.value == tower_name);
                if (tower_achieve != null) {
                    achiev_progress.report_progress(100, tower_achieve);
                }
            }
        }
    }

    /// <summary>
    /// Same as the two-argument form, with the price checked.
    /// </summary>
    public AccessUnlockResults IsCanUnlockAccess(int access_id) {
        return IsCanUnlockAccess(access_id, true);
    }

    /// <summary>
    /// Each check may overwrite the previous result, so the last failing check wins: a missing
    /// mission beats a missing prerequisite, which beats a low balance. Only when nothing failed
    /// does undefined become success.
    /// </summary>
    public AccessUnlockResults IsCanUnlockAccess(int access_id, bool check_price)
    {
        access_struct to_open = main.instance.get_access(access_id);
        AccessUnlockResults result = AccessUnlockResults.undefined;
        // A needs mission id of -10 marks the access as not implemented; a later failing check
        // still replaces this result.
        if (to_open.needs.completed_mission_id == -10)
        {
            result = AccessUnlockResults.not_implemented_yet;
        }
        if (check_price && to_open.price > research_money)
        {
            result = AccessUnlockResults.not_enough_research_points;
        }
        // For the main building at current grade g, every tower with opened accesses must have one
        // opened above g - 1. For example, at grade 2 every tower needs grade 2 or higher.
        if (to_open.tower == game.towers_name.main_build)
        {
            var current_main_build_grade = GetHighestAvaibleGrade(game.towers_name.main_build);
            if (!IsAllTowerAboveGrade(current_main_build_grade - 1))
            {
                result = AccessUnlockResults.tower_is_not_above_grade;
            }
        }
        else {
            // Any other tower needs the access named by its needs, found by tower name and grade,
            // to be open already.
            if (!IsAccessOpened((access_struct)to_open.needs))
            {
                result = AccessUnlockResults.prev_grade_not_earned;
            }
        }
        // Only positive mission ids are checked, and a submission counts as completed when its
        // score is not zero.
        if (to_open.needs.completed_mission_id > 0 && !IsCompletedSubmission(to_open.needs.completed_mission_id))
        {
            result = AccessUnlockResults.mission_not_completed;
        }

        if (result == AccessUnlockResults.undefined)
        {
            result = AccessUnlockResults.success;
        }
        return result;
    }

    /// <summary>
    /// Targets the grade after the highest opened one. If no access exists under that name, the
    /// result is tower_is_not_above_grade.
    /// </summary>
    public AccessUnlockResults IsCanUnlockAccess(game.towers_name tower_name)
    {
        int grade = GetHighestAvaibleGrade(tower_name) + 1;
        access_struct access = main.instance.get_access(tower_name.ToString() + grade.ToString());

        if (access == null)
        {
            return AccessUnlockResults.tower_is_not_above_grade;
        }

        return IsCanUnlockAccess(access.id);
    }

    /// <summary>
    /// Averages score_in_percents over the mission's played regular submissions using integer
    /// division: 100, 50 and 0 give 150 / 3 = 50. Unplayed and additional submissions are left out,
    /// and a mission with none played gives 0.
    /// </summary>
    public int GetMissionScore(int mission_id)
    {
        mission_struct mission = main.instance.missions.First(a => a.id == mission_id);
        List<player_submission_progress> main_submissions = new List<player_submission_progress>();
        foreach (player_submission_progress submiss_progress in submissions_progress) {

            if (mission.submissions.Any(a => a.id == submiss_progress.submission_id && !a.is_additional))
            {
                main_submissions.Add(submiss_progress);
            }
        }
        if (main_submissions.Count == 0) return 0;
        int result_score = 0;
        foreach (player_submission_progress submission in main_submissions) {
            result_score += submission.score_in_percents;
        } 
        return result_score / main_submissions.Count;        
    }
    
    /// <summary>
    /// Throws for a submission with no recorded result; IsPlayedSubmission tells whether one
    /// exists.
    /// </summary>
    public player_submission_progress GetSubmissionProgress(int submission_id)
    {
        var found = submissions_progress.FirstOrDefault(a => a.submission_id == submission_id);
        if (found == null) {
            throw new ArgumentOutOfRangeException("Can't get submission progress for not played submission. Submission id: " + submission_id);
        }
        return found;
    }

    public bool IsPlayedSubmission(int id)
    {
        return submissions_progress.Any(a => a.submission_id == id);
    }

    /// <summary>
    /// A played submission with score 0 counts as played but not as completed.
    /// </summary>
    public bool IsCompletedSubmission(int id) {
        return submissions_progress.Any(a => a.submission_id == id && a.score_in_percents != 0);
    }

    /// <summary>
    /// Groups opened accesses by tower and requires each group to have one above the grade. With
    /// nothing opened, the check passes.
    /// </summary>
    public bool IsAllTowerAboveGrade(int grade)
    {
        var towers = main.instance.accesses.Where(access => access_opened.Contains(access.id));  
        var towers_grouped_by_name = towers.GroupBy(access => access.tower, access =>access);
        var above_grade_towers = towers_grouped_by_name.Select(enum_group => enum_group.FirstOrDefault(a => a.grade > grade));
        return above_grade_towers.All(a => a != null);
    }
    
    /// <summary>
    /// Unlocks the tower's next grade by name, and grades above 5 throw. A successful unlock of an
    /// access that is not open from the start reports the matching open_towers achievement at 100.
    /// </summary>
    public AccessUnlockResults UnlockAccess(game.towers_name tower)
    {
        int grade = GetHighestAvaibleGrade(tower) + 1;
        string tower_name = tower.ToString() + grade.ToString();
        access_struct access = main.instance.get_access(tower_name);
        if (grade > 5)
        {
            throw new ArgumentOutOfRangeException("Can't upgrade tower above 5 grade");
        }
        var result = UnlockAccess(access.id);
        if (result == AccessUnlockResults.success && !access.is_avaible_on_start)
        {

            achievement_struct tower_achieve = main.instance.achievments.
                                                    FirstOrDefault(a => a.type == achievement_struct.achievement_types.open_towers &&
                                                                        a.value == tower_name);
            if (tower_achieve != null)
            {
                achiev_progress.report_progress(100, tower_achieve);
            }
            
        }
        return result;
    }

    /// <summary>
    /// The setter notifies on_real_money_changed with the new balance; achievement rewards add
    /// crystals through it.
    /// </summary>
    public int RealMoney
    {
        get { return real_money; }
        set { 
            real_money = value;
            if (on_real_money_changed != null)
            {
                on_real_money_changed(real_money);
            }
        }
    }
}
