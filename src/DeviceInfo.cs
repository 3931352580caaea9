using UnityEngine;

public class DeviceInfo : MonoBehaviour
{
	
	
	public class Android
	{
		public static AndroidJavaClass GetUnityPlayer()
		{
			return new AndroidJavaClass("com.unity3d.player.UnityPlayer");
		}
		
		public static AndroidJavaObject GetUnityActivity()
		{
			return GetUnityPlayer().GetStatic<AndroidJavaObject>("currentActivity");
		}
	}
	
	public enum NETWORK_TYPE
	{
	    GPRS = 1,
	    EDGE = 2,
	    UMTS = 3,
	    HSDPA = 8,
	    HSUPA = 9,
	    HSPA = 10
	}
	
	static AndroidJavaClass javaClass;
	
	public static void Init()
	{
		if(javaClass != null)
			return;
		
		GameObject go = new GameObject("DeviceInfo");
		go.AddComponent<DeviceInfo>();
		
		javaClass = new AndroidJavaClass("com.GarmeRel.deviceinfo.Main");
	}
	
	public static string usedRamMemory
	{
		get 
		{ 
			return javaClass.CallStatic<string>("UsedRamMemory");
		}
	}
	
	
	public static int SDKVersion
	{
		get
		{
			return javaClass.CallStatic<int>("APIVersion");
		}
	}
	
	public static string bundleVersion
	{
		get
		{
			return javaClass.CallStatic<string>("GetBundleVersion", Android.GetUnityActivity());
		}
		private set {}
	}
	
	public static string systemVersion
	{
		get
		{
#if UNITY_IPHONE
			return UnityEngine.iOS.Device.systemVersion;
#else
			return string.Empty;
#endif
		}
	}
	
	public static string platform
	{
		get
		{
			string result = string.Empty;
#if UNITY_IPHONE
			result = "ios";
#else
			result = "and";
#endif		
			return result;
		}
	}
	
	public static int NetworkType
	{
		get
		{
#if UNITY_ANDROID
			return javaClass.CallStatic<int>("NetworkType", Android.GetUnityActivity());
#else
			return 0;
#endif
		}
	}
	
	public static bool isWiFiConnected
	{
		get
		{
			return javaClass.CallStatic<bool>("isWifiConnected", Android.GetUnityActivity());
		}
	}
}
