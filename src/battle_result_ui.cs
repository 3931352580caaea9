/*
 * Drives the end-of-battle result screen: it takes the last battle result from main (or a fixed
 * fallback), sets up the labels, buttons and background, then plays a chain of tweens. The chain
 * runs energy and HP slide-ins, then number count-ups, the civilians-saved text, the earned stars
 * and the reward reveal. The reveal may open the research or game-complete popup. Every navigation
 * button goes through _check_sharing, which on a win may post to Facebook and grant the sharing
 * reward before the stored action changes the screen.
 */
using UnityEngine;
using System;
using System.Linq;
using Prime31;
using Newtonsoft.Json.Linq;

public class battle_result_ui: base_ui
{
    public UICheckbox facebook_checkbox;
    public GameObject research_btn;

	public GameObject research_money_container;
	public GameObject real_money_container;
	

	public GameObject stars_placeholders_container;
	public GameObject stars_container;
	
	public TweenAlpha _civilians_saved_back_tweener;
	
	public TweenPosition _energy_save_tweener;
	public TweenPosition _hp_save_tweener;

	public GameObject next_btn;
	public GameObject restart_btn;
	public GameObject menu_btn;
	
	public UILabel title_tf;
		
	public UIAnchor energy_left_items_anchor;
	public UIAnchor hp_left_items_anchor;
	
	public UILabel money_saved_value_tf;
	public UILabel money_saved_total_value_tf;
	
	public UILabel hp_save_value_tf;
	public UILabel hp_save_total_value_tf;
	
	public UILabel civilians_saved_tf;
	
	public UILabel facebook_share_reward_tf;
	
	public string civilians_localization_key = "battle_result_screen.civilians_saved_text";
	public string win_title_localization_key = "battle_result_screen.win_title";
	public string lose_title_localization_key = "battle_result_screen.lose_title";
	
	public UITexture[] items_backs = new UITexture[3];
	
	public Texture2D win_back;
	public Texture2D fail_back;	
	
	public GameObject research_window;	
	public GameObject game_complete_window;
	
	/// <summary>
	/// Filled once in Start; every later handler reads it and never changes it.
	/// </summary>
	protected battle_result_data _last_battle_result;
	/// <summary>
	/// Counts finished star tweens; when it equals stars_earned, the reward drop starts.
	/// </summary>
	protected int _stars_tweened;
	
	/// <summary>
	/// Holds the pending navigation action while sharing runs; it is cleared after it runs, so each
	/// stored action runs at most once.
	/// </summary>
	protected Action _sharing_callback;
	
