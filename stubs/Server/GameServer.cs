// Stand-in for the game's server (event.php, device.php, billing.php and the ping page), answering in-process by path.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using Prime31;
using UnityEngine;

public static class GameServer
{
	/// <summary>Stand-in only: billing.php's answer; "ERROR" refuses every purchase.</summary>
	public static string billingAnswer = "ERROR";
	/// <summary>Stand-in only: the fields of every form posted to event.php.</summary>
	public static List<Dictionary<string, string>> received = new List<Dictionary<string, string>>();
	/// <summary>Stand-in only: the events event.php received, decoded (Dictionary&lt;string, object&gt; each).</summary>
	public static List<object> events = new List<object>();
	/// <summary>Stand-in only: the path of every request the game's WWW made, in order.</summary>
	public static List<string> paths = new List<string>();

	// InternetHelper pings with HttpWebRequest, not WWW: it reaches this listener as its proxy.
	static TcpListener _ping;

	// Set up when the stand-ins load, so a ping never reaches the network: it gets WWW's answer (offline without a handler).
	[ModuleInitializer]
	internal static void _startPings()
	{
		EngineHost.OnReset += _uninstall;
		_ping = new TcpListener(IPAddress.Loopback, 0);
		_ping.Start();
		new Thread(() => _servePings(_ping)) { IsBackground = true }.Start();
		WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + ((IPEndPoint)_ping.LocalEndpoint).Port + "/");
	}

	/// <summary>Answers the game's WWW requests and InternetHelper's ping.</summary>
	public static void Install()
	{
		WWW.handler = _answer;
	}

	static void _uninstall()
	{
		billingAnswer = "ERROR";
		received.Clear();
		events.Clear();
		paths.Clear();
	}

	static string _answer(string url, WWWForm form)
	{
		string path = new Uri(url).AbsolutePath;
		paths.Add(path);
		if (path.EndsWith("/event.php"))
		{
			var fields = form != null ? new Dictionary<string, string>(form.fields) : new Dictionary<string, string>();
			received.Add(fields);
			if (fields.ContainsKey("events") && Json.decode(fields["events"]) is List<object> list)
			{
				events.AddRange(list);
			}
			return "OK";
		}
		if (path.EndsWith("/billing.php"))
		{
			return billingAnswer;
		}
		if (path.EndsWith("/ping.php") || path.EndsWith("/device.php"))
		{
			return "OK";
		}
		throw new Exception("404 Not Found");
	}

	static void _servePings(TcpListener listener)
	{
		while (true)
		{
			TcpClient client;
			try
			{
				client = listener.AcceptTcpClient();
			}
			catch (Exception)
			{
				return; // the listener was stopped
			}
			try
			{
				using (client)
				using (NetworkStream stream = client.GetStream())
				{
					var reader = new StreamReader(stream, Encoding.ASCII);
					string request = reader.ReadLine() ?? "";
					while (!string.IsNullOrEmpty(reader.ReadLine()))
					{
					}
					string[] parts = request.Split(' ');
					var www = new WWW(parts.Length > 1 ? parts[1] : "");
					bool ok = www.error == null;
					string body = ok ? www.text : www.error;
					string answer = (ok ? "HTTP/1.1 200 OK" : "HTTP/1.1 502 Bad Gateway") + "\r\nContent-Type: text/plain\r\nContent-Length: "
						+ body.Length + "\r\nConnection: close\r\n\r\n" + body;
					byte[] bytes = Encoding.ASCII.GetBytes(answer);
					stream.Write(bytes, 0, bytes.Length);
				}
			}
			catch (IOException)
			{
				// The client went away.
			}
		}
	}
}
