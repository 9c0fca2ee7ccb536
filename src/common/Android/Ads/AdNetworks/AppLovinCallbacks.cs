/*
 * Receives AppLovin event strings sent by name to this MonoBehaviour and turns them into typed C#
 * events. Every string is first raised unchanged on eventReceived. Known codes then map to load
 * results (true or false), display, hide, click, video and reward outcome events. A string
 * starting with REWARDINFOAPPROVED carries an amount and a currency separated by '|', which are
 * parsed and raised through onRewardInfoApproved.
 */
using System;
using System.Linq;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Logger;
using com.beltelor.LORVARELLib.Reactive;
using JetBrains.Annotations;
using UnityEngine;
using F = com.beltelor.LORVARELLib.Functional.F;

namespace com.beltelor.LORVARELGame.AdNetworks {
  public class AppLovinCallbacks : MonoBehaviour {
    public event Action<string> eventReceived;
    public event Action<bool> onInterstitialLoad, onRewardedLoad;
    public event Action onInterstitialDisplayed, onRewardedDisplayed, onAdClicked, onInterstitialHidden,
                        onRewardedHidden, onVideoBegan, onVideoStopped;

    public event Action onRewardApproved, onRewardRejected, onRewardTimeout, onUserClosedEarly;
    public event Action onBannerDisplayFailed;
    public event RewardInfoApproved onRewardInfoApproved;
    public delegate void RewardInfoApproved(int amount, string currency);

    /// <summary>
    /// Called by name through Unity messaging, which is why it is marked UsedImplicitly.
    /// </summary>
    [UsedImplicitly]
    void onAppLovinEventReceived(string evt) {
      eventReceived?.Invoke(evt);
      
      // Codes are compared exactly; an unknown code that lacks the reward info prefix is raised
      // only on eventReceived.
      if      (evt == "LOADEDINTER")          onInterstitialLoad?.Invoke(true);
      else if (evt == "LOADINTERFAILED")      onInterstitialLoad?.Invoke(false);
      else if (evt == "LOADEDREWARDED")       onRewardedLoad?.Invoke(true);
      else if (evt == "LOADREWARDEDFAILED")   onRewardedLoad?.Invoke(false);
      else if (evt == "DISPLAYEDINTER")       onInterstitialDisplayed?.Invoke();
      else if (evt == "DISPLAYEDREWARDED")    onRewardedDisplayed?.Invoke();
      else if (evt == "CLICKED")              onAdClicked?.Invoke();
      else if (evt == "HIDDENINTER")          onInterstitialHidden?.Invoke();
      else if (evt == "HIDDENREWARDED")       onRewardedHidden?.Invoke();
      else if (evt == "VIDEOBEGAN")           onVideoBegan?.Invoke();
      else if (evt == "VIDEOSTOPPED")         onVideoStopped?.Invoke();
      else if (evt == "REWARDAPPROVED")       onRewardApproved?.Invoke();
      else if (evt == "REWARDREJECTED")       onRewardRejected?.Invoke();
      else if (evt == "REWARDTIMEOUT")        onRewardTimeout?.Invoke();
      else if (evt == "USERCLOSEDEARLY")      onUserClosedEarly?.Invoke();
      else if (evt == "DISPLAYFAILED")        onBannerDisplayFailed?.Invoke();
      else {
        const string approvedPrefix = "REWARDINFOAPPROVED";
        if (evt.StartsWith(approvedPrefix)) {
          // For example, "REWARDINFOAPPROVED|10|coins" splits into three parts, giving amount 10
          // and currency "coins".
          var parts = evt.Split('|');
          var amountMaybe = parts[1].parseInt();
          // parseInt yields an Either; a Left means the amount was not an integer, so only a
          // warning is logged and no reward event is raised.
          if (!amountMaybe.isLeft) {
            var currency = parts[2];
            onRewardInfoApproved?.Invoke(amountMaybe.rightValue.get, currency);
          }
          else {
            Log.d.warn($"Can't parse amount from '{evt}': {amountMaybe}");
          }
        }
      }
    }
  }
}
