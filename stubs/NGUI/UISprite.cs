// Stand-in for NGUI 2's UISprite, UISlicedSprite and UIFilledSprite: widgets showing a sprite of a UIAtlas.
using System;
using UnityEngine;

public class UISprite : UIWidget
{
	public UIAtlas atlas;
	public string spriteName;

	/// The atlas sprite named spriteName (the atlas's first when the name is not found; null without an atlas).
	public UIAtlas.Sprite GetAtlasSprite()
	{
		if (atlas == null) return null;
		UIAtlas.Sprite sprite = atlas.GetSprite(spriteName);
		if (sprite == null && atlas.spriteList.Count > 0) sprite = atlas.spriteList[0];
		return sprite;
	}
}

public class UISlicedSprite : UISprite
{
}

public class UIFilledSprite : UISprite
{
	[SerializeField] float mFillAmount = 1f;

	public float fillAmount
	{
		get { return mFillAmount; }
		set { mFillAmount = Math.Min(1f, Math.Max(0f, value)); }
	}
}