	// Use this for initialization
	public override void Start ()
	{
		base.Start();
		
		NGUITools.SetActive(civilians_saved_tf.gameObject, false);
		NGUITools.SetActive(research_window, false);
		NGUITools.SetActive(game_complete_window, false);
		_civilians_saved_back_tweener.onFinished += this._on_civilians_back_tween_finish;
		
		//energy set of tween animations initialization
		_energy_save_tweener.transform.localPosition = new Vector3(-Screen.width*1.5f, _energy_save_tweener.transform.localPosition.y);
		_hp_save_tweener.transform.localPosition = new Vector3(-Screen.width*1.5f, _hp_save_tweener.transform.localPosition.y);
		
		_energy_save_tweener.from = new Vector3(-Screen.width*1.5f, _energy_save_tweener.transform.localPosition.y);
		_hp_save_tweener.from = new Vector3(Screen.width*1.5f, _hp_save_tweener.transform.localPosition.y);
		
		_energy_save_tweener.to = new Vector3(0, _energy_save_tweener.transform.localPosition.y);
		_hp_save_tweener.to = new Vector3(0, _hp_save_tweener.transform.localPosition.y);
		
		_energy_save_tweener.onFinished += this._on_energy_saved_tweener_finished;
		_hp_save_tweener.onFinished += this._on_hp_saved_tweener_finished;
		
		foreach (UITexture item_back in items_backs)
		{
			if (item_back != null)
			{
			// Stretches each background strip to the screen width divided by the base class's
			// scale; null slots in the array are skipped.
			item_back.transform.localScale = new Vector3(Screen.width/scale, item_back.transform.localScale.y, 1);
			}
		}
		
		if(main.instance != null && main.instance.last_battle_result_data != null)
		{
			_last_battle_result = main.instance.last_battle_result_data;
		}
		else
		{
			// Without a stored result, fixed sample values are used so the screen still has data
			// to show.
			_last_battle_result = new battle_result_data(){
											is_win = true
											, currency_earned = 10
											, money_saved =	25
											, money_total = 100
											, hp_left = 100
											, hp_total = 100
											, result_in_procents = 25
											, stars_earned = 5
											};
		}
		
		
		if(_last_battle_result.is_win)
		{
			facebook_checkbox.isChecked = false;
			back.mainTexture = win_back;
		}
		else
		{
			// On a loss the share checkbox's whole parent is hidden, so no Facebook post can be
			// chosen.
			NGUITools.SetActive(facebook_checkbox.transform.parent.gameObject, false);			
			back.mainTexture = fail_back;
		}
		
		// Stars are hidden only for a lost non-additional submission; in every other case each
		// star's slide-in end is hooked so they can be counted.
		if(!_last_battle_result.is_win && !_last_battle_result.submis_struct.is_additional)
		{
			NGUITools.SetActive(stars_container, false);
			NGUITools.SetActive(stars_placeholders_container, false);			
		}
		else
		{
			foreach (Transform star in stars_container.transform)
			{
				var star_pos = star.GetComponent<TweenPosition>();
				if (star_pos != null)
				{
					star_pos.onFinished += this._on_star_finished;
				}
			}
		}
		
		if(!_last_battle_result.is_win)
		{
			NGUITools.SetActive(next_btn, false);
			
			// With Next hidden, Restart and Menu move right by half the Next background width to
			// stay centred, e.g. width 200 moves them +100.
			var btn_width = next_btn.transform.Find("Background").localScale.x;
			
			var dir = new Vector3(btn_width/2, 0);
			
			restart_btn.transform.localPosition += dir;
			menu_btn.transform.localPosition += dir;
		}

		title_tf.text = _last_battle_result.is_win
			? Localization.instance.Get(win_title_localization_key)
			: Localization.instance.Get(lose_title_localization_key);

        this._init_result_tf(money_saved_value_tf, money_saved_total_value_tf, _last_battle_result.money_saved.ToString(),  _last_battle_result.money_total.ToString());
        this._init_result_tf(hp_save_value_tf, hp_save_total_value_tf, _last_battle_result.hp_left.ToString(),  _last_battle_result.hp_total.ToString());
		
		// The colour animators scale against the totals and start from 0, so colour follows the
		// count-up.
		money_saved_value_tf.GetComponent<ColorProgressAnimator>().maxValue = _last_battle_result.money_total;
		hp_save_value_tf.GetComponent<ColorProgressAnimator>().maxValue = _last_battle_result.hp_total;		
		
		money_saved_value_tf.GetComponent<ColorProgressAnimator>().SetValue(0);
		hp_save_value_tf.GetComponent<ColorProgressAnimator>().SetValue(0);
		
		Debug.Log(_last_battle_result.money_saved + " money saved");
		Debug.Log(_last_battle_result.money_total + " money total");
		
		UIEventListener.Get(restart_btn).onClick += this._on_restart_btn_click;
		UIEventListener.Get(next_btn).onClick += this._on_next_btn_click;
		UIEventListener.Get(menu_btn).onClick += this._on_menu_btn_click;
		UIEventListener.Get(research_btn).onClick += this._on_research_btn_click;

		civilians_saved_tf.GetComponent<TypewriterEffect>().OnAnimationDone += this._on_typewriter_effect_done;
		
		NGUITools.SetActive(real_money_container, false);
		NGUITools.SetActive(research_money_container, false);

		// With no real-money reward, the parent of the reward containers moves to x = 0 so the
		// lone research reward sits centred.
		if(_last_battle_result.real_money_reward == 0)
		{
			var container_parent = research_money_container.transform.parent;
			container_parent.localPosition = new Vector3(0, container_parent.localPosition.y, -1);
		}
		else
		{
			real_money_container.transform.Find("Label").GetComponent<UILabel>().text = _last_battle_result.real_money_reward.ToString();
		}
		
		if(_last_battle_result.currency_earned != 0)
		{
			research_money_container.transform.Find("Label").GetComponent<UILabel>().text = _last_battle_result.currency_earned.ToString();
		}
		
		_set_share_drops_values(main.instance.crystal_reward_for_sharing);

		facebook_checkbox.onStateChange += _on_facebook_checked;
		
		research_btn.GetComponentInChildren<TweenAlpha>().enabled = main.instance.stats.IsNewUnlocksAvaible;
		
		// When the stats hold exactly one submission progress and a reward was earned, all
		// navigation buttons are hidden. Closing the research popup shows them again.
		if(main.instance.stats.SubmissionsProgress.Count == 1)
		{
			if(_last_battle_result.real_money_reward != 0 || _last_battle_result.currency_earned != 0)
			{
				NGUITools.SetActive(restart_btn, false);
				NGUITools.SetActive(next_btn, false);
				NGUITools.SetActive(menu_btn, false);
				NGUITools.SetActive(research_btn, false);
			}	
		}
	}
	
