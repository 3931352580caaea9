// Stand-in for NGUI 2's UICheckbox: a click toggles it; a change of isChecked raises onStateChange.
using UnityEngine;

public class UICheckbox : MonoBehaviour
{
	public delegate void OnStateChange(bool state);

	public OnStateChange onStateChange;
	[SerializeField] bool mChecked = true;

	public bool isChecked
	{
		get { return mChecked; }
		set
		{
			if (mChecked == value) return;
			mChecked = value;
			if (onStateChange != null) onStateChange(value);
		}
	}

	void OnClick()
	{
		if (enabled) isChecked = !isChecked;
	}
}
