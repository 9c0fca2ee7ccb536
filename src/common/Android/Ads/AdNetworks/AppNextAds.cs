/*
 * Wraps AppNext's Java ad adapter: the listener classes receive Java callbacks by method name and
 * raise matching C# events, and the ad classes build the Java objects with those listeners. The
 * rewarded video combines its listener's video-ended and closed events into a single watched
 * result.
 */
using System;
using com.beltelor.LORVARELLib.Android;
using com.beltelor.LORVARELLib.Android.Ads;
using UnityEngine;

namespace com.beltelor.LORVARELGame.AdNetworks {
  /// The Java adapter's interstitial listener: Java calls the method named like the event.
  public class AppNextInterstitialAdListener : BaseAdListener, IAppNextInterstitialAdListener {
    public event Action onAdClicked, onAdClosed, onAdOpened, onNoAds;
    public event Act<string> onAdError, onAdLoaded;

    public AppNextInterstitialAdListener() : this("AppNextInterstitialAdListener") {}
    /// <summary>
    /// The Java interface name is joined to AppNextAdNet.PACKAGE, so the rewarded subclass can
    /// reuse this dispatch with its own interface.
    /// </summary>
    protected AppNextInterstitialAdListener(string javaInterface) : base($"{AppNextAdNet.PACKAGE}.{javaInterface}") {}

    /// <summary>
    /// Java method names must match the event names exactly, since nameof is the key; renaming an
    /// event stops its callback from being handled.
    /// </summary>
    public override AndroidJavaObject Invoke(string methodName, object[] args) {
      switch (methodName) {
        case nameof(onAdClicked): invoke(() => onAdClicked); break;
        case nameof(onAdClosed): invoke(() => onAdClosed); break;
        case nameof(onAdOpened): invoke(() => onAdOpened); break;
        case nameof(onNoAds): invoke(() => onNoAds); break;
        // Error and loaded callbacks carry one string argument, cast from args[0].
        case nameof(onAdError): invoke(() => onAdError, (string) args[0]); break;
        case nameof(onAdLoaded): invoke(() => onAdLoaded, (string) args[0]); break;
        // Names not listed go to the base listener.
        default: return base.Invoke(methodName, args);
      }
      return null;
    }
  }

  public class AppNextRewardedVideoAdListener : AppNextInterstitialAdListener, IAppNextRewardedVideoAdListener {
    public event Action onVideoEnded;

    public AppNextRewardedVideoAdListener() : base("AppNextRewardedVideoAdListener") {}

    public override AndroidJavaObject Invoke(string methodName, object[] args) {
      // Only onVideoEnded is handled here; every other name falls through to the interstitial
      // dispatch.
      if (methodName != nameof(onVideoEnded)) return base.Invoke(methodName, args);
      invoke(() => onVideoEnded);
      return null;
    }
  }

  public class AppNextRewardedVideo : AppNextAd, IStandardRewarded {
    public event Action<bool> adWatched;
    /// <summary>
    /// Set when the video plays to its end and read when the ad closes.
    /// </summary>
    bool videoEnded;

    public AppNextRewardedVideo(
      string adId, IAppNextRewardedVideoAdListener adListener, Action afterShow = null
    ) : base(new AndroidJavaClass($"{AppNextAdNet.PACKAGE}.AppNextRewardedVideo").csjo("create", adId, adListener), afterShow) {
      adListener.onVideoEnded += () => videoEnded = true;
      // Example: the video ends and then the ad closes, so adWatched gets true; a close without an
      // end gives false. The flag is reset afterwards, so the next show starts from false.
      adListener.onAdClosed += () => {
        adWatched?.Invoke(videoEnded);
        videoEnded = false;
      };
    }
  }

  public class AppnextBannerListener : BaseAdListener {
    public event Action onLoaded, onClick, onImpression;
    public event Act<string> onError;

    public AppnextBannerListener() : base($"{AppNextAdNet.PACKAGE}.AppnextBannerListener") {}

    /// <summary>
    /// Same name-based dispatch as the interstitial listener, for the banner's four callbacks.
    /// </summary>
    public override AndroidJavaObject Invoke(string methodName, object[] args) {
      switch (methodName) {
        case nameof(onLoaded): invoke(() => onLoaded); break;
        case nameof(onClick): invoke(() => onClick); break;
        case nameof(onImpression): invoke(() => onImpression); break;
        case nameof(onError): invoke(() => onError, (string) args[0]); break;
        default: return base.Invoke(methodName, args);
      }
      return null;
    }
  }

  public class AppnextBanner : StandardBanner {
    /// <summary>
    /// The Java banner is built from its position flag, its banner id and the listener.
    /// </summary>
    public AppnextBanner(bool isTopBanner, string bannerId, AppnextBannerListener listener)
      : base(Droid.javaObject($"{AppNextAdNet.PACKAGE}.AppnextBanner", isTopBanner, bannerId, listener)) {}
  }
}
