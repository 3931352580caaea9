// Stand-in for NGUI 2's UILocalize: sets the UILabel on its object to the localized text of key (at Start and on Localize()).
using UnityEngine;

public class UILocalize : MonoBehaviour
{
	public string key;

	bool mStarted;

	void Start()
	{
		mStarted = true;
		Localize();
	}

	void OnEnable()
	{
		if (mStarted) Localize();
	}

	/// Without a key the label's own text is the key.
	public void Localize()
	{
		UILabel label = GetComponent<UILabel>();
		if (label == null) return;
		if (string.IsNullOrEmpty(key)) key = label.text;
		label.text = Localization.instance.Get(key);
	}
}
