/*
 * Stores and restores game state in versioned binary files, and holds the per-mission and
 * per-tower data that a battle reads. game_saved_data and player_saved_data each write a version
 * string followed by the data that game.instance or main.instance writes, and they read it back in
 * the same order. A mismatched version makes either class delete its file. The game component
 * builds the level in Awake, restores any saved battle, and then turns touches, clicks and skill
 * purchases into calls on level, units, buildings and battle_ui. Its process_save and process_load
 * must keep the same order of sections, because the stream has no markers between them.
 */
using UnityEngine;

using System;
using System.IO;
using System.Runtime;
using System.Linq;
using System.Collections.Generic;

using Newtonsoft.Json;
using PFExtensions;

/// <summary>
/// One saved progress record per submission; the four fields go to the stream in a fixed order.
/// </summary>
public class player_submission_progress {
	public int submission_id;
	public int score_in_percents;
	public bool is_restart_used;
	public int played_times;
	
	public player_submission_progress(){
	}
	
	/// <summary>
	/// read_save_data must read the fields in this same order and with the same types, or every
	/// later value in the stream shifts.
	/// </summary>
	public void write_save_data(PFBinaryWriter writer){
		writer.Write(submission_id);
		writer.Write(score_in_percents);
		writer.Write(is_restart_used);			
		writer.Write(played_times);			
	}
	
	public void read_save_data(PFBinaryReader reader){
		submission_id = reader.ReadInt32();
		score_in_percents = reader.ReadInt32();		
		is_restart_used = reader.ReadBoolean();		
		played_times = reader.ReadInt32();
	}	
}

/// <summary>
/// Battle save file, kept apart from the player file; it is only written while a battle is on
/// screen.
/// </summary>
public static class game_saved_data {
	/// <summary>
	/// Built once, when the class is first used, from the persistent data folder and main's file
	/// name.
	/// </summary>
	public static string PATH = Application.persistentDataPath +"/"+main.GAME_SAVE_DATA_PATH;
	/// <summary>
	/// Written at the head of the file; a file that starts with any other string is deleted on its
	/// next check.
	/// </summary>
	private static string GAME_SAVELOAD_SYSTEM_VERSION = "1.11v";
	
	public static void save(){
		// Outside a battle, game.instance has no battle state to write, so the call does nothing.
		if(main.instance.screen != main.Screens.battle){
			return;
		}
		
		// Tutorial battles are never saved, so a later launch cannot resume in the middle of a
		// tutorial.
		if(main.is_in_tutorial){
			return;
		}
		
		Stream stream ;
		// Truncate empties an existing file, so nothing from a longer earlier save is left after
		// the new data.
		if(File.Exists(PATH)){
			stream = File.Open(PATH, FileMode.Truncate);
		}else{
			stream = File.Create(PATH);
		}
		
		using(PFBinaryWriter writer = new PFBinaryWriter(stream)){
			// The version goes first, because is_save_data_exists and load read it before anything
			// else.
			writer.Write(GAME_SAVELOAD_SYSTEM_VERSION);
			game.instance.process_save(writer);
			
			writer.Flush();
		}
	}
	
	/// <summary>
	/// Checking has a side effect: an empty file reports false, and a file with another version is
	/// deleted.
	/// </summary>
	public static bool is_save_data_exists{
		get{
			if(!File.Exists(PATH)){
				return false;
			}
			
			Stream stream = File.Open(PATH, FileMode.Open);
			bool is_empty = (stream.Length == 0);
			
			if(is_empty){
				stream.Close();
				return false;
			}
			
			using(PFBinaryReader reader = new PFBinaryReader(stream)){
				string version = reader.ReadString();
	
				// A version from another save format cannot be parsed, so the file is removed and
				// the check reports false.
				if(version != GAME_SAVELOAD_SYSTEM_VERSION){
					reader.Close();
					stream.Close();
					File.Delete(PATH);			
					return false;
				}
				
				stream.Close();
				
				return true;
			}
		}//get
	}//is_save_data_exists	
	
	public static void erase(){
		File.Delete(PATH);
	}
	
	/// <summary>
	/// Callers must check is_save_data_exists first; that check runs again here and may also delete
	/// the file.
	/// </summary>
	public static void load(){
		if(!is_save_data_exists){
			throw new IOException("No save data exists! You must check is_save_data_exists flag before calling game_saved_data.load()");
		}
		
		using(PFBinaryReader reader = new PFBinaryReader(File.Open(PATH, FileMode.Open))){
			string version = reader.ReadString();
			
			// This repeats the check in is_save_data_exists and leaves the game state untouched
			// when the version differs.
			if(version != GAME_SAVELOAD_SYSTEM_VERSION){
				File.Delete(PATH);			
				return;
			}
			// Hands the stream, already past the version, to game.process_load, which reads the
			// sections in save order.
			game.instance.process_load(reader);
		}
	}
}

