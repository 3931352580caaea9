// Stand-in for NGUI 2's UIAtlas: a list of named sprites with their rectangles (no texture packing).
using System.Collections.Generic;
using UnityEngine;

public class UIAtlas : MonoBehaviour
{
	public class Sprite
	{
		public string name = "Unity Bug";
		public Rect outer = new Rect(0f, 0f, 1f, 1f);
		public Rect inner = new Rect(0f, 0f, 1f, 1f);
	}

	/// Inspector value: the atlas's sprites.
	public List<Sprite> spriteList = new List<Sprite>();

	public Sprite GetSprite(string name)
	{
		foreach (Sprite sprite in spriteList)
			if (sprite.name == name) return sprite;
		return null;
	}
}
