/*
 * One star showing either its full or its empty sprite; Awake sets both depths, copies the
 * parent's layer and applies the serialized state.
 */
using UnityEngine;

public class stars_pb_item : MonoBehaviour {
	public UISprite full_sprite;
	public UISprite empty_sprite;

	[SerializeField]
	protected bool _is_filled;

	private void Awake() {
		full_sprite.depth = 10;
		empty_sprite.depth = 10;
		
		gameObject.layer = transform.parent.gameObject.layer;

		_toggle();
	}

	public bool is_filled {
		get {
			return _is_filled;
		}
		set {
			_is_filled = value;
			_toggle();
		}
	}


	protected void _toggle() {
		NGUITools.SetActive(full_sprite.gameObject, is_filled);
		NGUITools.SetActive(empty_sprite.gameObject, !is_filled);
	}
}
