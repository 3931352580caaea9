/*
 * Acts as the game's persistent root object: it keeps a static instance, holds the configured game
 * data (missions, towers, accesses, buffs, bank products) and owns the player's stats. Awake picks
 * the language, sorts missions and sets up the bank and log forwarding. Start creates or loads
 * player stats and opens the menu. Screen changes are made through the screen setter, which saves
 * progress, switches music and loads the matching scene. FacebookPlatform wraps login, profile
 * fetch, friend invites and wall posts on the Facebook SDK, using the static isFBInit flag to
 * defer login until the SDK is initialized.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using PFExtensions;
public class main : MonoBehaviour
{

	#region Vars
	/// <summary>
	/// Comma-separated permission list passed to every FB.Login call below.
	/// </summary>
	public const string FBPermissions = "email, public_profile, publish_actions, user_birthday, user_friends, user_games_activity";

	/// <summary>
	/// Set in Awake; the static properties below read through it, so they need Awake to have run.
	/// </summary>
	public static main instance;
	public string support_email;
	public string facebook_public_link;
	public string app_store_id;
	public bank_manager bank_controller;
	public string buy_all_in_app_id;
	public string leaderboard_gamecenter_id;
	public LoadingGate loader;
	public Vector2 tutorial_tile_position;
	public base_virality_struct[] virality;
	public string flurry_api_key = "YOUR_FLURRY_API_KEY";
	public string facebook_page_id = "YOUR_FACEBOOK_PAGE_ID";
	public string odnoklassnikiAppID = "YOUR_ODNOKLASSNIKI_APP_ID";
	public string odnoklassnikiAppKey = "YOUR_ODNOKLASSNIKI_APP_KEY";
	public string odnoklassnikiAppSecret = "YOUR_ODNOKLASSNIKI_APP_SECRET";
	public float skills_cooldown = 5f;
	public float tutorial_timeout_before_start = 2f;
	public float tutorial_timeout_before_voice_start;
	public float tutorial_time_before_dialog_hide;
	public float[] tutorial_time_between_dialogs;
	public float[] additional_submissions_koeffs = new float[]
	{
		1.0885f,
		1.057f,
		1.0676f,
		1.1422f,
		1.08265f
	};
	public int reward_calculation_koeff = 5;
	public int crystal_reward_for_sharing = 5;
	public int facebook_login_crystals_reward = 10;
	public battle_result_data last_battle_result_data;
	public bank_product_struct[] bank_products;
	public string wallpost_image_link;
	public string wallpost_text;
	public string wallpost_link;
	public string wallpost_link_name;
	public string wallpost_caption;
	public bool Platform2X;
	public access_struct[] accesses;
	public achievement_struct[] achievments;
	public tower_struct[] towers;
	public mission_struct[] missions;
	public base_buff_struct[] buffs;
	public int[] main_build_grades_hp;
	public string levels_folder_path;
	public Timer timer;
	public AudioClip main_menu_theme;
	public AudioClip map_screen_theme;
	protected player_stats _player_stats;
	protected main.Screens _screen;
	protected main.Screens _prev_screen;
	protected AudioSource _main_theme_player;
	protected bool _is_test_mode_activated;
	protected UnityEngine.SocialPlatforms.ISocialPlatform _cur_splat;
	private string _bundleVersion = "1.1.0";
	[SerializeField]
	private int __start_real_money;
	[SerializeField]
	private string __game_save_data_path;
	[SerializeField]
	private string __player_save_data_path;
	private PFSAPI _pfsapi;

	#endregion



	#region Facebook

	public static FacebookPlatform facebook = new FacebookPlatform();
	public static bool isFBInit = false;

	#endregion

	#region Initialization

	private void Awake()
	{
		// -1 equals SleepTimeout.NeverSleep, which keeps the screen on; Start sets it again.
		Screen.sleepTimeout = -1;
		DeviceInfo.Init();
		Application.runInBackground = true;

		string SystemLanguage = GetApplicationSystemLanguage().ToString();
		Debug.Log("Language: " + GetApplicationSystemLanguage().ToString());

		Localization.instance.currentLanguage = "English";		

		// Russian, Ukrainian and Belarusian system languages all map to the Russian localization;
		// every other language stays English.
		if (SystemLanguage == "Russian" || SystemLanguage == "Ukrainian" || SystemLanguage == "Belarusian")
		{
			Localization.instance.currentLanguage = "Russian";
		}


		instance = this;
		this._main_theme_player = base.GetComponent<AudioSource>();
		// Missions are sorted by query_position here so that get_mission can wrap to the first or
		// last element.
		this.missions = (from a in this.missions
			orderby a.query_position
			select a).ToArray<mission_struct>();
		PlayerPrefs.DeleteAll();
		this._cur_splat = UnityEngine.Social.Active;
		this.bank_controller = new bank_manager();
		this.bank_controller.init();
		// From here on, every Unity log message passes through _log_callback_handler.
		Application.RegisterLogCallback(new Application.LogCallback(this._log_callback_handler));

		this._pfsapi = base.GetComponent<PFSAPI>();
	}

	public static SystemLanguage GetApplicationSystemLanguage()
	{
		return Application.systemLanguage;
	}

	public string isJailBreaked()
	{
		loader.logLabel.text = string.Empty;
		return string.Empty;
	}

	/// <summary>
	/// Forwards only errors, exceptions and warnings to PFSAPI, tagged 1000, 1001 and 1002; other
	/// log types leave the tag empty and are dropped.
	/// </summary>
	protected void _log_callback_handler(string message, string stack, LogType log_type)
	{
		string tag = string.Empty;
		int event_id = 0;
		if (log_type == LogType.Error) {
			tag = "***ERROR***";
			event_id = PFEvent.E_ERROR;
		}
		if (log_type == LogType.Exception) {
			tag = "***EXCEPTION***";
			event_id = PFEvent.E_EXEPTION;
		}
		if (log_type == LogType.Warning) {
			tag = "*warning*";
			event_id = PFEvent.E_WARNING;
		}
		if (tag != string.Empty) {
			string tagged_message = tag + " " + message;
			this._pfsapi.LogError (event_id, tagged_message);
			Debug.Log("!!! " + event_id + " " + tagged_message);
		}
	}

	#endregion

	#region Properties

	public string bundleVersion
	{
		get
		{
			return this._bundleVersion;
		}
	}

	public static PFSAPI pfsapi
	{
		get
		{
			return instance._pfsapi;
		}
	}

	public static base_ui ui
	{
		get
		{
			// Searches the loaded scene on each access, so the result follows whichever base_ui
			// exists after a scene load, and it is null when none exists.
			return (base_ui)UnityEngine.Object.FindObjectOfType(typeof(base_ui));
		}
	}

	public static string PLAYER_SAVE_DATA_PATH
	{
		get
		{
			return instance.__player_save_data_path;
		}
	}

	public static string GAME_SAVE_DATA_PATH
	{
		get
		{
			return instance.__game_save_data_path;
		}
	}

	public void process_load(PFBinaryReader reader)
	{
		// A fresh player_stats is created first because stats returns _player_stats; ReadSaveData
		// then fills that new object.
		this._player_stats = new player_stats();
		stats.ReadSaveData(reader);
	}


	public void process_save(PFBinaryWriter writer)
	{
		stats.WriteSaveData(writer);
	}

	public UnityEngine.SocialPlatforms.ISocialPlatform current_splat
	{
		get
		{
			return this._cur_splat;
		}
	}

	public List<int> start_accesses
	{
		get
		{
			// Ids of accesses flagged as available on start, used to seed new player stats.
			return (from a in this.accesses
				where a.is_avaible_on_start == true
				select a.id).ToList<int>();
		}
	}

	public bool is_test_mode_activated
	{
		get
		{
			return this._is_test_mode_activated;
		}
	}

	public int start_real_money
	{
		get
		{
			return this.__start_real_money;
		}
	}

	public tower_struct get_tower_info(string name)
	{
		// Everything from '(' onward is dropped, so an instance name such as "archer1(Clone)"
		// matches "archer1". Returns null if no tower matches.
		int paren_index = name.IndexOf('(');
		if (paren_index >= 0)
		{
			name = name.Remove(paren_index);
		}
		foreach (tower_struct tower in this.towers)
		{
			if (tower.tower_full_name == name)
			{
				return tower;
			}
		}
		return null;
	}

	public access_struct get_access(int access_id)
	{
		access_struct access_info = null;
		foreach (access_struct access in this.accesses)
		{
			if (access.id == access_id)
			{
				access_info = access;
				break;
			}
		}
		// Throws rather than returning null, so callers need not check the result.
		if (access_info == null)
		{
			throw new ArgumentOutOfRangeException("No access with " + access_id + " id were founded");
		}
		return access_info;
	}

	public access_struct get_access(string tower_name)
	{
		int paren_index = tower_name.IndexOf('(');
		if (paren_index >= 0)
		{
			tower_name = tower_name.Remove(paren_index);
		}
		access_struct result = null;
		foreach (access_struct access in this.accesses)
		{
			// Matches the tower name followed by the grade: name "archer" with grade 2 matches
			// "archer2". There is no break, so the last match wins, and null means none.
			if (access.tower_name_as_string.ToString() + access.grade.ToString() == tower_name)
			{
				result = access;
			}
		}
		return result;
	}

	public string get_localized_tower_name(game.towers_name name)
	{
		return Localization.instance.Get("global.towers." + name);
	}

	public base_buff_struct get_buff(base_buff_struct.buff_types type)
	{
		return this.buffs.FirstOrDefault((base_buff_struct a) => a.type == type);
	}

	public string get_localized_tower_name(string name)
	{
		name = string_ex.extract_letters(name);
		return Localization.instance.Get("global.towers." + name);
	}

	public void activate_test_mode()
	{
		// Outside a debug build this throws, so the currency grants below never apply in release
		// builds.
		if (!Debug.isDebugBuild)
		{
			throw new ExecutionEngineException("Can't activate test mode not it debug build");
		}
		this._is_test_mode_activated = true;
		// Each call adds another 10000 to both currencies.
		this.stats.ResearchMoney += 10000;
		this.stats.RealMoney += 10000;
	}

	public main.Screens screen
	{
		get
		{
			return this._screen;
		}
		set
		{
			// The current screen is still the old one here, so progress is saved when leaving
			// battle or upgrade for any screen other than battle.
			if (value != main.Screens.battle && (this.screen == main.Screens.battle || this.screen == main.Screens.upgrade))
			{
				player_saved_data.save();
			}
			string scene_name;
			switch (value)
			{
			case main.Screens.menu:
				scene_name = "main_menu";
				// The menu theme restarts only when coming from battle or map; from other screens
				// the current music keeps playing.
				if (this._screen == main.Screens.battle || this._screen == main.Screens.map)
				{
					this._main_theme_player.PlayMusic(this.main_menu_theme);
				}
				break;
			case main.Screens.battle:
				// Battle starts with the theme player stopped; play_level_theme can start a track
				// later.
				this._main_theme_player.clip = null;
				this._main_theme_player.Pause();
				scene_name = "game";
				break;
			case main.Screens.bank:
				scene_name = "bank_screen";
				break;
			case main.Screens.upgrade:
				scene_name = "upgrade_screen";
				break;
			case main.Screens.map:
				scene_name = "map_screen";
				this._main_theme_player.PlayMusic(this.map_screen_theme);
				break;
			case main.Screens.achieve:
				scene_name = "achieve_screen";
				break;
			case main.Screens.battle_result:
				scene_name = "battle_result_screen";
				break;
			default:
				// An unlisted enum value loads a scene literally named "null".
				scene_name = "null";
				break;
			}
			// From the startup scene "main", the target loads synchronously and the loader is
			// hidden at once. Otherwise the loader is shown and runs _level_loader_wrapper with
			// the scene name.
			if (Application.loadedLevelName == "main")
			{
				Application.LoadLevel(scene_name);
				this.loader.Hide();
			}
			else
			{
				this.loader.Show("scene_loader.loading_title", new Action<string>(this._level_loader_wrapper), scene_name);
			}
			// Resets the time scale, which Quit lowers to 0.01, so each new screen runs at normal
			// speed.
			Time.timeScale = 1f;
			this._prev_screen = this._screen;
			this._screen = value;
		}
	}

	protected void _level_loader_wrapper(string level_name)
	{
		// StartCoroutine by name needs _process_level_load to remain an IEnumerator method on this
		// component.
		base.StartCoroutine("_process_level_load", level_name);
	}

	protected IEnumerator _process_level_load(string level_name)
	{
		AsyncOperation loading_process = Application.LoadLevelAsync(level_name);
		yield return loading_process;
		// After loading the bank screen, the loader is left showing.
		if (level_name != "bank_screen")
		{
			this.loader.Hide();
		}
		yield break;
	}

	public main.Screens prev_screen
	{
		get
		{
			// Reading this rewrites a stored battle_result to map, so the getter never returns
			// battle_result and the change persists.
			if (this._prev_screen == main.Screens.battle_result)
			{
				this._prev_screen = main.Screens.map;
			}
			return this._prev_screen;
		}
	}

	public string[] all_bank_items_ids
	{
		get
		{
			// One extra slot holds buy_all_in_app_id at the end: with 3 products the array has 4
			// ids, indices 0 to 2 from the products and 3 for buy-all.
			string[] ids = new string[this.bank_products.Length + 1];
			this.bank_products.Select((bank_product_struct a) => a.product_id).ToArray<string>().CopyTo(ids, 0);
			ids[ids.Length - 1] = this.buy_all_in_app_id;
			return ids;
		}
	}

	public void play_level_theme(AudioClip clip)
	{
		this._main_theme_player.PlayMusic(clip);
	}

	#endregion

	#region Steps

	public mission_struct get_mission(int current_query_position, int delta)
	{
		int next_query_position = current_query_position + delta;
		mission_struct mission = this.missions.FirstOrDefault((mission_struct a) => a.query_position == next_query_position);
		// With positions 1 to 5 in order, moving from 5 with delta 1 finds no 6, so it wraps to
		// the first mission; from 1 with delta -1 it wraps to the last. Any other delta throws
		// only when no mission matches.
		if (mission == null)
		{
			if (delta == 1)
			{
				mission = this.missions.First<mission_struct>();
			}
			else
			{
				if (delta != -1)
				{
					throw new ArgumentException("Unknown delta");
				}
				mission = this.missions.Last<mission_struct>();
			}
		}
		return mission;
	}

	public void erase_player_stats()
	{
		this._player_stats = new player_stats(this.start_real_money, this.start_accesses);
	}

	public sub_mission_struct get_submission(int submission_id)
	{
		sub_mission_struct result = null;
		foreach (mission_struct mission in this.missions)
		{
			// There is no break, so if several missions contain the id the last one wins; null is
			// returned when none do.
			sub_mission_struct submission = mission.submissions.FirstOrDefault((sub_mission_struct a) => a.id == submission_id);
			if (submission != null)
			{
				result = submission;
			}
		}
		return result;
	}

	public int total_submission_count
	{
		get
		{
			int count = 0;
			foreach (mission_struct mission in this.missions)
			{
				count += mission.submissions.Length;
			}
			return count;
		}
	}

	public mission_struct get_mission(int submission_id)
	{
		mission_struct result = null;
		for (int i = 0; i < this.missions.Length; i++)
		{
			mission_struct mission = this.missions[i];
			for (int j = 0; j < mission.submissions.Length; j++)
			{
				sub_mission_struct submission = mission.submissions[j];
				if (submission.id == submission_id)
				{
					// Same search as get_submission but returns the owning mission; the last match
					// wins and null means not found.
					result = mission;
				}
			}
		}
		return result;
	}

	public static void load_level(int level_id)
	{
		// The submission id is stored before switching screen, since setting screen starts the
		// battle scene load.
		instance.stats.CurrentSubmissionId = level_id;
		instance.screen = main.Screens.battle;
	}

	public static void load_level(sub_mission_struct misson)
	{
		load_level(misson.id);
	}

	#endregion

	#region MonoBehaviour

	private void OnApplicationQuit()
	{
		// Game data is saved before player data, on quit and on pause alike.
		game_saved_data.save();
		player_saved_data.save();
	}

	private void OnApplicationPause(bool pauseState)
	{
		// Saves only when pausing, not on resume.
		if (pauseState)
		{
			game_saved_data.save();
			player_saved_data.save();
		}
	}

	private void Start()
	{
		this.timer = new Timer();
		tk2dSystem.CurrentPlatform = (this.Platform2X ? "2x" : "1x");
		// Keeps this object, with its stats and music player, alive across the scene loads that
		// screen changes trigger.
		UnityEngine.Object.DontDestroyOnLoad(base.gameObject);
		Screen.sleepTimeout = -1;
		// Setting screen runs the setter, which loads the main menu scene.
		this.screen = main.Screens.menu;
		// Debug builds check accesses for duplicate ids and throw on the first repeat.
		if (Debug.isDebugBuild)
		{
			List<int> seen_ids = new List<int>();
			foreach (access_struct access in this.accesses)
			{
				if (seen_ids.IndexOf(access.id) >= 0)
				{
					throw new ArgumentException("Access with id " + access.id + " have duplicates");
				}
				seen_ids.Add(access.id);
			}
		}
		// Saved player data is loaded if it exists; otherwise new stats start with the configured
		// money and start accesses.
		if (player_saved_data.is_save_data_exists)
		{
			player_saved_data.load();
			return;
		}
		this._player_stats = new player_stats(this.__start_real_money, this.start_accesses);
	}

	private void Update()
	{
		// Escape, which the Android back key also maps to, asks for confirmation before quitting.
		if (Input.GetKeyDown(KeyCode.Escape))
		{
			ui.show_confirm(new confirm_window.on_confirm_window_close_delegate(this.OnEscapeConfirm), "confirm_escape.message", "confirm_escape.title", "confirm_escape.accept", "confirm_escape.decline", false);
		}
		if (this.timer != null)
		{
			this.timer.Update();
		}
	}

	private void OnEscapeConfirm(confirm_window.confim_results result)
	{
		if (result == confirm_window.confim_results.accept)
		{
			ui.show_loading(false);
			Debug.Log("OnEscapeConfirm accept");
			base.StartCoroutine(Quit());
		}
	}

	private IEnumerator Quit()
	{
		Debug.Log("Quit before");
		// WaitForSeconds uses scaled time, so at timeScale 0.01 the 0.02 s wait lasts about 2 real
		// seconds before Application.Quit.
		Time.timeScale = 0.01f;
		yield return new WaitForSeconds(0.02f);
		Debug.Log("Quit after");
		Application.Quit();
		yield break;
	}

	public static bool is_in_tutorial
	{
		get
		{
			// The tutorial counts as active until submission 1 is completed.
			return !instance.stats.IsCompletedSubmission(1);
		}
	}

	public static Timer get_timer()
	{
		return instance.timer;
	}

	#endregion

	#region Sub classes

	public enum Screens
	{
		menu,
		battle,
		bank,
		upgrade,
		map,
		achieve,
		battle_result
	}

	public player_stats stats
	{
		get
		{
			return this._player_stats;
		}
	}
	#endregion
}

public class FacebookPlatform 
{

	/// <summary>
	/// Caller callbacks stored by LogIn and used by the sign-in result handlers; each new LogIn
	/// replaces them.
	/// </summary>
	System.Action<Newtonsoft.Json.Linq.JToken> onSuccess;
	System.Action onFail;

	public FacebookPlatform() 
	{

	}

	void Start()
	{
		
	}

	public void LogIn(System.Action<Newtonsoft.Json.Linq.JToken> success, System.Action fail = null)
	{
		onSuccess = success;
		onFail = fail;

		// with callbacks
		this.SocialFBLogin(this.OnSignInSuccess, this.OnSignInFail);
	}

	private void SocialFBLogin(System.Action successCallback = null, System.Action failCallback = null)
	{
		// Success is judged by FB.IsLoggedIn after the dialog, not by the FBResult contents.
		Facebook.FacebookDelegate callbackFB = delegate(FBResult res) 
		{
			if (FB.IsLoggedIn) 
			{
				Debug.Log("Facebook login succeeded");

				if (successCallback != null) 
				{
					successCallback();
				}
			} 
			else 
			{
				if (failCallback != null) 
				{
					failCallback();
				}
			}
		};

		// The SDK must be initialized before login. This callback sets the shared flag and
		// re-enters SocialFBLogin with the same callbacks, which then takes the login branch.
		Facebook.InitDelegate initSDKCallback = delegate 
		{
			main.isFBInit = true;

			// re-call login method with all parameters
			this.SocialFBLogin(successCallback, failCallback);
		};

		if (main.isFBInit) 
		{
			if (FB.IsLoggedIn)
			{
				// logout before log in with required params
				FB.Logout();
			}
			FB.Login(main.FBPermissions, callbackFB);
		} 
		else 
		{
			FB.Init(initSDKCallback);
		}
	}

	private void OnSignInSuccess()
	{
		this.TryGetMe();	
	}

	private void TryGetMe() 
	{
		// If the session was lost, logs in again and then requests the profile whatever the login
		// outcome.
		if (!FB.IsLoggedIn) 
		{
			FB.Login(main.FBPermissions, delegate(FBResult res)
			{
				FB.API("/me?fields=id,first_name,last_name,picture.height(50).width(50),gender", Facebook.HttpMethod.GET, FacebookGetMeCallback);
			});
		}
		else
		{
			FB.API("/me?fields=id,first_name,last_name,picture.height(50).width(50),gender", Facebook.HttpMethod.GET, FacebookGetMeCallback);
		}    
	}

	private void TryGetFriends() 
	{
		if (!FB.IsLoggedIn) 
		{
			FB.Login(main.FBPermissions, delegate(FBResult res)
			{
				FB.API("/me/invitable_friends?fields=id,name", Facebook.HttpMethod.GET, FacebookGetAppFriendsCallback);
			});    
		}
		else 
		{
			FB.API("/me/invitable_friends?fields=id,name", Facebook.HttpMethod.GET, FacebookGetAppFriendsCallback);
		}
	}

	private void OnSignInFail() 
	{
		if (onFail != null) 
			onFail();
	}

	private void FacebookGetMeCallback(FBResult result)
	{
		// On an API error the success callback still runs, with null, so callers must treat null
		// as failure; onFail is not called here.
		if (result.Error != null)
		{
			if (onSuccess != null) 
				onSuccess(null);
		}
		else 
		{
			if (onSuccess != null) 
				onSuccess(Newtonsoft.Json.Linq.JToken.Parse(result.Text));
		}
	}

	private void FacebookGetAppFriendsCallback(FBResult result) 
	{
		// Errors and empty replies end the flow silently, with no callback to the caller.
		if (result == null || result.Error != null || result.Text == string.Empty)
		{
			return;
		}
		else 
		{
			Newtonsoft.Json.Linq.JToken json = Newtonsoft.Json.Linq.JToken.Parse(result.Text);

			List<string> friendIds = new List<string>();
			List<string> friendNames = new List<string>();
			foreach(Newtonsoft.Json.Linq.JToken tkn in json["data"]) 
			{
				friendIds.Add(tkn["id"].ToString());
				friendNames.Add(tkn["name"].ToString());
			}

			if (friendIds.Count != 0) 
			{
				// Range with int bounds excludes the maximum, so with 4 friends the index is 0 to
				// 3 and one random friend gets the invite.
				int i = UnityEngine.Random.Range(0, friendIds.Count);
				string[] to = {friendIds[i]};
				Debug.Log(friendNames[i] + "   " + friendIds[i]);
				FB.AppRequest(Localization.Localize("bank_screen.invite_friends"), to, null, null, null, string.Empty, string.Empty, null);
				
			}
			else 
			{
				Debug.Log("<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<< _on_facebook_get_friends_success friends.Count == 0");
				return;
			} 
		}
	}

	public void WallPost(string nameObj, string query, string data) 
	{
		Debug.Log("DATA: " + data);
		Dictionary<string, string> formData = new Dictionary<string, string>();
		formData["fb:explicitly_shared"] = "true";
		// nameObj picks the form field that carries data.
		formData[nameObj] = data;

		Newtonsoft.Json.Linq.JObject json = new Newtonsoft.Json.Linq.JObject();
		json.Add("value", "EVERYONE");
		// privacy is sent as the JSON text of an object whose value is EVERYONE.
		formData["privacy"] = json.ToString();

		Debug.Log(nameObj + " " + query);

		// The post goes out with no callback, so its result is not observed.
		FB.API(query, Facebook.HttpMethod.POST, null, formData);
	}
}
