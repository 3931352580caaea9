// Stand-in for NGUI 2's Localization: `key = value` texts per language (registered by the host), read for currentLanguage.
// Stand-in only: Register(language, text). EngineHost.OnReset sets currentLanguage back to "English"; registered texts stay.
using System.Collections.Generic;
using UnityEngine;

public class Localization
{
	static readonly Localization mInstance = new Localization();
	static readonly Dictionary<string, Dictionary<string, string>> mLanguages = new Dictionary<string, Dictionary<string, string>>();

	static Localization()
	{
		EngineHost.OnReset += () => mInstance.currentLanguage = "English";
	}

	/// Always there.
	public static Localization instance { get { return mInstance; } }

	public string currentLanguage = "English";

	/// Stand-in only: the language's `key = value` lines ("//" lines are comments, "\n" in a value is a line break).
	/// Registering a language again replaces its texts.
	public static void Register(string language, string text)
	{
		Dictionary<string, string> values = new Dictionary<string, string>();
		foreach (string raw in text.Split('\n'))
		{
			string line = raw.Trim();
			int eq = line.IndexOf('=');
			if (eq <= 0 || line.StartsWith("//")) continue;
			values[line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim().Replace("\\n", "\n");
		}
		mLanguages[language] = values;
	}

	/// The text of key in currentLanguage; the key itself when there is none.
	public string Get(string key)
	{
		Dictionary<string, string> values;
		string value;
		if (key != null && currentLanguage != null && mLanguages.TryGetValue(currentLanguage, out values) && values.TryGetValue(key, out value))
			return value;
		return key;
	}

	public static string Localize(string key)
	{
		return instance.Get(key);
	}
}
