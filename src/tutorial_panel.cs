/*
 * Slides a dialogue panel in from the left or right screen edge with a TweenPosition, types the
 * localized text once the slide-in ends, and can play a voice clip after a configured delay. A
 * click skips the step. Hiding reverses the tween, and the finish of that reverse runs the
 * callback stored by show, if any. _is_showed tells the tween-finish handler which direction just
 * ended. _shows_count keeps a stale auto-hide timer from closing a newer panel, and
 * _is_played_to_end stops an unpause from restarting a voice line that already ended or was
 * skipped.
 */
using UnityEngine;

public class tutorial_panel : MonoBehaviour {
	public UILabel panel_text;
	public UISpriteAnimation head_animation;

	public enum show_sides {
		left,
		right
	}
	/// <summary>
	/// Packed positions for the left side: x and y place face_container, z and w place
	/// label_container; right_position is read the same way.
	/// </summary>
	public Vector4 left_position;
	public Vector4 right_position;
	public GameObject face_container;
	public GameObject label_container;

	protected TweenPosition _pos_tweener;
	protected Bounds _panel_bounds;
	protected TypewriterEffect _typewriter;
	protected string _current_text;
	protected bool _is_showed;
	protected System.Action _callback;
	protected AudioClip _next_clip;
	protected bool _is_inited;
	protected bool _is_played_to_end;
	protected int _shows_count;

	/// <summary>
	/// Runs its setup only once, because show calls Awake itself when it runs before Unity has. The
	/// level speed subscription is made only when game.instance exists, and OnDestroy undoes both
	/// subscriptions.
	/// </summary>
	private void Awake () {
		if (!_is_inited) {
			_pos_tweener = GetComponent<TweenPosition> ();
			_pos_tweener.onFinished += _on_tweener_finshed;
			_panel_bounds = NGUIMath.CalculateRelativeWidgetBounds(transform);
			_typewriter = panel_text.GetComponent<TypewriterEffect>();
			_typewriter.OnAnimationDone += _on_writer_animation_done;
			_is_inited = true;
			UIEventListener.Get(gameObject).onClick += _on_panel_click;
			
			if (game.instance) {
				game.instance.get_level().on_speed_changed += _on_game_speed_changed;
			}
			audio.mute = !main.instance.stats.IsSoundEnabled;
			main.instance.stats.on_sound_changed += _on_sound_changed;
		}
	}

	protected void _on_sound_changed (bool is_enabled) {
		audio.mute = !is_enabled;
	}

	private void OnDestroy() {
		main.instance.stats.on_sound_changed -= _on_sound_changed;
		if (game.instance) {
			game.instance.get_level().on_speed_changed -= _on_game_speed_changed;
		}
	}

	/// <summary>
	/// Pausing the game pauses the voice; any other speed state resumes it only if it is not
	/// already playing and has not been played to the end or skipped.
	/// </summary>
	protected void _on_game_speed_changed (level.speed_states new_state) {
		Debug.Log ("new game speed: " + new_state);
		if (new_state == level.speed_states.PAUSED) {
			audio.Pause ();
		} else {
			if (!audio.isPlaying && !_is_played_to_end) {
				audio.Play ();
			}
		}
	}

	protected void _on_panel_click (GameObject panel) {
		_skip_step ();
	}

	protected void _skip_step () {
		CancelInvoke ("_delayed_voice_start");
		CancelInvoke ("_reset_head_animation");
		// A skipped line counts as played to end, so a resume does not start it again.
		_is_played_to_end = true;
		audio.Stop ();
		_typewriter.Stop ();
		hide ();
	}

	public void play_voice (AudioClip clip) {
		_is_played_to_end = false;
		_next_clip = clip;
		// The clip is held in _next_clip until the delay of tutorial_timeout_before_voice_start
		// seconds runs out.
		Invoke("_delayed_voice_start", main.instance.tutorial_timeout_before_voice_start);
	}

	protected void _delayed_voice_start () {
		head_animation.namePrefix = "talk";
		// After the clip's length, _reset_head_animation marks the line as played to end, so a
		// later unpause does not play it again.
		Invoke("_reset_head_animation", _next_clip.length);
		audio.clip = _next_clip;
		audio.Play();
	}

	protected void _reset_head_animation () {
		_is_played_to_end = true;
	}

	protected void _on_writer_animation_done () {
		// Auto-hides a fixed time after the text finishes typing, unless another panel has been
		// shown since. The 1 is passed to the timer together with the delay and the hide callback.
		int shown = _shows_count;
		main.instance.timer.Add (main.instance.tutorial_time_before_dialog_hide, () => {
			if (shown == _shows_count) hide ();
		}, 1);
	}


	protected void _on_tweener_finshed (UITweener tweener) {
		if (_is_showed) {
			_typewriter.Play (_current_text);
		} else {
			if (_callback != null) {
				// Cleared before the call so a later hide without a new callback does not run it
				// again, and a callback that shows the next step with its own callback keeps it.
				System.Action callback = _callback;
				_callback = null;
				callback ();
			}
		}
	}
	public void show (show_sides side, string localization_key) {
		if (!_is_inited) Awake ();
		// The label is cleared so the previous text does not show during the slide-in; typing
		// starts only when the tween finishes.
		panel_text.text = string.Empty;
		Vector3 from = Vector3.zero, to = Vector3.zero;
		UIRoot root = NGUITools.FindInParents<UIRoot>(gameObject);
		// Converts screen pixels into UI root units, e.g. activeHeight 720 on a 1080-pixel screen
		// gives 0.667.
		float uisf = root.activeHeight /(float)Screen.height;
		_current_text = Localization.instance.Get (localization_key);
		switch (side) {
		case show_sides.left:
			// Starts 200 screen pixels past the left edge and ends 200 pixels inside it, counted
			// from the centre. E.g. with a width of 1920 and uisf 0.667, from.x is about -773 and
			// to.x is about -507.
			from = new Vector3 ((-Screen.width - 400)*uisf/2f, 0, -2);
			to = new Vector3 ((-Screen.width + 400) * uisf / 2f, 0, -2);
			face_container.transform.localPosition = new Vector3(left_position.x, left_position.y, -1);
			label_container.transform.localPosition = new Vector3 (left_position.z, left_position.w, -1);
			break;

		case show_sides.right:
			from = new Vector3 ((Screen.width + 400) * uisf / 2f, 0, -2);
			to = new Vector3 ((Screen.width - 400) * uisf / 2f, 0, -2);
			face_container.transform.localPosition = new Vector3(right_position.x, right_position.y, -1);
			label_container.transform.localPosition = new Vector3 (right_position.z, right_position.w, -1);
			break;
		}
		_pos_tweener.from = from;
		_pos_tweener.to = to;
		_pos_tweener.Play (true);
		_is_showed = true;
		_shows_count++;
	}

	/// <summary>
	/// The callback runs once, after the hide tween that follows this show has finished.
	/// </summary>
	public void show (show_sides side, string localization_key, System.Action clback) {
		_callback = clback;
		show (side, localization_key);
	}

	public void hide () {
		_is_showed = false;
		_pos_tweener.Play (false);
	}
}
