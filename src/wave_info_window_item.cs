using UnityEngine;

/// <summary>
/// One preview cell: an animated unit sprite, or a placeholder for hidden units, with a localized
/// name label.
/// </summary>
public class wave_info_window_item : MonoBehaviour
{
	public GameObject hidden_unit_prefab;
	
	protected UILabel _unit_label;
	
	void Awake()
	{
		// Requires a child named label; Awake runs on Instantiate, before load can use the label.
		_unit_label = transform.Find("label").gameObject.GetComponent<UILabel>();
		
		// scale up label
		Vector3 ui_scale = game.instance.ui.transform.localScale;
		// Label position and scale are multiplied by the UI scale once, here, so they match the
		// unit sprite scaled the same way in load.
		_unit_label.transform.localPosition = Vector3.Scale(_unit_label.transform.localPosition, ui_scale);
		_unit_label.transform.localScale = Vector3.Scale(_unit_label.transform.localScale, ui_scale);
	}

	public void load(unit.unit_prefab type)
	{
		GameObject prefab = unit.enum_to_prefab(type);
		tk2dAnimatedSprite sprite = (Instantiate(prefab) as GameObject).GetComponent<tk2dAnimatedSprite>();
		
		// fit ui scale.
		sprite.transform.localScale = game.instance.ui.transform.localScale;
		
		// disable unit component. dangerous code!!! need some check
		sprite.GetComponent<unit>().enabled = false;
		
		// static
		sprite.Play("walk14");
		
		// set parent to be able to set position up
		sprite.transform.parent = transform;
		
		// cast to uilayer
		sprite.gameObject.layer = LayerMask.NameToLayer("UIWindows");
		
		// clear parent position
		transform.localPosition = Vector3.zero;
		
		// set sprite forward a bit, label - backward a bit. will be rendered different depending on z
		sprite.transform.localPosition = new Vector3(0, 0, _unit_label.transform.localPosition.z);
		
		// set label
		_unit_label.text = Localization.instance.Get("units.names." + type.ToString());
		
		// Scale is multiplied, not assigned, so calling load twice on one item would compound it.
		transform.localScale = Vector3.Scale(transform.localScale, new Vector3(game.instance.ui.scale, game.instance.ui.scale, game.instance.ui.scale));
	}
	
	public void load()
	{
		tk2dSprite sprite = (Instantiate(hidden_unit_prefab) as GameObject).GetComponent<tk2dSprite>();
		
		// fit ui scale.
		sprite.transform.localScale = game.instance.ui.transform.localScale;

		// set parent to be able to set position up
		sprite.transform.parent = transform;
		
		// cast to uilayer
		sprite.gameObject.layer = LayerMask.NameToLayer("UIWindows");
		
		// clear parent position
		transform.localPosition = Vector3.zero;
		
		// set sprite forward a bit, label - backward a bit. will be rendered different depending on z
		sprite.transform.localPosition = new Vector3(0, 0, _unit_label.transform.localPosition.z);
		
		// set label
		_unit_label.text = Localization.instance.Get("units.names.unknown");
		
		transform.localScale = Vector3.Scale(transform.localScale, new Vector3(game.instance.ui.scale, game.instance.ui.scale, game.instance.ui.scale));
	}
}
