/*
 * Data for a share post: a localized message, link and image fields, and the platform and target
 * (mission, submission or authorization) it belongs to, with target_id naming which one.
 */
using UnityEngine;
using System;
using Random = UnityEngine.Random;

[Serializable]
public class base_virality_struct
{
    [SerializeField]
    protected string _message_localization_key;
    public string message {
        get 
        {
            // Looked up on every read, with no caching.
            return Localization.instance.Get(_message_localization_key);
        }
    }
    public string link;
    public string link_name;
    public string link_to_image;

    public virality_targets virality_target;
    public int target_id;

    public virality_platforms virality_platform;
    public enum virality_platforms
    {
        facebook
    }
    public enum virality_targets
    {
        mission,
        submission,
        authorization
    }
}
