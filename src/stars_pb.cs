/*
 * Five-star progress bar whose value from 0 to 100 fills whole stars in 20 point steps.
 */
using UnityEngine;
using PFExtensions;

public class stars_pb : MonoBehaviour {
	public stars_pb_item star_prefab;
	public float stars_x_offset = 4.0f;
	public float star_width = 34.0f;

	[SerializeField]
	protected float _value;
	
	protected stars_pb_item[] _stars;
	
	private void Awake() {
		// Reuses child stars when exactly five exist; otherwise missing ones are created first and
		// existing ones fill the rest. With 3 children, slots 0 and 1 are new and 2 to 4 take
		// children 0 to 2; with more than five, the first five are used.
		if (_stars == null) {
			_stars = new stars_pb_item[5];

			stars_pb_item[] existed_stars = GetComponentsInChildren<stars_pb_item>(true);
			int need_create = 0;
			if (existed_stars == null || existed_stars.Length == 0) {
				need_create = _stars.Length;
			} else if (existed_stars.Length != _stars.Length) {
				need_create = _stars.Length - existed_stars.Length;
			} else {
				_stars = existed_stars;
			}
			
			if (need_create != 0) {
				int existed_offset = need_create > 0 ? need_create : 0;
				for (int i = 0; i < _stars.Length; i++) {
					if (need_create > 0) {
						GameObject star_obj = (GameObject) Instantiate(star_prefab.gameObject);
						star_obj.transform.parent = transform;
						_stars[i] = star_obj.GetComponent<stars_pb_item>();
						need_create--;
					} else {
						_stars[i] = existed_stars[i - existed_offset];
					}
				}
			}
		}
		_reset_stars();
	}

	public float value { 
		get { 
			return _value; 
		}
		set {
			_value = value.ToLimited(0, 100);
			// 100 / 5 is integer 20, so 59 fills 2 stars and 100 fills all 5.
			int active_count = (int)(_value / (100 / _stars.Length));
			for (int i = 0; i < _stars.Length; ++i) {
				_stars[i].is_filled = i < active_count;
			}
		}
	}
	
	protected void _reset_stars() {
		for (int i = 0; i < _stars.Length; ++i) {
			_stars[i].gameObject.transform.localPosition = new Vector3(i * star_width + stars_x_offset, 0f);
		}
		
		// Reapplies the stored value so the star states match it after setup.
		value = _value;
	}
}
