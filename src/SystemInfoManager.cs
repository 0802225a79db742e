/*
 * Logs the device model, name, type and maximum texture size at start, and tells whether the
 * device model names Amazon.
 */
using UnityEngine;
using System.Text;

public class SystemInfoManager : MonoBehaviour {
	
	// Use this for initialization
	void Start () {
		var builder = new StringBuilder();
		builder.AppendLine("*********");
		builder.AppendLine(SystemInfo.deviceModel);
		builder.AppendLine(SystemInfo.deviceName);
		builder.AppendLine(SystemInfo.deviceType.ToString());
		builder.AppendLine(SystemInfo.maxTextureSize.ToString());
		Debug.Log (builder.ToString());
	
		Debug.Log ("IsKindle: " + IsKindle ());
	}
	
	public static bool IsKindle()
	{
		// Case-sensitive match anywhere in the model string.
		return SystemInfo.deviceModel.IndexOf("Amazon") != - 1;
	}
}