	protected void _on_research_btn_click(GameObject btn)
	{
		_check_sharing(this._process_research_btn_click);
	}
	
	protected void _process_research_btn_click()
	{
		main.instance.stats.CurrentSubmissionId = -1;
		main.instance.screen = main.Screens.upgrade;		
	}
	
	protected void _on_facebook_checked(bool is_checked)
	{
	}
	
	protected void _on_twitte_checked(bool is_checked)
	{
	}	
	
	
	/// <summary>
	/// Shows 0 if this submission was already shared, since the sharing reward is only paid once
	/// per submission.
	/// </summary>
	protected void _set_share_drops_values(int value)
	{		
		this.facebook_share_reward_tf.text = 
			main.instance.stats.FacebookSharedSubmissionIds.Contains(_last_battle_result.submis_struct.id)
				? 0.ToString()
				: value.ToString();
	}
	
	
	protected void _on_typewriter_effect_done()
	{
		// Stars are ordered by x so the leftmost ones light up first. For example, 3 earned out of
		// 5 enables the three leftmost stars' position, scale and alpha tweens.
		var stars = stars_container.transform.GetComponentsInChildren<TweenPosition>();
		
		var tweeners = stars.OrderBy(a=>a.transform.localPosition.x)
							.Take(_last_battle_result.stars_earned);
					
		foreach (var star in tweeners)
		{
			star.enabled = true;
			star.GetComponent<TweenScale>().enabled = true;
			star.GetComponent<TweenAlpha>().enabled = true;
		}
		
		// Additional submissions start the reward drop right away instead of waiting for the stars
		// to finish.
		if(_last_battle_result.submis_struct.is_additional)
		{
			this._show_money_drop();
		}
	}
	
	protected void _on_star_finished(UITweener tweener)
	{
		// Nudges each finished star up one unit before counting it.
		tweener.gameObject.transform.localPosition += Vector3.up;
		
		_stars_tweened++;
		
		if(_stars_tweened == _last_battle_result.stars_earned)
		{	
			this._show_money_drop();	
		}
	}
	
	
	protected void _show_money_drop()
	{
		// The container is shown only when some reward exists; its TweenScale end then leads to
		// _on_research_money_tween_finish.
		if(_last_battle_result.currency_earned != 0 || _last_battle_result.real_money_reward != 0)
		{
			NGUITools.SetActive(research_money_container, true);
		}		
		
		// Removed before it is added, so a second call (an additional submission won with stars)
		// does not run _on_research_money_tween_finish twice per tween finish.
		research_money_container.GetComponent<TweenScale>().onFinished -= this._on_research_money_tween_finish;
		research_money_container.GetComponent<TweenScale>().onFinished += this._on_research_money_tween_finish;
	}
	
