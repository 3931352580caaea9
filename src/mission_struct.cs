/*
 * A mission with a localized title and its submissions. The title is fetched on first read. The
 * submission array is sorted once, in place, by descending query position before it is returned.
 */
using UnityEngine;
using System;
using System.Linq;

[Serializable]
public class mission_struct
{
    [SerializeField]
    private int __real_money_reward;

    [SerializeField]
    private int __id;
    public int id
    {
        get { return __id; }
    }

    [SerializeField]
    private string __locaization_key;
    private string __title;
    public string title
    {
        get {
            if (!__is_localized) {
                _localize();
            }
            return __title;
        }
    }

    [SerializeField]
    private sub_mission_struct[] __submissions;
    public sub_mission_struct[] submissions {
        get {
            if (!__is_sorted) {
                _sort_submissions();
            }
            return __submissions;
        }
    }

    [SerializeField]
    private int __query_position;
    public int query_position {
        get { return __query_position; }
    }

    private bool __is_localized;
    private void _localize() {
        __title = Localization.instance.Get(__locaization_key);
        __is_localized = true;
    }
    public int real_money_reward 
    {
        get { return __real_money_reward; }
    }

    private bool __is_sorted;

    private void _sort_submissions() {
        Array.Sort(__submissions, _submission_sorter);
        __is_sorted = true;
    }
    /// <summary>
    /// Returns b minus a, so higher query positions come first: positions 1, 3, 2 become 3, 2, 1.
    /// </summary>
    private int _submission_sorter(sub_mission_struct a, sub_mission_struct b) {
        return b.query_position - a.query_position;
    }

    /// <summary>
    /// First throws when there are no submissions or every submission is additional.
    /// </summary>
    public sub_mission_struct last_submission {
        // The regular submission with the highest query_position; an additional one after it is a bonus.
        get { return submissions.Where(a => !a.is_additional).OrderByDescending(a => a.query_position).First(); }
    }


}
