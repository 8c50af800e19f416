// Stand-in for the ad service (GoogleMobileAds): no ad is fetched or drawn. A banner is only shown
// or hidden; an interstitial loads at once and, when shown, is closed again, raising AdClosed.
using System;
using System.Collections.Generic;

namespace GoogleMobileAds.Api
{
    public class AdSize
    {
        public static readonly AdSize Banner = new AdSize();
    }

    public enum AdPosition { Top, Bottom }

    public class AdRequest
    {
        public class Builder
        {
            public AdRequest Build() { return new AdRequest(); }
        }
    }

    public class BannerView
    {
        /// <summary>Host: every banner made, newest last.</summary>
        public static readonly List<BannerView> All = new List<BannerView>();
        public bool IsLoaded { get; private set; }
        public bool IsShown { get; private set; }

        public BannerView(string adUnitId, AdSize size, AdPosition position) { All.Add(this); }

        public void LoadAd(AdRequest request) { IsLoaded = true; IsShown = true; }
        public void Show() { IsShown = true; }
        public void Hide() { IsShown = false; }
    }

    public class InterstitialAd
    {
        /// <summary>Host: every interstitial made, newest last.</summary>
        public static readonly List<InterstitialAd> All = new List<InterstitialAd>();
        bool loaded;
        public int TimesShown { get; private set; }
        public event EventHandler<EventArgs> AdClosed;

        public InterstitialAd(string adUnitId) { All.Add(this); }

        public void LoadAd(AdRequest request) { loaded = true; }
        public bool IsLoaded() { return loaded; }

        public void Show()
        {
            if (!loaded) return;
            loaded = false;
            TimesShown++;
            if (AdClosed != null) AdClosed(this, EventArgs.Empty);
        }
    }
}
