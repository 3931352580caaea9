/*
 * Info panel for a selected submission that flies out from a point on the map. load() fills the
 * preview, title and reward line and hides every widget but the one carrying the position tween.
 * It then plays the position and scale tweens from that point's screen position to the panel's
 * rest place. When the forward tween finishes, all widgets are shown and the description is typed
 * out. hide() plays both tweens backward, and that finish hides all widgets.
 */
using UnityEngine;
using System.Collections.Generic;
using System;


public class map_screen_submission_info : MonoBehaviour
{
    public float distance_from_ico = 30f;

    public UIGrid achievments_container;
    public UILabel submission_header;
    public UILabel submission_description;
    public GameObject go_btn;
    public UITexture preview_place;
    public GameObject achievment_label_prefab;
    public TweenPosition _position_tweener;
    public TweenScale _scale_tweener;
    public TypewriterEffect info_anim;

    public UILabel max_reward_drop_info;
    public UISprite points_ico;

    protected sub_mission_struct _current_submission;
    protected List<UILabel> _achievment_labels = new List<UILabel>();

    void Awake()
    {
        // Three achievement labels are created at scale 32 and hidden, and every reveal in
        // _on_tween_done hides them again.
        for (int i = 0; i < 3; i++)
        {
            GameObject new_line = NGUITools.AddChild(achievments_container.gameObject, achievment_label_prefab);
            new_line.transform.localScale = new Vector3(32, 32, 1);
            _achievment_labels.Add(new_line.GetComponent<UILabel>());
            NGUITools.SetActive(new_line, false);
        }
        _position_tweener.enabled = false;
        _position_tweener.onFinished += _on_tween_done;
        _scale_tweener.enabled = false;
        NGUITools.SetActive(gameObject, false);
    }
    public void load(sub_mission_struct submission, Vector3 viewport_point)
    {
        NGUITools.SetActive(gameObject, true);
        // disable all child without position tweener
        ngui_ex.iterate_over_childs_ngui_childs<UIWidget>(gameObject, a =>
            {
                if (a.gameObject != _position_tweener.gameObject)
                {
                    NGUITools.SetActive(a.gameObject, false);
                }
                else
                {
                    NGUITools.SetActive(a.gameObject, true);
                }
            });
        _current_submission = submission;
        preview_place.mainTexture = _current_submission.preview;
        submission_header.text = _current_submission.title;
        submission_description.text = string.Empty;

        string rp_str = string.Empty;
        if (_current_submission.is_additional)
        {
            // Both branches show the last element of research_point_reward, so the array must not
            // be empty.
            rp_str = _current_submission.research_point_reward[_current_submission.research_point_reward.Length-1].ToString();
        }
        else
        {
            rp_str = _current_submission.research_point_reward[_current_submission.research_point_reward.Length-1].ToString();
        }
        max_reward_drop_info.text = Localization.instance.Get(max_reward_drop_info.GetComponent<UILocalize>().key) + " " + rp_str;

        

        // The icon goes just past the printed text: printed width times the label's x scale, plus
        // the label's x, plus distance_from_ico, e.g. width 5 at scale 20 from x 10 gives 10 + 100
        // + 30 = 140.
        float ico_x = Vector2.Scale(max_reward_drop_info.font.CalculatePrintedSize(max_reward_drop_info.text, false, UIFont.SymbolStyle.None), max_reward_drop_info.transform.localScale).x +
                        max_reward_drop_info.transform.localPosition.x + distance_from_ico;

        points_ico.transform.localPosition = new Vector3(ico_x, points_ico.transform.localPosition.y, 0);
        // viewport_point is converted with the NGUI camera that handled the current event.
        _show_tween(UICamera.currentCamera.ViewportToScreenPoint(viewport_point));
    }

    protected void _show_tween(Vector3 from)
    {
        // Screen pixels become an offset from the screen center, then an offset from the preview's
        // parent, so the panel starts at the clicked point and tweens to zero.
        Vector2 screen_point = (Vector2)from - new Vector2(Screen.width / 2, Screen.height / 2);
        Vector3 prepared_screen_point = screen_point - (Vector2)preview_place.transform.parent.gameObject.transform.localPosition;
        _position_tweener.from = prepared_screen_point;
        _position_tweener.to = Vector3.zero;
        _position_tweener.Play(true);
        _scale_tweener.Play(true);
    }

    protected void _on_tween_done(UITweener tweener)
    {
        // The direction shows which Play ran last: Reverse means hide() finished, Forward means
        // load() finished.
        if (_position_tweener.direction == AnimationOrTween.Direction.Reverse)
        {
            ngui_ex.iterate_over_childs_ngui_childs<UIWidget>(gameObject, a =>
            {
                NGUITools.SetActive(a.gameObject, false);
            });
        }
        if (_position_tweener.direction == AnimationOrTween.Direction.Forward)
        {
            info_anim.Play(_current_submission.description);
            ngui_ex.iterate_over_childs_ngui_childs<UIWidget>(gameObject, a =>
            {
                    NGUITools.SetActive(a.gameObject, true);
            });
            _achievment_labels.ForEach(a => NGUITools.SetActive(a.gameObject, false));
        }
    }
    public void hide()
    {
        ngui_ex.iterate_over_childs_ngui_childs<UIWidget>(gameObject, a =>
        {
            if (a.gameObject != _position_tweener.gameObject)
            {
                NGUITools.SetActiveSelf(a.gameObject, false);
            }
        });
        // The position tween's widget stays visible so it can animate back, and its finish
        // callback hides everything.
        _position_tweener.Play(false);
        _scale_tweener.Play(false);
    }
}
