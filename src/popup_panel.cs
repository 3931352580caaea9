/*
 * Shows achievement popups one at a time: show fills the panel and tweens it down by the border
 * height, and when that ends it plays back up after delay_before_hide. Achievements arriving while
 * a tween runs wait in a queue and show in arrival order once the panel is idle again.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class popup_panel : MonoBehaviour {
    public UILabel popup_label;
    public tk2dAnimatedSprite grade_level_sprite;
    public UISprite popup_ico_place;

    public float delay_before_hide = 3f;

    public string access_opened_localization_key = "battle_ui.popup_panel.access_opened";
    public string achiev_unlocked_localization_key = "battle_ui.popup_panel.achiev_unlocked";

    protected TweenPosition _tweener;
    protected float _panel_height;
    protected Vector3 _start;
    protected Vector3 _end;

    protected enum tween_states {
        up,
        down,
        idle,
    }
    protected tween_states _tween_state = tween_states.idle;

    private List<show_queue_item> _show_queue = new List<show_queue_item>(); 

    internal class show_queue_item {
        public achievement_struct achieve_data;
    }

    private void Awake() {
        // The parent survives scene loads, and its scale copies the main UI so the popup matches
        // it.
        DontDestroyOnLoad(gameObject.transform.parent.gameObject);
        _tweener = GetComponent<TweenPosition>();
        _tweener.enabled = true;

        _panel_height = transform.Find("border").localScale.y;
        _start = transform.localPosition;
        // The slide distance is the border's vertical scale.
        _end = transform.localPosition - new Vector3(0, _panel_height, 0);

        _tweener.from = _start;
        _tweener.to = _end;

        _tweener.onFinished += _on_tween_finished;

        transform.parent.localScale = main.ui.transform.localScale;
    }

    public void Start() {
        gameObject.transform.parent.gameObject.GetComponent<UIAnchor>().uiCamera = main.ui.GetComponent<UIRoot>().GetComponentInChildren<UICamera>().camera;
    }

    protected void _on_achievement_earned(string id) {
        // First throws if no achievement has a matching gamecenter_id.
        show(main.instance.achievments.First(a => a.gamecenter_id == id));
    }

    public void show(achievement_struct achieve) {
        // A busy panel queues the request instead of interrupting the current slide.
        if (_tween_state != tween_states.idle) {
            _show_queue.Add(new show_queue_item {
                achieve_data = achieve,
            });
            return;
        }

        grade_level_sprite.gameObject.SetActive(false);
        popup_ico_place.spriteName = achieve.ico_name;
        popup_label.text = Localization.instance.Get(achiev_unlocked_localization_key) + achieve.title;

        _show();
    }

    protected void _show() {
        _tweener.delay = 0;
        _tweener.Play(true);
        _tween_state = tween_states.down;
    }

    protected void _on_tween_finished(UITweener tweener) {
        // down finishing starts the delayed return; up finishing frees the panel and shows the
        // oldest queued achievement.
        if (_tween_state == tween_states.down) {
            _tweener.delay = delay_before_hide;
            _tweener.Play(false);
            _tween_state = tween_states.up;
        } else if (_tween_state == tween_states.up) {
            _tween_state = tween_states.idle;
            if (_show_queue.Count > 0) {
                var next = _show_queue.First();
                _show_queue.Remove(next);
                show(next.achieve_data);
            }
        }
    }
}