/// <summary>
/// Player file, with the same layout as the battle file: a version string and then main.instance's
/// data. Unlike the battle save, it is written from any screen.
/// </summary>
public static class player_saved_data {
	public static string PATH  = Application.persistentDataPath + "/" + main.PLAYER_SAVE_DATA_PATH;
	private static string PLAYER_SAVELOAD_SYSTEM_VERSION = "1.11v";  
	
	public static bool is_save_data_exists{
		get{
			if(!File.Exists(PATH)){
				return false;
			}
			
			Stream stream = File.Open(PATH, FileMode.Open);
			bool is_empty = (stream.Length == 0);
			
			if(is_empty){
				stream.Close();
				return false;
			}
			
			PFBinaryReader reader = new PFBinaryReader(stream);
			string version = reader.ReadString();

			// A mismatched version deletes the player file, so the player starts again from empty
			// data.
			if(version != PLAYER_SAVELOAD_SYSTEM_VERSION){
				reader.Close();
				stream.Close();
				File.Delete(PATH);			
				return false;
			}
			
			stream.Close();
			
			return true;
		}//get
	}//is_save_data_exists	
	
	/// <summary>
	/// Truncates or creates the file, writes the version, and then lets main.instance write its own
	/// state after it.
	/// </summary>
	public static void save(){
		Stream stream;
		
		if(File.Exists(PATH)){
			stream = File.Open(PATH, FileMode.Truncate);
		}else{
			stream = File.Create(PATH);
		}
		
		PFBinaryWriter writer = new PFBinaryWriter(stream);
		writer.Write(PLAYER_SAVELOAD_SYSTEM_VERSION);
		
		main.instance.process_save(writer);
		
		// Flushes before disposing the stream, so the buffered data reaches the file.
		writer.Flush();
		stream.Dispose();
	}
	
	public static void erase(){
		File.Delete(PATH);
	}
	
	/// <summary>
	/// Throws when no valid file exists, including when the check has just deleted one with an old
	/// version.
	/// </summary>
	public static void load(){
		if(!is_save_data_exists){
			throw new FileLoadException("No save data for current user!");
		}
		
		Stream stream = File.Open(PATH, FileMode.Open);
		PFBinaryReader reader = new PFBinaryReader(stream);
		string version = reader.ReadString();
		
		if(version != PLAYER_SAVELOAD_SYSTEM_VERSION){
			stream.Close();			
			File.Delete(PATH);			
			return;
		}
		
		// main.process_load reads from just after the version string.
		main.instance.process_load(reader);
		stream.Close();
	}
}

/// <summary>
/// Mission entry filled in by Unity serialization; its values come from the inspector and are only
/// read through properties.
/// </summary>
[Serializable]
public class sub_mission_struct {
	[SerializeField]
	private int __id;
	[SerializeField] 
	private Texture2D __preview;
	[SerializeField]
	private string __localization_key;
	[SerializeField]
	private bool __is_additional;
	[SerializeField]
	private string __level_name;
	[SerializeField]
	private int __needed_submission_id;
	[SerializeField]
	private int __query_position;	
	/// <summary>
	/// Six reward slots by default; an inspector value replaces this array.
	/// </summary>
	[SerializeField]
	private int[] __research_points_reward = new int[6];
	
	/// <summary>
	/// Filled lazily by _localize on first access to title or description, then reused.
	/// </summary>
	private string __title;
	private string __description;
	private bool __is_localized;
	
	public sub_mission_struct(){
	}
	
	public int id{
		get{
			return __id;
		}
	}
	
	/// <summary>
	/// Localizes on first read. When no key is set, __is_localized stays false, so each read warns
	/// again and returns null.
	/// </summary>
	public string title{
		get{
			if(!__is_localized){
				_localize();
			}
			
			return __title;
		}
	}
	
	public string description{
		get{
			if(!__is_localized){
				_localize();
			}
			
			return __description;
		}
	}
	
	public bool is_additional{
		get{
			return __is_additional;
		}
	}
	
	public Texture2D preview{
		get{
			return __preview;
		}
	}
	
	public int query_position{
		get{
			return __query_position;
		}
	}	
	
	public string level_name{
		get{
			return __level_name;
		}
	}		
	
	public int needed_submission_id{
		get{
			return __needed_submission_id;
		}
	}
	
	public int[] research_point_reward{
		get{
			return __research_points_reward;
		}
	}		
	
	/// <summary>
	/// The localized text holds the title and the description separated by '|', for example
	/// "Title|Text".
	/// </summary>
	protected void _localize(){
		if(__localization_key == null || __localization_key.Length == 0){
			Debug.LogWarning("No localization specified for submission with id: " + __id);	
			return;
		}
		
		string[] data = Localization.instance.Get(__localization_key).Split('|');
		
		__title = data[0];
		// Without a '|', only the title is set and description stays null.
		if(data.Length > 1){
			__description = data[1];	
		}
		
		__is_localized = true;
	}
}

