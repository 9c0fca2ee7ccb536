// Stands in for the Kidoz Unity SDK (KidozSDK.Kidoz), in the company's copy whose calls answer a status
// (0: done): init, the panel (the SDK's own button), banner, interstitial and rewarded video report
// through its events on later frames; loads find no offers when `fills` is off.
using System;
using AdSdks;

namespace KidozSDK {
  public static class Kidoz {
    public enum PANEL_TYPE { PANEL_TOP, PANEL_BOTTOM }
    public enum HANDLE_POSITION { HANDLE_POSITION_START, HANDLE_POSITION_CENTER, HANDLE_POSITION_END }
    public enum BANNER_POSITION { TOP, BOTTOM }

    /// Whether Kidoz has offers for a load; a test turns it off for "no fill".
    public static bool fills = true;

    // Some events report what the stand-in never meets (errors, the video player): callers only subscribe.
#pragma warning disable CS0067
    public static event Action<string>
      initSuccess, initError,
      panelExpand, panelCollapse, panelReady,
      bannerReady, bannerClose, bannerError, bannerContentLoaded, bannerContentLoadFailed,
      interstitialOpen, interstitialReady, interstitialClose, interstitialOnLoadFail, interstitialOnNoOffers,
      playerOpen, playerClose,
      rewardedReady, onRewardedDone, onRewardedVideoStarted, rewardedClose, rewardedOnLoadFail, rewardedOnNoOffers;
#pragma warning restore CS0067

    public static bool bannerVisible { get; private set; }
    public static bool panelVisible { get; private set; }
    static bool panelAdded, bannerLoaded, interstitialLoaded, rewardedLoaded;

    static void raise(Action<string> evt, string value = "") => evt?.Invoke(value);

    public static void lorvarelPanelTypeModified() {}

    public static void init(string publisherID, string securityToken) => SdkFrames.later(() => raise(initSuccess));

    public static int addPanelToView(PANEL_TYPE panelType, HANDLE_POSITION handlePosition) {
      panelAdded = true;
      panelVisible = true;
      SdkFrames.later(() => raise(panelReady));
      return 0;
    }

    public static int changePanelVisibility(bool visible) {
      if (!panelAdded) return 1;
      panelVisible = visible;
      return 0;
    }

    public static void expandPanelView() { if (panelAdded) raise(panelExpand); }
    public static void collapsePanelView() { if (panelAdded) raise(panelCollapse); }

    public static int loadBanner(bool autoShow, BANNER_POSITION position) {
      SdkFrames.later(() => {
        bannerLoaded = fills;
        if (!fills) { raise(bannerError, "No offers"); return; }
        raise(bannerReady);
        if (autoShow) showBanner();
      });
      return 0;
    }

    public static void showBanner() { if (bannerLoaded) bannerVisible = true; }
    public static void hideBanner() => bannerVisible = false;

    public static int generateInterstitial() {
      SdkFrames.later(() => {
        interstitialLoaded = fills;
        raise(fills ? interstitialReady : interstitialOnNoOffers);
      });
      return 0;
    }

    public static bool getIsInterstitialLoaded() => interstitialLoaded;

    /// Shows the loaded interstitial: it opens next frame and the player closes it the frame after.
    public static int showInterstitial() {
      if (!interstitialLoaded) return 1;
      interstitialLoaded = false;
      SdkFrames.later(() => raise(interstitialOpen), () => raise(interstitialClose));
      return 0;
    }

    public static int generateRewarded() {
      SdkFrames.later(() => {
        rewardedLoaded = fills;
        raise(fills ? rewardedReady : rewardedOnNoOffers);
      });
      return 0;
    }

    public static bool getIsRewardedLoaded() => rewardedLoaded;

    /// Shows the loaded video: it starts, is watched to the end and closed, a frame each.
    public static int showRewarded() {
      if (!rewardedLoaded) return 1;
      rewardedLoaded = false;
      SdkFrames.later(() => raise(onRewardedVideoStarted), () => raise(onRewardedDone), () => raise(rewardedClose));
      return 0;
    }
  }
}
