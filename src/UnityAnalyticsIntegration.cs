/*
 * Starts the Unity Analytics SDK with this component's appId when Start runs.
 */
using UnityEngine;
using UnityEngine.Cloud.Analytics;
using Rummy500;

public class UnityAnalyticsIntegration: MonoBehaviour {
	public string appId;
	public string debugAppId;
	
	// Use this for initialization
	void Start () {
		UnityAnalytics.StartSDK(appId);
	}
}