/// <summary>
/// Grade-to-grade change built by tower_struct's minus operator. Every field is a percentage except
/// targets_count_diff, which is a plain count.
/// </summary>
public struct grade_diff {
	public int radius_diff;
	public int damage_diff;
	public int aspd_diff;
	public int targets_count_diff;
	public int freeze_strength_diff;
	public int freeze_length_diff;
	
	internal grade_diff(int radius_diff, int damage_diff, int aspd_diff, int targets_count_diff, int freeze_strength_diff, int freeze_length_diff){
		this.radius_diff = radius_diff;
		this.damage_diff = damage_diff;
		this.aspd_diff = aspd_diff;
		this.targets_count_diff = targets_count_diff;
		this.freeze_strength_diff = freeze_strength_diff;
		this.freeze_length_diff = freeze_length_diff;
	}
	
}

/// <summary>
/// Stats for one tower at one grade, set in the inspector and read-only at run time.
/// </summary>
[Serializable]
public class tower_struct{
	[SerializeField]
	private game.towers_name __tower;	
	[SerializeField]
	private int __grade;
	[SerializeField]
	private float __damage;
	[SerializeField]
	private int __radius;
	[SerializeField]
	private float __attack_timeout;	
	[SerializeField]
	private int __buy_price;
	[SerializeField]
	private int __sell_price;
	[SerializeField]
	private float __upgrade_time;	
	[SerializeField]
	private int __targets_count;
	[SerializeField]
	private float __freeze_effect_strength;
	[SerializeField]
	private float __freeze_effect_length;	
	[SerializeField]
	private bool __can_hit_flying;

	/// <summary>
	/// Both names are built on first read and cached, because the enum is converted to a string
	/// each time otherwise.
	/// </summary>
	private string __cached_tower_name;
	private string __cached_tower_full_name;
	
	public tower_struct(){
	}
	
	public game.towers_name tower{
		get{
			return __tower;
		}
	}
	
	public int grade{
		get{
			return __grade;
		}
	}
	
	public float damage{
		get{
			return __damage;
		}
	}
	
	public int radius{
		get{
			return __radius;
		}
	}
	
	public int buy_price{
		get{
			return __buy_price;
		}
	}	
	
	public int sell_price{
		get{
			return __sell_price;
		}
	}
	
	public float upgrade_time{
		get{
			return __upgrade_time;
		}
	}	
	
	public int targets_count{
		get{
			return __targets_count;
		}
	}	
	
	public float freeze_effect_strength{
		get{
			return __freeze_effect_strength;
		}
	}
	
	public float freeze_effect_length{
		get{
			return __freeze_effect_length;
		}
	}	
	
	public float attack_timeout{
		get{
			return __attack_timeout;
		}
	}			
	
	public bool can_hit_flying{
		get{
			return __can_hit_flying;
		}
	}
	
	public string cached_tower_name {
		get{
			if(__cached_tower_name == null){
				__cached_tower_name = tower.ToString();
			}
			
			return __cached_tower_name;
		}
	}
	
	/// <summary>
	/// Enum name followed by a grade digit, for example fire with grade 2 gives "fire2", the prefab
	/// name format that get_tower_prefab(name, grade) builds.
	/// </summary>
	public string tower_full_name{
		get{
			if(__cached_tower_full_name == null){
				__cached_tower_full_name = cached_tower_name + tower_grade_as_string;	
			}
			
			return __cached_tower_full_name;
		}
	}
	
	/// <summary>
	/// Maps grades 0 to 5 to their digits; any other grade, negative or above 5, gives '0'.
	/// </summary>
	public char tower_grade_as_string{
		get{
			if(grade == 0){
				return '0';
			}else if(grade == 1){
				return '1';
			}else if(grade == 2){
				return '2';
			}else if(grade == 3){
				return '3';
			}else if(grade == 4){
				return '4';	
			}else if(grade == 5){
				return '5';
			}else{
				return '0';
			}	
		}
	}
	
	/// <summary>
	/// Percent change relative to smallest, snapped to multiples of 5. 12 vs 10 gives 20, and 11.7
	/// vs 10 gives 17, which becomes 15. Any result from 1 to 9 becomes 5, so a small gain never
	/// shows as 0. C# % keeps the sign, so -7 becomes -5, rounding toward zero. A zero smallest
	/// (a stat the tower lacks) gives 0.
	/// </summary>
	protected static int _get_values_diff_in_percents(float greatest, float smallest){
		if(smallest == 0){
			return 0;
		}
		float diff = greatest - smallest;
		int result = Mathf.RoundToInt(diff / (smallest / 100));
		if(result > 0 && result < 10){
			result = 5;
		}else{
			int rem = result % 5;
			if(rem != 0){
				result -= rem;
			}
		}
		
		return result;
	}	
	