	protected void _on_research_money_tween_finish(UITweener tweener)
	{ 
		// The research popup opens under the same one-progress-plus-reward rule that hid the
		// buttons in Start, with an overlay and input locked to the UIWindows layer.
		if(main.instance.stats.SubmissionsProgress.Count == 1)
		{
			if(_last_battle_result.real_money_reward != 0 || _last_battle_result.currency_earned != 0)
			{
				show_overlay();
				_lock_for_layer("UIWindows");
				NGUITools.SetActive(research_window, true);
				UIEventListener.Get(research_window.transform.Find("close_btn").gameObject).onClick += this._on_research_window_close_btn_click;
				UIEventListener.Get(research_window.transform.Find("btn_rsz").gameObject).onClick += this._on_to_research_btn_click;				
			}	
		}	
		
		// Can open alongside the research popup; both lock input to UIWindows until closed.
		if(this._is_last_mission())
		{
			show_overlay();
			_lock_for_layer("UIWindows");
			NGUITools.SetActive(game_complete_window, true);
			
			UIEventListener.Get(game_complete_window.transform.Find("close_btn").gameObject).onClick += this._on_complete_window_close_btn_click;
			UIEventListener.Get(game_complete_window.transform.Find("btn_rsz").gameObject).onClick += this._on_class_btn_click;
		}
		
		// Each reward label is shown only when its own amount is non-zero.
		if(_last_battle_result.real_money_reward != 0)
		{
			NGUITools.SetActive(real_money_container, true);			
		}
		
		if(_last_battle_result.currency_earned != 0)
		{
			NGUITools.SetActive(research_money_container, true);			
		}
	}
	
	/// <summary>
	/// Undoes the popup lock: removes the overlay and gives input back to the GUI layer.
	/// </summary>
	protected void _on_complete_window_close_btn_click(GameObject btn)
	{
		hide_overlay();
		_lock_for_layer("GUI");
		NGUITools.SetActive(game_complete_window, false);
	}
	
	protected void _on_class_btn_click(GameObject btn)
	{
		hide_overlay();
		_lock_for_layer("GUI");
		NGUITools.SetActive(game_complete_window, false);
		
		Application.OpenURL("market://details?id=com.garmerel.walkingdead");
	}
	
	/// <summary>
	/// Routes through the normal research handler, so the sharing check also runs from the popup.
	/// </summary>
	protected void _on_to_research_btn_click(GameObject btn)
	{
		_on_research_btn_click(btn);
	}
	
	/// <summary>
	/// Besides closing the popup, shows the four buttons that Start hid for the first-progress
	/// reward case.
	/// </summary>
	protected void _on_research_window_close_btn_click(GameObject btn)
	{
		hide_overlay();
		_lock_for_layer("GUI");		
		NGUITools.SetActive(research_window, false);
		NGUITools.SetActive(restart_btn, true);
		NGUITools.SetActive(next_btn, true);
		NGUITools.SetActive(menu_btn, true);
		NGUITools.SetActive(research_btn, true);
		
	}
	
	protected void _on_civilians_back_tween_finish(UITweener tweener)
	{
		// For additional submissions, anything above 87 is shown as 100: 90 becomes 100, 87 stays
		// 87.
		var res_val = _last_battle_result.result_in_procents;

		if(_last_battle_result.submis_struct.is_additional)
		{
			res_val =  res_val   > 87 ? 100 : res_val;
		}

		// The localized template takes the value as its {0} argument, and a percent sign is
		// appended before the typewriter plays it.
		var text = string.Format(Localization.instance.Get(civilians_localization_key), res_val)  + "%";
		NGUITools.SetActive(civilians_saved_tf.gameObject, true);
		civilians_saved_tf.GetComponent<TypewriterEffect>().Play(text);
	}
	
	protected void _on_energy_saved_tweener_finished(UITweener tweener)
	{
		// The label counts up to money_saved after the energy panel arrives.
		money_saved_value_tf.GetComponent<label_value_tweener>().to = _last_battle_result.money_saved;
		money_saved_value_tf.GetComponent<label_value_tweener>().play();
	}
	
	protected void _on_hp_saved_tweener_finished(UITweener tweener)
	{
		hp_save_value_tf.GetComponent<label_value_tweener>().to = _last_battle_result.hp_left;
		hp_save_value_tf.GetComponent<label_value_tweener>().play();
		
		// HP arriving is what starts the civilians background fade, which leads on to the
		// typewriter text and the stars.
		_civilians_saved_back_tweener.Play(true); 
	}
	
