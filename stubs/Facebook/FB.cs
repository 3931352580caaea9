// Stand-in for the Facebook Unity SDK's FB (init, sign-in and Graph calls): nobody signs in unless a test allows it.
using System.Collections.Generic;
using Facebook;
using UnityEngine;

public static class FB
{
	const string ANSWER = "{\"id\":\"1\",\"name\":\"Player\",\"data\":[]}";

	/// <summary>Stand-in only: false (the default) makes Login refuse.</summary>
	public static bool signInAllowed;
	/// <summary>Stand-in only: the (query, formData) of every API call made while logged in.</summary>
	public static List<KeyValuePair<string, Dictionary<string, string>>> posts = new List<KeyValuePair<string, Dictionary<string, string>>>();

	static bool _loggedIn;

	static FB()
	{
		EngineHost.OnReset += _reset;
	}

	static void _reset()
	{
		signInAllowed = false;
		posts.Clear();
		_loggedIn = false;
	}

	public static bool IsLoggedIn
	{
		get { return _loggedIn; }
	}

	public static void Init(InitDelegate onInitComplete, HideUnityDelegate onHideUnity = null, string authResponse = null)
	{
		if (onInitComplete != null)
		{
			onInitComplete();
		}
	}

	public static void Login(string scope, FacebookDelegate callback)
	{
		_loggedIn = signInAllowed;
		FBResult result = _loggedIn ? new FBResult("{\"access_token\":\"token\"}") : new FBResult("", "Login refused");
		if (callback != null)
		{
			callback(result);
		}
	}

	public static void Logout()
	{
		_loggedIn = false;
	}

	public static void API(string query, HttpMethod method, FacebookDelegate callback = null, Dictionary<string, string> formData = null)
	{
		FBResult result;
		if (_loggedIn)
		{
			posts.Add(new KeyValuePair<string, Dictionary<string, string>>(query, formData));
			result = new FBResult(ANSWER);
		}
		else
		{
			result = new FBResult("", "Not logged in");
		}
		if (callback != null)
		{
			callback(result);
		}
	}

	public static void AppRequest(string message, string[] to, List<object> filters, string[] excludeIds, int? maxRecipients, string data, string title, FacebookDelegate callback)
	{
		FBResult result = _loggedIn ? new FBResult("{\"request\":\"1\"}") : new FBResult("", "Not logged in");
		if (callback != null)
		{
			callback(result);
		}
	}
}