	/// <summary>
	/// Used as next - prev to show what an upgrade gains.
	/// </summary>
	public static grade_diff operator -(tower_struct next_grade, tower_struct prev_grade){
		int radius_diff = _get_values_diff_in_percents(next_grade.radius, prev_grade.radius);
		int damage_diff = _get_values_diff_in_percents(next_grade.damage, prev_grade.damage);
		// The arguments are swapped because a shorter timeout means faster attacks: a previous
		// timeout of 1.0 and a next one of 0.8 give a 0.2 difference over 0.008, which is 25
		// percent.
		int aspd_diff = _get_values_diff_in_percents(prev_grade.attack_timeout, next_grade.attack_timeout);
		
		// Target count is a small integer, so the raw difference is kept instead of a percentage.
		int targets_count_diff = next_grade.targets_count - prev_grade.targets_count;
		int freeze_strength_diff = _get_values_diff_in_percents(next_grade.freeze_effect_strength, prev_grade.freeze_effect_strength);
		int freeze_length_diff = _get_values_diff_in_percents(next_grade.freeze_effect_length, prev_grade.freeze_effect_length);
				
		return new grade_diff(radius_diff, damage_diff, aspd_diff, targets_count_diff, freeze_strength_diff, freeze_length_diff);
	}
}

/// <summary>
/// Battle controller; the single instance is reached through the static instance property.
/// </summary>
public class game : UnityEngine.MonoBehaviour {
	
	/// <summary>
	/// The order of the values decides the underlying numbers; main_build comes after the six tower
	/// types.
	/// </summary>
	public enum towers_name{
		fire,freeze,lazer,machinegun, rocketlauncher,bfg,
		main_build
	}
	
	public AudioSource towers_speedup_source;
	public AudioSource units_freeze_source;
	public AudioSource repair_source;
	public GameObject main_building_explosion_prefab;
	public GameObject tower_smoke_prefab;
	
	public int towers_progress_bar_size;	
	public int small_progress_bar_size;
	public int medium_progress_bar_size;
	public int large_progress_bar_size;
	
	public GameObject tilemap_filler;
	public GameObject[] buffs_animations;
	
	public battle_ui ui;
	public UICamera gui_camera;
	
	public camera main_camera;
	
	public List<GameObject> buildings;
	
	public GameObject units_holder;
	
	public GameObject buildings_holder;

	/// <summary>
	/// Largest total drag on each axis that still counts as a tap when deciding whether to hide the
	/// building buttons.
	/// </summary>
	public Vector2 max_allowed_drag_before_hide_buttons;
	
	public string buildings_prefabs_path = "buildings/";
	public string units_prefabs_path = "units/";
	
	public float zoom_speed = 0.1f;
	protected tk2dAnimatedSprite _main_building_explosion;
	protected tk2dAnimatedSprite _tower_smoke;
	
	protected level _level;
	
	protected units _units;
	
	protected buildings _buildings;
	
	protected List<GameObject> _clouds = new List<GameObject>();
	
	protected Bounds _bounds;
	
	protected Vector2 _drag_delta ;
	
	/// <summary>
	/// Depth range spread over the level height by get_z.
	/// </summary>
	protected float _iso_delta = 200;	
	
	protected static game _instance;
	
	protected bool _zoom_process;
	
	protected float _start_distance;
	
	protected float _variance_in_distances = 10f;
	
	protected float _min_pinch_speed = 8;
	
	/// <summary>
	/// Set in OnPress during airstrike targeting so that the following OnClick is swallowed.
	/// </summary>
	protected bool _is_airstrike_selection_frame;

	/// <summary>
	/// The steps run in order for a reason: _instance comes first because game_saved_data.load
	/// reaches the game through game.instance, and load_level and _init_skills come before it
	/// because process_load writes into _level and the buff animations.
	/// </summary>
	protected void Awake() {
		_instance = this;
		_units = units_holder.GetComponent<units>();		
		_buildings = buildings_holder.GetComponent<buildings>();

		load_level();	
		
		// Touches and clicks that hit no UI widget are sent to this object, which raises OnPress,
		// OnDrag and OnClick below.
		UICamera.fallThrough = this.gameObject;
		
		_init_skills();
		
		if(game_saved_data.is_save_data_exists){
			game_saved_data.load();
		}
		
		Vector3 pos = _level.main_build_position;
		// A z of -200 places the effect in front of the level.
		pos.z = -200f;
		
		_main_building_explosion = ((GameObject)Instantiate(main_building_explosion_prefab)).GetComponent<tk2dAnimatedSprite>();
		_main_building_explosion.transform.parent = _level.transform;
		_main_building_explosion.transform.position = pos;
		_main_building_explosion.renderer.enabled = false;
		
		_main_building_explosion.animationCompleteDelegate += _on_explosion_animate_complete;
		
		
		_tower_smoke = ((GameObject)Instantiate(tower_smoke_prefab)).GetComponent<tk2dAnimatedSprite>();
		_tower_smoke.transform.parent = _level.transform;
		_tower_smoke.renderer.enabled = false;
		
		_tower_smoke.animationCompleteDelegate += _on_tower_smoke_animate_complete;
		
		// Subscribed besides the level's own handler from load_level, so a unit getting through
		// both costs HP and shows the explosion.
		_units.on_unit_past += _show_base_explosion;
	}
	
