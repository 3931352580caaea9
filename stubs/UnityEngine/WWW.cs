// Stand-in for Unity 4's UnityEngine.WWW and UnityEngine.WWWForm (requests go to a handler the host installs).
using System;
using System.Collections.Generic;
using System.Net;

namespace UnityEngine
{
	public class WWW
	{
		/// Stand-in only: answers a request (url, form or null) with the response text; an exception becomes error.
		public static Func<string, WWWForm, string> handler;

		/// Done at once: the handler answers, or with none the request fails as offline.
		public WWW(string url, WWWForm form)
		{
			text = "";
			if (handler == null)
			{
				error = "Could not resolve host";
				return;
			}
			try
			{
				text = handler(url, form) ?? "";
			}
			catch (Exception e)
			{
				error = e.Message;
			}
		}

		public WWW(string url) : this(url, null)
		{
		}

		public string text { get; private set; }
		/// Null when the request succeeded.
		public string error { get; private set; }
		internal bool isDone { get { return true; } }

		public static string EscapeURL(string s)
		{
			return WebUtility.UrlEncode(s);
		}
	}

	public class WWWForm
	{
		/// Stand-in only: the posted fields.
		public readonly Dictionary<string, string> fields = new Dictionary<string, string>();

		public void AddField(string fieldName, string value)
		{
			fields[fieldName] = value;
		}

		public void AddField(string fieldName, int i)
		{
			fields[fieldName] = i.ToString();
		}
	}
}
