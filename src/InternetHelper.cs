/*
 * Checks for working internet access by fetching a fixed URL and looking for "OK" in the reply,
 * with an immediate offline answer on GPRS without Wi-Fi. Any exception or timeout, or a status
 * outside 200 to 298, yields false.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using UnityEngine;


public class InternetHelper : MonoBehaviour
{

	[DllImport("__Internal")]
	private static extern bool _Available(string url);


	private static readonly string url = "http://ping.example/ping.php";

	/// <summary> 
	/// Determines whether true net access exists (not just a network connection)
	/// </summary> 
	public static bool Available()
	{
		// On GPRS without Wi-Fi, reports offline without sending a request.
		if (DeviceInfo.NetworkType == (int)DeviceInfo.NETWORK_TYPE.GPRS && !DeviceInfo.isWiFiConnected) 
		{
			return false;
		}

		string result = string.Empty;

		HttpWebRequest hwrPing = (HttpWebRequest)HttpWebRequest.Create(url);
		// Timeout is in milliseconds, so the request gives up after five seconds.
		hwrPing.Timeout = 5000;

		try
		{
			using (HttpWebResponse hwrPong = (HttpWebResponse)hwrPing.GetResponse())
			{
				var isSuccess = (int)hwrPong.StatusCode < 299 && (int)hwrPong.StatusCode >= 200;

				if (isSuccess)
				{
					using (StreamReader swrPong = new StreamReader(hwrPong.GetResponseStream()))
					{
						char[] buff = new char[80];

						// At most 80 characters are read; slots left unfilled stay '\0' and are
						// still appended, which does not affect the Contains check.
						swrPong.Read(buff, 0, buff.Length);

						foreach (char t in buff)
						{
							result += t;
						}

						if (result.Contains("OK"))
							return true;
						else
							return false;
					}
				}
				else
				{
					return false;
				}
			}
		}
		catch
		{
			return false;
		}
	}

}