	protected void _on_explosion_animate_complete(tk2dAnimatedSprite sprite, int clip_id){
		sprite.renderer.enabled = false;
	}
	
	protected void _on_tower_smoke_animate_complete(tk2dAnimatedSprite sprite, int clip_id){
		sprite.renderer.enabled = false;
	}
	
	/// <summary>
	/// While the explosion is already playing, another unit getting through does not restart it;
	/// hp_damage is not used.
	/// </summary>
	protected void _show_base_explosion(int hp_damage){
		if(_main_building_explosion.renderer.enabled){
			return;
		}

		_main_building_explosion.audio.PlaySFX();
		_main_building_explosion.renderer.enabled = true;
		_main_building_explosion.Play("explosion");
	}
	
	/// <summary>
	/// Only one smoke sprite exists, so a second build while smoke plays shows none.
	/// </summary>
	protected void _show_tower_smoke(Vector3 position){
		if(_tower_smoke.renderer.enabled){
			return;
		}
		
		Vector3 pos = position;
		pos.z = -200f;
		_tower_smoke.transform.position = pos;
		_tower_smoke.renderer.enabled = true;
		
		_tower_smoke.Play("smoke");		
		
	}
	
	protected void Start () {
		if(main.is_in_tutorial){
			ui.start_tutorial();
		}
	}
	
	/// <summary>
	/// Replaces each prefab entry with a hidden instance in place; get_buff_anim then finds these
	/// instances.
	/// </summary>
	protected void _init_skills(){		
		for(int i =0;i < buffs_animations.Length; i++){
			buffs_animations[i] = (GameObject)Instantiate(buffs_animations[i]);
			if(buffs_animations[i].renderer != null){
				buffs_animations[i].renderer.enabled = false;
			}
		}

	}	

	protected void _set_tower_prefabs_stats(){
		foreach(GameObject go in buildings){
			go.GetComponent<building>().stats = main.instance.get_tower_info(go.name);
		}
	}
	
	public GameObject get_tower_prefab(towers_name name){
		return get_tower_prefab(name, 1);
	}	
	
	public static game instance{
		get{
			return _instance;
		}
	}
	
	/// <summary>
	/// Looks in the buildings list first; when the prefab is absent, it loads from Resources under
	/// a folder named by string_ex.extract_letters of the name, attaches stats, and adds the prefab
	/// so later lookups find it.
	/// </summary>
	public GameObject get_tower_prefab(string name){
		GameObject prefab = buildings.FirstOrDefault(a => a.name == name);
		
		//префаб башни не загружен, загрузим вручную
		if(prefab == null){
			string tower_name = string_ex.extract_letters(name);			
			string path = buildings_prefabs_path +tower_name +"/" +name;
			
			GameObject loaded_prefab = (GameObject)Resources.Load(path);
            loaded_prefab.GetComponent<building>().stats = main.instance.get_tower_info(loaded_prefab.name);
			buildings.Add(loaded_prefab);
			
			return loaded_prefab;
		}else{
			return prefab;
		}
	}
	
	/// <summary>
	/// Builds names like "fire1" that match tower_full_name; the one-argument overload asks for
	/// grade 1.
	/// </summary>
	public GameObject get_tower_prefab(towers_name name, int grade){
		string prefab_name = name.ToString() + grade;
		return get_tower_prefab(prefab_name);
	}
	
	public int get_grade(string tower_name){
		return string_ex.extract_numbers(tower_name);
	}
	
	/// <summary>
	/// During airstrike targeting the press goes to the UI, and the flag makes the click that
	/// follows do nothing.
	/// </summary>
	protected void OnPress(bool is_down) {
		if (ui.is_airstrike_buff_selected) {
			_is_airstrike_selection_frame = true;
			ui.process_airstrike_selection(is_down);
			return;
		}
		main_camera.GetComponent<camera>().on_press(is_down);
	}
	
	protected void OnDrag(Vector2 direction) {
		if (ui.is_airstrike_buff_selected) {
			return;
		}
				
		// Dragging stops while two fingers are down or while a pinch has not finished.
		if(Input.touchCount > 1 || _zoom_process){
			return;
		}
		
		main_camera.on_drag();
		// Absolute movement is added up per axis so that OnClick can tell a tap from a drag.
		_drag_delta.x += Mathf.Abs(direction.x);
		_drag_delta.y += Mathf.Abs(direction.y);
	}
	
