/*
 * Extends the interstitial listener events with one for video end.
 */
using System;

namespace com.beltelor.LORVARELGame.AdNetworks {
  public interface IAppNextRewardedVideoAdListener : IAppNextInterstitialAdListener {
    event Action onVideoEnded;
  }
}
