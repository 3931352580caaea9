// Stand-in for NGUI 2's UIFont: a monospaced font where every character is as wide as the font size (sizes in units of it).
using System;
using System.Text;
using UnityEngine;

public class UIFont : MonoBehaviour
{
	public enum SymbolStyle
	{
		None,
		Uncolored,
		Colored,
	}

	public int horizontalSpacing;
	public int verticalSpacing;

	/// x: characters of the longest line, y: lines (multiply by the label's scale for pixels).
	public Vector2 CalculatePrintedSize(string text, bool encoding, SymbolStyle symbolStyle)
	{
		if (string.IsNullOrEmpty(text)) return new Vector2(0f, 0f);
		string[] lines = text.Split('\n');
		int widest = 0;
		foreach (string line in lines) widest = Math.Max(widest, line.Length);
		return new Vector2(widest, lines.Length);
	}

	public Vector2 CalculatePrintedSize(string text)
	{
		return CalculatePrintedSize(text, false, SymbolStyle.None);
	}

	/// Breaks text into lines of at most maxWidth characters, at spaces when it can; maxLineCount 0 is no limit.
	public string WrapText(string text, float maxWidth, int maxLineCount)
	{
		if (string.IsNullOrEmpty(text)) return "";
		int width = Math.Max(1, (int)maxWidth);
		StringBuilder result = new StringBuilder();
		int lineCount = 0;
		foreach (string paragraph in text.Split('\n'))
		{
			string rest = paragraph;
			do
			{
				if (maxLineCount > 0 && lineCount == maxLineCount) return result.ToString();
				string line = rest;
				if (rest.Length > width)
				{
					int cut = rest.LastIndexOf(' ', width);
					if (cut <= 0) cut = width;
					line = rest.Substring(0, cut);
					rest = rest.Substring(cut).TrimStart(' ');
				}
				else rest = "";
				if (lineCount > 0) result.Append('\n');
				result.Append(line);
				lineCount++;
			}
			while (rest.Length > 0);
		}
		return result.ToString();
	}
}
