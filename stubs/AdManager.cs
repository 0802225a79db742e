// Stand-in for the game's ad service: no ads are loaded or shown, and the closed callback runs at once.
using System;

public static class AdManager
{
    public static void LoadInterstitalAd()
    {
        Console.Error.WriteLine("[AdManager stand-in] interstitial ad load requested (no ads in the stand-in)");
    }

    public static void ShowInterstitialAd(Action closed)
    {
        Console.Error.WriteLine("[AdManager stand-in] no interstitial ad shown");
        if (closed != null) {
            closed();
        }
    }
}