	protected void Update() {
		// Pinch zoom: the camera zoom is multiplied by the ratio of the current finger distance to
		// the previous one, so fingers moving from 100 to 120 pixels apart multiply zoom by 1.2.
		if(Input.touchCount == 2){
			if (ui.is_airstrike_buff_selected) {
				return;
			}
			
			bool is_both_moved = Input.touches[0].phase == TouchPhase.Moved && Input.touches[1].phase == TouchPhase.Moved;
			if(is_both_moved){
				_zoom_process = true;
				
				Vector2 pos1 = Input.GetTouch(0).position;
				Vector2 pos2 = Input.GetTouch(1).position;
				float distance_current = Vector2.Distance(pos1, pos2);
				
				float distance_previous = Vector2.Distance((pos1 - Input.GetTouch(0).deltaPosition), 
											               (pos2 - Input.GetTouch(1).deltaPosition));
				
				float scale = distance_current / distance_previous;
				main_camera.zoom *= scale;
			}
		}else if(_zoom_process && Input.touchCount == 0){
			_zoom_process = false;
		}
		
		// F4 fires an airstrike at the mouse position through the same purchase path as the UI; F5
		// toggles the level speed.
		if(Input.GetKeyDown(KeyCode.F4)){
			use_skill(base_buff_struct.buff_types.airstrike);
		}
		
		if(Input.GetKeyDown(KeyCode.F5)){
			_level.toggle_speed();
		}
	}
	
	protected void OnClick(){
		Vector2 tile = _level.tiles.get_tile(main_camera.mouse_position());		
		Debug.Log("tile: "+tile);
		// A click that ends an airstrike press is dropped here, and _drag_delta is left unchanged.
		if (_is_airstrike_selection_frame) {
			_is_airstrike_selection_frame = false;
			return;
		}
		
		// Choosing a tile for a new building: an open tile moves the preview there, and otherwise
		// a short tap closes the building buttons.
		if(ui.is_waiting_to_select_tile){
			Vector2 tile_pos = _level.tiles.get_tile(main_camera.mouse_position());
			
			if(_level.tiles.get_tile_val(tile_pos)){
				ui.place_preview_at(tile_pos);
			}else if(_drag_delta.x <= max_allowed_drag_before_hide_buttons.x && _drag_delta.y <= max_allowed_drag_before_hide_buttons.y){
				ui.hide_building_buttons();
			}
			_drag_delta = default(Vector2);
			return;		
		}
		
		// Map GUI objects take the click before any building under the cursor.
		if(_process_map_gui_raycast()){
			_drag_delta = default(Vector2);
			return;
		}
		
		GameObject go = _level.get_building(main_camera.mouse_position());
		
		// Buildings that are being upgraded do not open their buttons.
		if (go != null && !go.GetComponent<building>().is_upgrading) {
			ui.show_building_buttons(go);
		} else if(_drag_delta.x <= max_allowed_drag_before_hide_buttons.x && _drag_delta.y <= max_allowed_drag_before_hide_buttons.y){
			ui.hide_building_buttons();
        }
		
		// The drag is reset at the end of each click so that each tap is measured on its own.
		_drag_delta = default(Vector2);			
	}

	protected void OnDestroy() {
	}
	
	/// <summary>
	/// The preview is removed before writing so it is not stored as part of the UI state. Sections
	/// are written in the order that process_load reads them.
	/// </summary>
	public void process_save(PFBinaryWriter writer){
		ui.destroy_preview();
		
		ui.write_save_data(writer);
		_level.write_save_data(writer);
		_units.write_save_data(writer);
		_buildings.write_save_data(writer);
		_save_buffs(writer);		
	}	
	
	/// <summary>
	/// Buff layout: a flag for the visible repair animation and its sprite state when shown, the
	/// airstrike data, then the cloud count and each cloud.
	/// </summary>
	protected void _save_buffs(PFBinaryWriter writer){		
		GameObject go = get_buff_anim(base_buff_struct.buff_types.hp_restore.ToString());
		
		writer.Write(go.renderer.enabled);
		
		if(go.renderer.enabled){
			go.GetComponent<tk2dAnimatedSprite>().SaveState(writer);
		}
		
		go = get_buff_anim(base_buff_struct.buff_types.airstrike.ToString());
		go.GetComponent<airstrike_animation>().write_save_data(writer);

		writer.Write(_clouds.Count);
		
		foreach(GameObject cloud_go in _clouds){
			cloud_go.GetComponent<damage_cloud_item>().write_save_data(writer);
		}
	}	
	
	/// <summary>
	/// Must read the same sections in the same order as process_save.
	/// </summary>
	public void process_load(PFBinaryReader reader){
		ui.load_save_data(reader);
		_level.load_save_data(reader);
		_units.load_save_data(reader);
		_buildings.load_save_data(reader);
		_load_buffs(reader);
	}
	
