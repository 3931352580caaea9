/*
 * Wraps one user's raw dictionary and answers device questions about it. The constructor keeps the
 * dictionary and parses its "devices" list into FbGraphApiDevice objects, each reading "os" as
 * platform and "hardware" as device; the uses checks then scan that list. Id and name are read
 * from the dictionary on every call rather than cached.
 */
using System.Collections.Generic;


public class FbGraphApiUserData
{

	protected Dictionary<string, object> rawData;
	protected List<FbGraphApiDevice> devices;
	
	
	public FbGraphApiUserData(Dictionary<string, object> rawData) {
		this.rawData = rawData;
		this.parseDevices();
	}
	
	
	public string getId() {
		if(this.rawData.ContainsKey("id"))
			return rawData["id"].ToString();
		return string.Empty;
	}

	public string getName() {
		if(this.rawData.ContainsKey("name"))
			return rawData["name"].ToString();
		return string.Empty;
	}
	
	/// <summary>
	/// Matching is exact and case-sensitive, so a device whose hardware is "ipad" does not count.
	/// </summary>
	public bool usesIpad() {
		foreach(FbGraphApiDevice device in this.devices) {
			if(device.getDevice() == "iPad") 
				return true;
		}
		return false;
	}
	
	public bool usesIphone() {
		foreach(FbGraphApiDevice device in this.devices) {
			if(device.getDevice() == "iPhone") 
				return true;
		}
		return false;
	}
	
	/// <summary>
	/// Unlike the two Apple checks, this one compares the platform ("os") rather than the hardware.
	/// </summary>
	public bool usesAndroid() {
		foreach(FbGraphApiDevice device in this.devices) {
			if(device.getPlatform() == "Android") 
				return true;
		}
		return false;
	}



	protected void parseDevices() {
		this.devices = new List<FbGraphApiDevice>();
		// With no "devices" key the list stays empty, so all three checks return false.
		if(!this.rawData.ContainsKey("devices"))
			return;
		object deviceArray = this.rawData["devices"];
		List<object>deviceArrayList = deviceArray as List<object>;
		foreach(object deviceKeyValue in deviceArrayList) {
			Dictionary<string,object>deviceValueDictionary = deviceKeyValue as Dictionary<string,object>;
			FbGraphApiDevice device = new FbGraphApiDevice(deviceValueDictionary);
			this.devices.Add(device);
		}
	}
}









public class FbGraphApiDevice 
{
	
	protected string platform;
	protected string device;
	
	
	public FbGraphApiDevice(Dictionary<string, object> rawData) {
		this.parse(rawData);
	}
	
	
	public string getPlatform() {
		return this.platform;
	}
	
	public string getDevice() {
		return this.device;
	}
	
	
	public void parse(Dictionary<string, object> rawData) {
		this.parsePlatform(rawData);
		this.parseDevice(rawData);
	}
	
	protected void parsePlatform(Dictionary<string, object> rawData) {
		if(rawData.ContainsKey("os")) {
			// as string yields null for a non-string value, where the paging class calls ToString
			// instead.
			this.platform = rawData["os"] as string;
			return;
		}
		this.platform = string.Empty;
	}
	
	protected void parseDevice(Dictionary<string, object> rawData) {
		if(rawData.ContainsKey("hardware")) {
			this.device = rawData["hardware"] as string;
			return;
		}
		this.device = string.Empty;
	}
	
}
