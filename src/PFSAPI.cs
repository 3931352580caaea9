using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Prime31;

public class PFSAPI : MonoBehaviour
{
	
	private const string PF_API_IOS_URL = "http://ios-api.game.example";
	private const string PF_API_ANDROID_URL = "http://android-api.game.example";
	private const int PF_API_VERSION = 1;
	/// <summary>
	/// Cap on events kept in the file after a failed flush; the newest ones survive.
	/// </summary>
	private const int MAX_EVENTS = 30;
	
	private string PATH;
	private bool _tokenSent;
	private readonly DateTime UNIX_EPOCH = new DateTime(1970, 01, 01, 0, 0, 0, DateTimeKind.Utc);
	
	/// <summary>
	/// Stays 1 only when no file exists; otherwise GetSessionID loads the stored value and
	/// SessionStart adds one, so a stored 4 becomes 5 at startup.
	/// </summary>
	private int _sessionID = 1;
	/// <summary>
	/// Position of the current session's event in _events, stamped by SessionFinish and recomputed
	/// whenever WaitForFlushRequest replaces the list.
	/// </summary>
	private int _sessionEventIndex = 0;
	/// <summary>
	/// Holds PFEvent instances as object so the list can be JSON-encoded inside SAPIData; IndexOf,
	/// Except and Intersect compare them by reference.
	/// </summary>
	private List<object> _events = new List<object>();
	
	public void Init()
	{
		PATH = Application.persistentDataPath + "/PFEvents.bin";
		GetSessionID();
	}
	
	public void SessionStart()
	{
		_sessionID++;
		
		_sessionEventIndex = EventStart(PFEvent.E_SESSION);
	}
	
	private void GetSessionID()
	{
		
		FileStream fs;
		string json = string.Empty;
		// Loads the stored session ID when the file exists; otherwise creates the file holding the
		// current ID and event list.
		if(File.Exists(PATH))
		{
			fs = File.Open(PATH, FileMode.Open);
			
			using (BinaryReader reader = new BinaryReader(fs))
			{
				// ReadString expects the length-prefixed string that BinaryWriter.Write(string)
				// produces, the format every writer in this class uses.
				json = reader.ReadString();
				SAPIData sapiData = Json.decode<SAPIData>(json);
				_sessionID = sapiData.sessionID;
			}
		}
		else
		{
			fs = File.Create(PATH);
			
			using(BinaryWriter writer = new BinaryWriter(fs))
			{
				json = Json.encode(new SAPIData{sessionID = _sessionID, events = _events});
				writer.Write(json);
			}
		}		
		fs.Dispose();
		fs.Close();
	}
	
	public void TakeToken()
	{
		// Update calls this every frame; the flag limits the device request to one per component
		// lifetime, whatever its outcome, and the response is never read.
		if(!_tokenSent)
		{
			string url = PF_API_ANDROID_URL + "/device.php?pid=" + WWW.EscapeURL(SystemInfo.deviceUniqueIdentifier) + "&version=" + PF_API_VERSION;
			
			WWW www = new WWW(url);
			_tokenSent = true;
		}
	}
	
	public int EventStart(int eventID, int p1 = 0, int p2 = 0, int p3 = 0, int p4 = 0, int p5 = 0)
	{
		PFEvent e = new PFEvent();
		
		e.eventID = eventID;
		e.sessionID = _sessionID;
		// Whole seconds since the Unix epoch in UTC, truncated to int, the same stamp used for
		// finish times and payment stamps.
		e.startTime = ((int)(DateTime.UtcNow - UNIX_EPOCH).TotalSeconds);
		e.p1 = p1;
		e.p2 = p2;
		e.p3 = p3;
		e.p4 = p4;
		e.p5 = p5;
		
		_events.Add(e);
		
		// The new event is last and matched by reference, so this is Count - 1: with three events
		// already listed it returns 3.
		return _events.IndexOf(e);
	}
	
	public void EventFinish(int eventIndex)
	{
		// Indices outside the list, such as -1 once the session event has been flushed, change
		// nothing.
		if(eventIndex >= 0 && eventIndex < _events.Count())
		{
			PFEvent e = (PFEvent)_events.ElementAt(eventIndex);
			
			e.finishTime = ((int)(DateTime.UtcNow - UNIX_EPOCH).TotalSeconds);
		}
	}
	
	/// <summary>
	/// Unlike EventStart, returns no index, so this error event is never given a finish time.
	/// </summary>
	public void LogError(int eventID, string errorMessage)
	{
		PFEvent e = new PFEvent();
		
		e.eventID = eventID;
		e.sessionID = _sessionID;
		e.startTime = ((int)(DateTime.UtcNow - UNIX_EPOCH).TotalSeconds);
		e.error = errorMessage;
	
		_events.Add(e);
	}
	
