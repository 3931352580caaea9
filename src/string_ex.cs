using System.Collections.Generic;
using System.Text;

public static class string_ex
{
	/// <summary>
	/// The letters the string starts with: "fire2" and "fire1(Clone)" give "fire". With
	/// with_underscore, '_' counts as a letter: "main_build1" gives "main_build".
	/// </summary>
	public static string extract_letters(this string str, bool with_underscore = false)
	{
		var length = _letters_length(str, with_underscore);
		return str.Substring(0, length);
	}

	/// <summary>
	/// The number right after the leading letters and underscores: "fire2" gives 2, "stay01" 1,
	/// "fire1(Clone)" 1; 0 when there is none.
	/// </summary>
	public static int extract_numbers(string str)
	{
		var result = 0;
		for (var i = _letters_length(str, true); i < str.Length && char.IsDigit(str[i]); i++)
			result = result*10 + (str[i] - '0');
		return result;
	}

	/// <summary>
	/// Fills each {name} in template with params_list[name]; other text is kept as is.
	/// </summary>
	public static string process_macro(string template, Dictionary<string, string> params_list)
	{
		var result = new StringBuilder(template);
		foreach (var param in params_list)
			result.Replace("{" + param.Key + "}", param.Value);
		return result.ToString();
	}

	static int _letters_length(string str, bool with_underscore)
	{
		var i = 0;
		while (i < str.Length && (char.IsLetter(str[i]) || (with_underscore && str[i] == '_')))
			i++;
		return i;
	}
}
