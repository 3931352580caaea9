// Stand-in for NGUI 2's UILabel: a widget showing text in a UIFont (wrapped at lineWidth when it is set).
using UnityEngine;

public class UILabel : UIWidget
{
	public UIFont font;
	public int lineWidth;
	[SerializeField] string mText = "";

	public string text
	{
		get { return mText; }
		set { mText = value ?? ""; }
	}

	/// Printed size in units of the font size (x: widest line in characters, y: lines).
	public override Vector2 relativeSize
	{
		get
		{
			if (font == null || mText.Length == 0) return new Vector2(1f, 1f);
			string shown = lineWidth > 0 ? font.WrapText(mText, lineWidth / transform.localScale.x, 0) : mText;
			return font.CalculatePrintedSize(shown);
		}
	}
}
