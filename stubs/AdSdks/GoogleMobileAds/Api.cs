// Stands in for the Google Mobile Ads (AdMob) Unity plugin's API, GoogleMobileAds.Api, with the company's
// changes (LoadAd taking isDesignedForFamilies): a request loads on a later frame, or fails when
// `AdRequest.fills` is off; a shown ad opens, rewards (rewarded video) and closes on the frames after.
using System;
using System.Collections.Generic;
using AdSdks;
using GoogleMobileAds.Common;

namespace GoogleMobileAds.Api {
  public class AdRequest {
    /// Whether the ad server has an ad for a request; a test turns it off for "no fill".
    public static bool fills = true;

    public readonly Dictionary<string, string> Extras;
    public readonly List<string> TestDevices;
    public readonly bool? TagForChildDirectedTreatment;

    AdRequest(Builder b) {
      Extras = new Dictionary<string, string>(b.extras);
      TestDevices = new List<string>(b.testDevices);
      TagForChildDirectedTreatment = b.childDirected;
    }

    public class Builder {
      internal readonly Dictionary<string, string> extras = new Dictionary<string, string>();
      internal readonly List<string> testDevices = new List<string>();
      internal bool? childDirected;

      public Builder AddExtra(string key, string value) { extras[key] = value; return this; }
      public Builder AddTestDevice(string deviceId) { testDevices.Add(deviceId); return this; }
      public Builder TagForChildDirectedTreatment(bool value) { childDirected = value; return this; }
      public AdRequest Build() => new AdRequest(this);
    }
  }

  public class AdFailedToLoadEventArgs : EventArgs {
    public string Message;
  }

  public class Reward : EventArgs {
    public string Type;
  }

  public enum AdPosition { Top, Bottom }

  public class AdSize {
    public readonly int Width, Height;
    AdSize(int width, int height) { Width = width; Height = height; }

    public static readonly AdSize Banner = new AdSize(320, 50);
    public static readonly AdSize IABBanner = new AdSize(468, 60);
    public static readonly AdSize Leaderboard = new AdSize(728, 90);
    public static readonly AdSize MediumRectangle = new AdSize(300, 250);
    /// Full screen width: -1, as the plugin has it.
    public static readonly AdSize SmartBanner = new AdSize(-1, 50);

    public override string ToString() => $"AdSize({Width}x{Height})";
  }

  public class BannerView : AdClient {
    /// A banner shows when it has loaded, until hidden.
    public bool visible { get; private set; } = true;

    public BannerView(string adUnitId, AdSize adSize, AdPosition position) {}

    public void LoadAd(AdRequest request, bool isDesignedForFamilies) => load();
    public void Show() => visible = true;
    public void Hide() => visible = false;

    public static void LORVARELChanges() {}
    public static void LORVARELChangesDesignedForFamilies() {}
  }

  public class InterstitialAd : AdClient {
    public InterstitialAd(string adUnitId) {}

    public void LoadAd(AdRequest request, bool isDesignedForFamilies) => load();

    /// Shows a loaded ad: it opens next frame and the player closes it the frame after.
    public void Show() {
      if (!IsLoaded()) return;
      loaded = false;
      later(opening, closed);
    }

    public static void LORVARELChanges() {}
    public static void LORVARELChangesDesignedForFamilies() {}
  }

  public class RewardBasedVideoAd : AdClient {
    public static readonly RewardBasedVideoAd Instance = new RewardBasedVideoAd();
    public event EventHandler<Reward> OnAdRewarded;

    RewardBasedVideoAd() {}

    public void LoadAd(AdRequest request, string adUnitId, bool isDesignedForFamilies) => load();

    /// Shows a loaded video: it opens, is watched to the end (rewarded) and closed, a frame each.
    public void Show() {
      if (!IsLoaded()) return;
      loaded = false;
      later(opening, () => OnAdRewarded?.Invoke(this, new Reward { Type = "reward" }), closed);
    }

    public static void LORVARELChanges() {}
    public static void LORVARELChangesDesignedForFamilies() {}
  }
}

namespace GoogleMobileAds.Common {
  using GoogleMobileAds.Api;

  /// What the ad formats share: their events, and loading.
  public abstract class AdClient {
    // OnAdLeavingApplication is for a click on the ad, which no player makes here.
#pragma warning disable CS0067
    public event EventHandler<EventArgs> OnAdLoaded, OnAdOpening, OnAdClosed, OnAdLeavingApplication;
#pragma warning restore CS0067
    public event EventHandler<AdFailedToLoadEventArgs> OnAdFailedToLoad;
    protected bool loaded;
    bool destroyed;

    public bool IsLoaded() => loaded;
    public void Destroy() => destroyed = true;

    protected void load() => later(() => {
      if (AdRequest.fills) {
        loaded = true;
        OnAdLoaded?.Invoke(this, EventArgs.Empty);
      }
      else OnAdFailedToLoad?.Invoke(this, new AdFailedToLoadEventArgs { Message = "No fill" });
    });

    /// Runs `steps` on the next frames, unless the ad is destroyed by then.
    protected void later(params Action[] steps) =>
      SdkFrames.later(Array.ConvertAll(steps, step => (Action) (() => { if (!destroyed) step(); })));

    protected void opening() => OnAdOpening?.Invoke(this, EventArgs.Empty);
    protected void closed() => OnAdClosed?.Invoke(this, EventArgs.Empty);
  }
}