	public void SessionFinish()
	{
		EventFinish(_sessionEventIndex);
	}
	
	public void FacebookRequestSent(string facebook_id, string recipients)
	{
		Debug.Log("<<<<<<<<<<<<<< FB ID "+facebook_id);
		Debug.Log("<<<<<<<<<<<<<< FB recipients "+recipients);
		
		string api = "virality.php";
		
		WWWForm form = new WWWForm();
		form.AddField("version", PF_API_VERSION);
		form.AddField("platform_id", SystemInfo.deviceUniqueIdentifier);
		
		form.AddField("facebook_id", facebook_id);
		form.AddField("ids", recipients);
		
		var www = new WWW(PF_API_ANDROID_URL + "/" + api, form);
			
		StartCoroutine(WaitForServerResponse(www));
	}
	
	public System.Collections.IEnumerator WaitForServerResponse(WWW www)
	{
		yield return www;
		
		if (www.error == null)
		{
			Debug.Log("PFSAPI Purchase request Text: " + www.text);
		}
		else
		{
			Debug.Log("PFSAPI Purchase request Error: " + www.error);
		}
	}
	
	public void Purchase(string reciept, string productIdentifier, Action<string> purchaseCallback)
	{
		WWWForm form = new WWWForm();
		form.AddField("version", PF_API_VERSION);
		form.AddField("platform_id", SystemInfo.deviceUniqueIdentifier);
		
		// First throws InvalidOperationException when no bank product has this identifier, and
		// then no request is sent.
		bank_product_struct p = main.instance.bank_products.First(a => a.product_id == productIdentifier);
		
		form.AddField("bank_id", p.bank_id);
		form.AddField("hash", reciept);
		form.AddField("payment_stamp", (int)(DateTime.UtcNow - UNIX_EPOCH).TotalSeconds);
		
		var www = new WWW(PF_API_IOS_URL + "/billing.php", form);
		StartCoroutine(WaitForPurchaseRequest(www, purchaseCallback, reciept, productIdentifier));
	}
	
	private System.Collections.IEnumerator WaitForPurchaseRequest(WWW www, Action<string> purchaseCallback, string reciept, string productIdentifier)
	{
		yield return www;
		
		if (www.error == null)
		{
			Debug.Log("PFSAPI Purchase request Text: " + www.text);
			
			// The callback runs only when there is no transport error and the body is not exactly
			// ERROR; other outcomes are only logged.
			if(www.text != "ERROR")
			{
				if(purchaseCallback != null) purchaseCallback(productIdentifier);
			}
		}
		else
		{
			Debug.Log("PFSAPI Purchase request Error: " + www.error);
		}
	}
	
	public void PurchaseAndroid(string purchaseToken, string packageName, string sku, Action<string> purchaseCallback)
	{
		WWWForm form = new WWWForm();
		form.AddField("version", PF_API_VERSION);
		form.AddField("user_id", SystemInfo.deviceUniqueIdentifier);
		form.AddField("sku", sku);
		form.AddField("package_name", packageName);
		form.AddField("purchase_token", purchaseToken);
		
		form.AddField("payment_stamp", (int)(DateTime.UtcNow - UNIX_EPOCH).TotalSeconds);
		
		var www = new WWW(PF_API_ANDROID_URL + "/billing.php", form);
		StartCoroutine(WaitForPurchaseRequest(www, purchaseCallback, string.Empty, sku));
	}
	
	public void Flush()
	{
		WWWForm form = new WWWForm();
		form.AddField("version", PF_API_VERSION);
		form.AddField("platform_id", SystemInfo.deviceUniqueIdentifier);
		form.AddField("language", main.GetApplicationSystemLanguage().ToString());
		
		Info info = new Info();
		
		string jsonInfo = Json.encode(info);

		form.AddField("info", jsonInfo);
		
		var events = GetEventsFromFile();
	
		// File events come first, then memory events; the file itself is left alone until the
		// response decides how to rewrite it.
		var result = new List<object>(events.Concat(_events));
		
		// With nothing to send there is no request and no file change.
		if(result.Count() == 0)
		{
			return;
		}
		
		string jsonEvents = Json.encode(result.ToArray());
		
		form.AddField("events", jsonEvents);
		
		var www = new WWW(PF_API_ANDROID_URL + "/event.php", form);
		// The copy records which memory events this request covered, so events added while it is
		// in flight are kept.
		StartCoroutine(WaitForFlushRequest(www, new List<object>(_events)));
	}
	
