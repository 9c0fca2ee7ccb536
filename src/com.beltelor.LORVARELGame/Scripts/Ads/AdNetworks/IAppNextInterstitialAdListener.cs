/*
 * Events an interstitial listener raises; errors and loads carry a string, the others carry no
 * arguments.
 */
using System;

namespace com.beltelor.LORVARELGame.AdNetworks {
  public interface IAppNextInterstitialAdListener {
    event Action onAdClicked;
    event Action onAdClosed;
    event Action onAdOpened;
    event Action onNoAds;
    event Act<string> onAdError;
    event Act<string> onAdLoaded;
  }
}