	protected void _load_buffs(PFBinaryReader reader){		
		bool is_hp_buff_shown = reader.ReadBoolean();
		if(is_hp_buff_shown){
			_load_restore_buff(reader);
		}
			
		// Speed-up is not in the buff section; it is reapplied from the level state that was just
		// loaded.
		if(_level.is_under_buff){
			_level.use_speedup_buff(true);
		}
		
		GameObject go = get_buff_anim(base_buff_struct.buff_types.airstrike.ToString());
		go.GetComponent<airstrike_animation>().load_save_data(reader);
		
		// When the reader reports no more data, the cloud count is taken as zero, so a file that
		// ends after the airstrike data still loads.
		int count = reader.PeekChar()==-1 ? 0 : reader.ReadInt32();		
		for(int i =0; i < count; i++){
			GameObject cloud = (GameObject)Instantiate(get_buff_anim(base_buff_struct.buff_types.cloud.ToString()));
			cloud.SetActive(true);
			cloud.GetComponent<damage_cloud_item>().read_save_data(reader);
			// The buff animation was hidden by _init_skills; a cloud shows while its animation plays.
			cloud.renderer.enabled = cloud.GetComponent<tk2dAnimatedSprite>().Playing;
			_clouds.Add(cloud);
		}		
	}
	
	protected void _load_restore_buff(PFBinaryReader reader){
		_show_hp_restore_anim().LoadState(reader);
	}
	
	/// <summary>
	/// Returns null when the animation is already shown. use_skill never gets that null, because
	/// _is_can_use_skill refuses repair while the animation is visible. On load, _init_skills has
	/// already hidden the animation.
	/// </summary>
	protected tk2dAnimatedSprite _show_hp_restore_anim(){
		GameObject go = get_buff_anim(base_buff_struct.buff_types.hp_restore.ToString());
		if(go.renderer.enabled){
			return null;
		}
		go.renderer.enabled = true;
		repair_source.PlaySFX();
		
		go.transform.parent = _level.gameObject.transform;
		go.transform.position = new Vector3(_level.main_build_position.x, _level.main_build_position.y, -200);

		
		tk2dAnimatedSprite anim = go.GetComponent<tk2dAnimatedSprite>();
		// Removing the handler before adding it keeps repeated calls from registering it twice.
		anim.animationCompleteDelegate -= _on_skill_animation_done;
		anim.animationCompleteDelegate += _on_skill_animation_done;
		
		return anim;
	}
	
	/// <summary>
	/// Returns true only when the skill was allowed and paid for; a failed payment opens the bank
	/// window instead.
	/// </summary>
	public bool use_skill(base_buff_struct.buff_types type) {
		bool is_can_use_skill = _is_can_use_skill(type);
		bool is_bought_skill = false;
		
		if (!is_can_use_skill) {
			return false;
		}
		
		is_bought_skill = _try_buy_skill(type);
		if (is_bought_skill) {
			switch (type) {
				case base_buff_struct.buff_types.hp_restore:
					tk2dAnimatedSprite anim = _show_hp_restore_anim();
					anim.Play("sfx");
					
					// Adds the configured restore amount from the first hp_restore buff in main's
					// list.
					_level.hp += (main.instance.buffs.First(a => a.type == base_buff_struct.buff_types.hp_restore) as hp_restoration_buff).restore_amount;
					break;
				case base_buff_struct.buff_types.towers_speedup:
					towers_speedup_source.PlaySFX();
					_level.use_speedup_buff(false);
					break;
				case base_buff_struct.buff_types.enemies_slowdown:
					units_freeze_source.PlaySFX();
					_units.use_slowdown(false);
                    break;
				case base_buff_struct.buff_types.airstrike:	
					GameObject airstrike_anim = get_buff_anim(base_buff_struct.buff_types.airstrike.ToString());
					airstrike_anim.audio.PlaySFX();
					// The airstrike lands at the current mouse position in map space.
					airstrike_anim.GetComponent<airstrike_animation>().play(main_camera.mouse_position());
					
					if(main.is_in_tutorial){
						ui.hide_tutor_hand();
					}
					
					break;
			}
		}else{
			ui.show_bank_window();
		}
		
		return is_can_use_skill && is_bought_skill;
	}
	
	/// <summary>
	/// Airstrike needs live units and no airstrike already playing. Slow-down needs live units and
	/// can be used once. Repair needs HP below max and its animation not showing. Speed-up needs at
	/// least one building.
	/// </summary>
	protected bool _is_can_use_skill(base_buff_struct.buff_types skill) {
		switch (skill) {
			case base_buff_struct.buff_types.airstrike:
				GameObject go = get_buff_anim(base_buff_struct.buff_types.airstrike.ToString());
				if (_units.current_unit_count == 0 || go.GetComponent<airstrike_animation>().is_playing) {
					return false;
				}
				break;
			case base_buff_struct.buff_types.enemies_slowdown:
				if (_units.current_unit_count == 0 || _units.is_slowdown_used) {
					return false;
				}		
				break;
			case base_buff_struct.buff_types.hp_restore:
				if (_level.is_hp_max || get_buff_anim(base_buff_struct.buff_types.hp_restore.ToString()).renderer.enabled) {
					return false;
				}
				break;
			case base_buff_struct.buff_types.towers_speedup:
				if (_level.buildings.Keys.Count == 0) {
					return false;
				}
				break;
			// Other buff types have no extra condition.
			default:
				return true;
		}
		
		return true;
	}
	