	private List<object> GetEventsFromFile()
	{
		List<object> events = new List<object>();
		
		if(File.Exists(PATH))
		{
			FileStream fs = File.Open(PATH, FileMode.Open);
			string json;
			
			using (BinaryReader reader = new BinaryReader(fs))
			{
				json = reader.ReadString();
				SAPIData sapiData = Json.decode<SAPIData>(json);
				events = sapiData.events;
			}
		}
		
		return events;
	}
	
	private System.Collections.IEnumerator WaitForFlushRequest(WWW www, List<object> sent)
	{
		yield return www;
		
		// Only the events this flush sent leave the list; those recorded since wait for the next flush,
		// and the session's index follows its event.
		object sessionEvent = _sessionEventIndex >= 0 && _sessionEventIndex < _events.Count ? _events[_sessionEventIndex] : null;
		// Because comparison is by reference, unsent holds exactly the events recorded after the
		// snapshot.
		List<object> unsent = new List<object>(_events.Except(sent));
		
		// Success needs no transport error and a body of exactly OK; any other reply counts as
		// failure.
		if (www.error == null && www.text == "OK")
		{
			Debug.Log("PFSAPI Flush request Text: " + www.text);
			_events = unsent;
			
			using (BinaryWriter writer = new BinaryWriter(File.Open(PATH, FileMode.Create)))
			{
				// Rewrites the file with no events; this is also where the incremented session ID
				// reaches disk.
				string json = Json.encode(new SAPIData{sessionID = _sessionID, events = new List<object>()});
				writer.Write(json);
			}
		}
		else
		{
			Debug.Log("PFSAPI Flush request Error: " + www.error);
			
			if(www.error == null)
			{
				Debug.Log("PFSAPI Flush request Text: " + www.text);
			}
			
			var events = GetEventsFromFile();
			
			// On failure the file's earlier events and this request's memory events are saved
			// together for the next flush.
			var result = new List<object>(events.Concat(_events.Intersect(sent)));
			
			if(result.Count() > (MAX_EVENTS))
			{
				// Keeps the newest MAX_EVENTS: with 45 events it skips the first 15 and keeps the
				// last 30.
				result = new List<object>(result.Skip(result.Count() - MAX_EVENTS).Take(MAX_EVENTS));
			}
			
			using (BinaryWriter writer = new BinaryWriter(File.Open(PATH, FileMode.Create)))
			{
				string json = Json.encode(new SAPIData{sessionID = _sessionID, events = result});
				writer.Write(json);
			}
			
			_events = unsent;
		}
		// Gives -1 when the session event was sent, so a later SessionFinish stamps nothing;
		// otherwise its new position in the shorter list.
		_sessionEventIndex = _events.IndexOf(sessionEvent);
	}
	
	private void Start()
	{
		// Init must precede Flush so PATH is set, and flushing before SessionStart sends earlier
		// runs' leftovers before the new session event exists.
		Init();
		
		Flush();
		
		SessionStart();
	}
	
	private void Update()
	{
		TakeToken();
	}
	
	private void OnApplicationPause(bool pauseState)
	{
		// Going to background stamps the session's finish time and flushes; returning starts a
		// session with the next ID.
		if (pauseState)
		{
			SessionFinish();
			Flush();
		}
		else
		{
			SessionStart();
		}
	}
}

/// <summary>
/// One event record as JSON-encoded; times are Unix seconds and p1 to p5 are integers the caller
/// chooses.
/// </summary>
class PFEvent
{
	public const int E_SESSION = 1;
	public const int E_BANK = 2;
	public const int E_MISSION = 3;
    public const int E_MISSION_FINISH = 30;
	public const int E_FACEBOOK = 4;
	public const int E_TWITTER = 5;
	public const int E_ERROR = 1000;
	public const int E_EXEPTION = 1001;
	public const int E_WARNING = 1002;

	public int eventID;
	public int sessionID;
	public double startTime;
	public double finishTime;
	public int p1;
	public int p2;
	public int p3;
	public int p4;
	public int p5;
	public string error = string.Empty;
}

/// <summary>
/// File contents: the session counter and events not yet delivered.
/// </summary>
class SAPIData
{
	public int sessionID;
	public int version = 1;
	public List<object> events = new List<object>();
}

/// <summary>
/// Field initializers read device and game state when Flush constructs it, so each flush reports
/// the values current at that moment.
/// </summary>
class Info
{
	public string bundleVersion = main.instance.bundleVersion;
	public string deviceModel = SystemInfo.deviceModel;
	public string deviceName = SystemInfo.deviceName;
	public string deviceType = SystemInfo.deviceType.ToString();
	public string operatingSystem = SystemInfo.operatingSystem;
	public string jailbreak = main.instance.isJailBreaked();
	public string currency2 = main.instance.stats.RealMoney.ToString();
	public string currency3 = main.instance.stats.ResearchMoney.ToString();
}
