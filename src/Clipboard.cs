using UnityEngine;

public class Clipboard : MonoBehaviour
{
	public static void Push(string message)
	{
		// If target platfrom is android - make paste by Java
		#if UNITY_ANDROID
		
		AndroidJavaObject currentActivity = DeviceInfo.Android.GetUnityActivity();
		currentActivity.Call("runOnUiThread", new AndroidJavaRunnable(() => {
			AndroidJavaObject clipboard = currentActivity.Call<AndroidJavaObject>("getSystemService","clipboard");
			AndroidJavaClass clipData = new AndroidJavaClass("android.content.ClipData");
			AndroidJavaObject clip = clipData.CallStatic<AndroidJavaObject>("newPlainText", "text", message);
			clipboard.Call("setPrimaryClip", clip);
		}));
		
		#endif	
	}
}
