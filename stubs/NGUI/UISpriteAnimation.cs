// Stand-in for NGUI 2's UISpriteAnimation: picks the UISprite's frames among the atlas sprites named namePrefix...; frames do not advance.
using UnityEngine;

public class UISpriteAnimation : MonoBehaviour
{
	[SerializeField] string mPrefix = "";

	public string namePrefix
	{
		get { return mPrefix; }
		set
		{
			if (mPrefix == value) return;
			mPrefix = value;
			Reset();
		}
	}

	/// Back to the first frame: the first atlas sprite whose name starts with namePrefix.
	public void Reset()
	{
		UISprite sprite = GetComponent<UISprite>();
		if (sprite == null || sprite.atlas == null) return;
		foreach (UIAtlas.Sprite s in sprite.atlas.spriteList)
		{
			if (!s.name.StartsWith(mPrefix)) continue;
			sprite.spriteName = s.name;
			return;
		}
	}
}
