// TEMPORARY until issue 4's shared helpers land: placeholder font/atlas, labels, sprites, base_ui prefabs.
using UnityEngine;

public static partial class host
{
	static UIFont _font;
	static UIAtlas _atlas;

	static void register_ui_art()
	{
		_font = EngineHost.Prefab(() => child(null, "font", typeof(UIFont))).GetComponent<UIFont>();
		_atlas = EngineHost.Prefab(() => child(null, "atlas", typeof(UIAtlas))).GetComponent<UIAtlas>();
		_atlas.spriteList.Add(new UIAtlas.Sprite());
	}

	public static UILabel label(GameObject parent, string name)
	{
		UILabel l = child<UILabel>(parent, name);
		l.font = _font;
		return l;
	}

	public static UISprite sprite(GameObject parent, string name)
	{
		UISprite s = child<UISprite>(parent, name);
		s.atlas = _atlas;
		return s;
	}

	public static void base_ui_prefabs(base_ui ui)
	{
		ui.overlay_tex = EngineHost.Prefab(() => child(null, "overlay", typeof(UITexture), typeof(BoxCollider)));
		ui.confirm_window_prefab = EngineHost.Prefab(() =>
		{
			GameObject w = child(null, "confirm_window");
			confirm_window cw = w.AddComponent<confirm_window>();
			cw.header = label(w, "header");
			cw.message = label(w, "message");
			cw.yes_label = label(sprite(w, "yes_btn").gameObject, "label");
			cw.no_label = label(sprite(w, "no_btn").gameObject, "label");
			cw.close_btn = sprite(w, "close_btn").gameObject;
			cw.acceptIco = sprite(w, "accept_ico").gameObject;
			return w;
		});
	}
}
