// Stand-in for NGUI 2's UISlider (horizontal): sliderValue scales the foreground's width (or fills a UIFilledSprite).
using System;
using UnityEngine;

public class UISlider : MonoBehaviour
{
	/// Inspector value: the bar that shows the value.
	public Transform foreground;
	[SerializeField] float rawValue = 1f;
	[SerializeField] Vector2 mSize = Vector2.zero;

	/// The foreground's scale at full value (its scale when first needed, unless set).
	public Vector2 fullSize
	{
		get { return mSize; }
		set
		{
			if (mSize == value) return;
			mSize = value;
			ForceUpdate();
		}
	}

	public float sliderValue
	{
		get { return rawValue; }
		set { Set(value, false); }
	}

	void Start()
	{
		Set(rawValue, true);
	}

	public void ForceUpdate()
	{
		Set(rawValue, true);
	}

	void Set(float value, bool force)
	{
		value = Math.Min(1f, Math.Max(0f, value));
		if (!force && value == rawValue) return;
		rawValue = value;
		if (foreground == null) return;
		if (mSize == Vector2.zero) mSize = foreground.localScale;
		UIFilledSprite filled = foreground.GetComponent<UIFilledSprite>();
		if (filled != null) filled.fillAmount = value;
		else foreground.localScale = new Vector3(mSize.x * value, mSize.y, 1f);
	}
}
