/*
 * Logs to the Unity console and, in a web player build, also to the browser console through
 * Application.ExternalCall.
 */
using UnityEngine;

public class Util {
	
	public static void Log (string message)
	{
		Debug.Log (message);
		if (Application.isWebPlayer) {
			JavascriptLog(message);
		}
	}

	public static void LogError (string message)
	{
		Debug.LogError (message);
		if (Application.isWebPlayer) {
			JavascriptLog (message);
		}
	}
	
	static void JavascriptLog (string msg)
	{
		Application.ExternalCall ("console.log", msg);
	}
	
}
