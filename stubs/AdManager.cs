// Stand-in for the game's ad service: it shows no ad.
using System;
using UnityEngine;

public static class AdManager
{
	public static void LoadInterstitalAd()
	{
		Debug.Log("Ad: interstitial loaded");
	}

	public static void ShowInterstitialAd(Action closed)
	{
		Debug.Log("Ad: interstitial shown and closed");
		closed();
	}
}