	protected void _init_result_tf(UILabel value, UILabel total_value, string left_value, string max_value)
	{
		// Measures the value text so the "/total" label can sit right after it. For example, a
		// printed width of 40 at value scale 0.5 gives a shift of 20 to the right.
		Vector2 leftitems_value_size = total_value.font.CalculatePrintedSize(left_value, false, UIFont.SymbolStyle.None);
		
		var shift_x = Vector2.Scale(leftitems_value_size, value.transform.localScale).x;
		
		total_value.transform.localPosition = value.transform.localPosition + new Vector3(shift_x, 0);
		
		total_value.text =  "/" + max_value;
		
	}
	
	protected void _on_restart_btn_click(GameObject btn)
	{
		_check_sharing(this._process_restart);
	}
	
	/// <summary>
	/// CurrentSubmissionId is left unchanged, so the battle restarts the same submission after any
	/// saved battle state is erased.
	/// </summary>
	protected void _process_restart()
	{
		if (game_saved_data.is_save_data_exists)
		{
			game_saved_data.erase();
		}
		main.instance.screen = main.Screens.battle;
	}
	
	protected void _on_next_btn_click(GameObject btn)
	{
		_check_sharing(this._process_next_btn_click);
	}
	
	/// <summary>
	/// Goes to the map when the game is finished or the mission has no submission at the next query
	/// position. Otherwise it stores that submission and starts its battle.
	/// </summary>
	protected void _process_next_btn_click()
	{
		if(this._is_last_mission())
		{
			_process_meun_btn_click();
		}
		else
		{
			sub_mission_struct cur_submis = main.instance.get_submission(main.instance.stats.CurrentSubmissionId);
			
			mission_struct cur_mis = main.instance.get_mission(cur_submis.id);
			
			var next_submis = cur_mis.submissions.FirstOrDefault(a=>a.query_position == cur_submis.query_position + 1);
			
			if(next_submis == null)
			{
				_process_meun_btn_click();
				return;
			}
			
			main.instance.stats.CurrentSubmissionId = next_submis.id;
			main.instance.screen = main.Screens.battle;
		}
	}
	
	/// <summary>
	/// Returns true when no next mission exists after the current submission. If the next
	/// submission in this mission is missing or additional, the method looks for a mission at the
	/// next query position and returns true when there is none. It returns false when a
	/// non-additional next submission or a next mission is found.
	/// </summary>
	protected bool _is_last_mission()
	{
		
		sub_mission_struct cur_submis = main.instance.get_submission(main.instance.stats.CurrentSubmissionId);
		
		mission_struct cur_mis = main.instance.get_mission(cur_submis.id);
		
		var next_submis = cur_mis.submissions.FirstOrDefault(a=>a.query_position == cur_submis.query_position + 1);
		
		if(next_submis == null || next_submis.is_additional)
		{
			var next_mis = main.instance.missions.FirstOrDefault(a=>a.query_position == cur_mis.query_position + 1);
			
			if(next_mis == null)
			{
				return true;
			}		

			next_submis = next_mis.submissions.First(a=>a.query_position == 0);

			if(next_submis == null)
			{
				return true;
			}			

		}

		
		return false;
	}
	
	protected void _on_menu_btn_click(GameObject btn)
	{
		_check_sharing(this._process_meun_btn_click);
	}
	
	protected void _process_meun_btn_click()
	{
		main.instance.stats.CurrentSubmissionId = -1;
		main.instance.screen = main.Screens.map;
	}
	
	/// <summary>
	/// On a loss the action runs at once with no sharing. On a win the action is stored, a Facebook
	/// post is started if the box is checked, and then the action runs and is cleared.
	/// </summary>
	protected void _check_sharing(Action clback)
	{
		if(!_last_battle_result.is_win)
		{
			if(clback != null)
				clback();
			
			clback = null;

			return;
		}
		
		_sharing_callback = clback;

		if (facebook_checkbox.isChecked)
		{
			this._make_fb_post();
		}	

		if(_sharing_callback != null)
			_sharing_callback();

		_sharing_callback = null;
	}
	
