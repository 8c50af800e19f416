/*
 * Manages one banner ad and one interstitial ad through static fields, so every copy of this
 * component shares the same ads. The first Start that runs with a banner id creates the banner,
 * loads it hidden, and also creates the interstitial. Later Starts return early once a banner
 * exists. ShowBanner, HideBanner and ShowInterstitial only act on ads that exist, and a closed
 * interstitial loads a fresh one for the next call.
 */
using UnityEngine;
using GoogleMobileAds;
using GoogleMobileAds.Api;
using System;

public class AdmobHandler : MonoBehaviour
{
    public string bannerId;
    public string interstitialId;
	
    private static BannerView bannerView = null;
    private static InterstitialAd interstitial;

	// Use this for initialization
	void Start()
	{
        // Because the fields are static, this guard stops a second handler from creating duplicate
        // ads; it also skips the interstitial setup.
        if (bannerView != null)
            return;

        if (!string.IsNullOrEmpty(bannerId))
        {
            bannerView = new BannerView(bannerId, AdSize.Banner, AdPosition.Top);
            AdRequest request = new AdRequest.Builder().Build();
            bannerView.LoadAd(request);
            // The banner stays hidden until ShowBanner is called, so loading it here does not put
            // it on screen.
            bannerView.Hide();
        }

        if (!string.IsNullOrEmpty(interstitialId))
        {
            interstitial = new InterstitialAd(interstitialId);
            interstitial.AdClosed += InterstitialAd_OnAdClosed;
            interstitial.LoadAd(new AdRequest.Builder().Build());
        }
	}

    private static void InterstitialAd_OnAdClosed(object sender, EventArgs args)
    {
        // Starts loading the next ad as soon as one is closed, so a later ShowInterstitial call
        // has a loaded ad to show.
        interstitial.LoadAd(new AdRequest.Builder().Build());
    }

    public static void ShowBanner()
    {
        if (bannerView != null)
        {
            bannerView.Show();
        }
    }

    public static void HideBanner()
    {
        if (bannerView != null)
        {
            bannerView.Hide();
        }
    }

    public static void ShowInterstitial()
    {
        // Does nothing while an ad is still loading or was never created; the call is not queued.
        if (interstitial != null && interstitial.IsLoaded())
        {
            interstitial.Show();
        }
    }
}