	protected void _on_skill_animation_done(tk2dAnimatedSprite sprite, int clip_id) {
		sprite.gameObject.renderer.enabled = false;
	}
	
	/// <summary>
	/// Matches by substring because the instances made in _init_skills carry Unity's "(Clone)"
	/// suffix; the first match in array order wins.
	/// </summary>
	public GameObject get_buff_anim(string prefab_name){
		GameObject go = buffs_animations.FirstOrDefault(a => a.name.Contains(prefab_name));
			
		if(go == null){					
			throw new MissingReferenceException("There is no buff animation with this name");
		}
		
		return go;
	}
	
	/// <summary>
	/// The price comes from the first configured buff of this type. A balance equal to the price is
	/// enough, and it drops to zero.
	/// </summary>
	protected bool _try_buy_skill(base_buff_struct.buff_types type){
		int coins = main.instance.buffs.First(a => a.type == type).price;
		
		if(coins > main.instance.stats.RealMoney){
			return false;
		}
		main.instance.stats.RealMoney -= coins;		
		
		return true;
	}
	
	/// <summary>
	/// Casts from the camera's z forward along +z, as far as the camera's distance from z = 0,
	/// hitting only the MapGUI layer; the object hit is sent OnClick.
	/// </summary>
	protected bool _process_map_gui_raycast(){		
		Vector2 mouse_position = main_camera.mouse_position();
		float distance = Mathf.Abs(main_camera.transform.position.z);
		
		int layer_mask = 1 << LayerMask.NameToLayer("MapGUI");
		
		RaycastHit hit;
		if(Physics.Raycast(new Vector3(mouse_position.x, mouse_position.y, main_camera.transform.position.z), Vector3.forward, out hit, distance, layer_mask)){
			hit.collider.gameObject.SendMessage("OnClick");
			
			return true;
		}
		
		return false;
	}
	
	protected GameObject _try_get_tower(){
		Vector2 position = _level.tiles.get_tile(main_camera.mouse_position());
		
		if(_level.buildings.ContainsKey(position)){
			return _level.buildings[position];
		}
		
		return null;
	}
	
	/// <summary>
	/// Marks the tile as taken, records the tower by tile, and takes its buy price from energy;
	/// this method does not check whether energy is enough.
	/// </summary>
	public void place_building(GameObject tower, Vector2 tile_pos) {
		building tower_building = tower.GetComponent<building>();
		tower_building.enabled = true;
		tower_building.tile_pos = tile_pos;
		_level.buildings[tile_pos] = tower;
		_level.tiles.set_tile_val(tile_pos, false);
		_level.energy -= tower_building.buy_price;
		
		_show_tower_smoke(tower_building.transform.position);		
		main.instance.stats.AchievmentProgress.report_progress(1, achievement_struct.achievement_types.build_tower);
	}	
	
	/// <summary>
	/// Loads the prefab of the current submission from the levels folder by its level_name and
	/// instantiates it. Waves start at wave 0 except in the tutorial, where battle_ui's tutorial
	/// takes over from Start.
	/// </summary>
	private void load_level() {
		int level_id = main.instance.stats.CurrentSubmissionId;
		
		main.pfsapi.EventStart(PFEvent.E_MISSION, level_id, 0, 0, 0, 0);
		
		sub_mission_struct sub_mission = main.instance.get_submission(level_id);		
		GameObject prefab = (GameObject)Resources.Load(main.instance.levels_folder_path + sub_mission.level_name, typeof(GameObject));
		
		GameObject go = (GameObject)Instantiate(prefab);
		_level = go.GetComponent<level>();
		
		_bounds = _level.get_bounds();
		if(!main.is_in_tutorial){
			_units.start_wave(0);
		}
		
		_units.on_unit_past += _level.on_unit_passed;
	}
	
	/// <summary>
	/// Depth grows in proportion to y across the level height: with extents.y of 500, y = 250 gives
	/// 200 × 250 / 1000 = 50.
	/// </summary>
	public float get_z(float y){
		return _iso_delta * (y / (2 *_bounds.extents.y));
	}
	
	public Bounds get_bounds(){
		return _bounds;
	}
	
	public level get_level(){
		return _level;
	}
	
	public units get_units(){
		return _units;
	}
	
	public List<GameObject> get_clouds(){
		return _clouds;
	}
}