	/// <summary>
	/// Login and reauth failures hide the loading indicator and run any still-stored action, so
	/// navigation is not left pending.
	/// </summary>
	protected void _on_fb_login_failed(P31Error arg)
	{
		Debug.Log("fb login failed. arg " + arg);
		
		hide_loading();
		
		if(_sharing_callback != null)
			_sharing_callback();
		
		_sharing_callback = null;
	}
	
	protected void _on_fb_login_success()
	{
		Debug.Log("fb login success");

		hide_loading();
				
		show_loading(true);	
	}
	
	protected void _on_fb_reauth_failed(string arg)
	{
		Debug.Log("Facebook reauth failed. arg : " + arg);
		
		hide_loading();
			
		if(_sharing_callback != null)
			_sharing_callback();
		
		_sharing_callback = null;
	}
	
	protected void _on_fb_reauth_success()
	{
		Debug.Log("fb reauth success");

		hide_loading();		
		
		this._make_fb_post();
	}
	
	protected void _make_fb_post()
	{
		Debug.Log("making fb post");

		show_loading(true);
		
		// When Facebook is not initialized, login is started with WallPost as its callback.
		// Otherwise WallPost runs directly with an empty, non-null token, so the post goes ahead.
		if (!main.isFBInit)
		{
			main.facebook.LogIn(this.WallPost, null);
		}
		else
		{
			this.WallPost(new JObject());	
		}
		// The shown reward is added once per submission and saved as soon as the post is started,
		// whatever the post's outcome.
		if (!main.instance.stats.FacebookSharedSubmissionIds.Contains(_last_battle_result.submis_struct.id))
		{
			main.instance.stats.RealMoney += main.instance.crystal_reward_for_sharing;
			main.instance.stats.FacebookSharedSubmissionIds.Add(_last_battle_result.submis_struct.id);
		}
		player_saved_data.save();
	}

	/// <summary>
	/// A null token only logs. Otherwise the virality entry is chosen: the mission-level one if
	/// this submission is its mission's last, else the submission-level one. First throws if no
	/// entry matches.
	/// </summary>
	private void WallPost(JToken meToken)
	{
		Debug.Log("LOGIN getMeDone");	
		if (meToken != null)
		{
			base_virality_struct virality_struct = null;
				
			var cur_mis = main.instance.get_mission(_last_battle_result.submis_struct.id);

			Debug.Log("current mision id: " + cur_mis.id);
			Debug.Log("_last_battle_result.submis_struct.id: " + _last_battle_result.submis_struct.id);

			var is_mis_last =   cur_mis.last_submission == _last_battle_result.submis_struct;

			if(is_mis_last)
			{
				virality_struct = main.instance.virality
					.First(a => a.virality_platform == base_virality_struct.virality_platforms.facebook
				        && a.virality_target == base_virality_struct.virality_targets.mission
				        && a.target_id == cur_mis.id);	
			}
			else
			{
				virality_struct = main.instance.virality
					.First(a => a.virality_platform == base_virality_struct.virality_platforms.facebook
				        && a.virality_target == base_virality_struct.virality_targets.submission
				        && a.target_id == _last_battle_result.submis_struct.id);
			}

			Debug.Log("post id: " + virality_struct.target_id + ",message: " + virality_struct.message + ", link: " + virality_struct.link + ", link name: " + virality_struct.link_name + ", link_to_image: " + virality_struct.link_to_image);
			// The entry's image, message and link fill Open Graph properties, which are sent as a
			// serialized JSON action on the user's feed.
			var post_Data = new JObject();
            post_Data.Add("og:title", "Dead Defence");
            post_Data.Add("fb:app_id", "YOUR_FACEBOOK_APP_ID");
            post_Data.Add("og:image", virality_struct.link_to_image);
            post_Data.Add("og:description", virality_struct.message);
            post_Data.Add("og:url", virality_struct.link);
            main.facebook.WallPost("mission", "me/deaddefence:pass", post_Data.ToString() );
		}
		else
		{
			Debug.Log("LOGIN getMeDone token==null");	
		}
	}
}
