using UnityEngine;
using GoogleMobileAds.Api;
using System;

public class AdManager : MonoBehaviour
{
    void Start()
    {
        RequestBanner();
    }
    /// <summary>
    /// Runs once from Start, so each AdManager requests one top banner.
    /// </summary>
    private void RequestBanner()
    {
        String adUnitId = "YOUR_AD_UNIT_ID";

        // Create a 320x50 banner at the top of the screen.
        BannerView bannerView = new BannerView(adUnitId, AdSize.Banner, AdPosition.Top);
        // Create an empty ad request.
        AdRequest request = new AdRequest.Builder().Build();
        // Load the banner with the request.
        bannerView.LoadAd(request);
    }
}
