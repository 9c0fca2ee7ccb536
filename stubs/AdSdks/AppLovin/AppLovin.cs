// Stands in for the AppLovin Unity plugin (class AppLovin): it sends its events, as the plugin does, by
// name to the game object given to setAdListener ("onAppLovinEventReceived"), on later frames; zones
// fail to load when `fills` is off.
using System.Collections.Generic;
using System.Linq;
using AdSdks;
using UnityEngine;

public class AppLovin {
  /// Whether AppLovin has an ad for a zone; a test turns it off for "no fill".
  public static bool fills = true;

  /// What the game told the SDK ("true" / "false").
  public static string hasUserConsent { get; private set; }
  public static string isAgeRestrictedUser { get; private set; }
  public static string testAdsEnabled { get; private set; }

  static AppLovin plugin;

  public string sdkKey { get; private set; }
  bool initialized;
  string listenerName;
  readonly HashSet<string> interstitials = new HashSet<string>(), rewarded = new HashSet<string>();

  AppLovin() {}

  public static AppLovin getDefaultPlugin() => plugin ?? (plugin = new AppLovin());

  public static void SetHasUserConsent(string value) => hasUserConsent = value;
  public static void SetIsAgeRestrictedUser(string value) => isAgeRestrictedUser = value;
  public static void SetTestAdsEnabled(string value) => testAdsEnabled = value;

  public void setAdListener(string gameObjectName) => listenerName = gameObjectName;
  public void setSdkKey(string key) => sdkKey = key;
  public void initializeSdk() => initialized = true;

  void send(string evt) {
    var go = EngineHost.sceneObjects.FirstOrDefault(o => o && o.activeInHierarchy && o.name == listenerName);
    if (go) foreach (var b in go.GetComponents<MonoBehaviour>()) b.send("onAppLovinEventReceived", evt);
  }

  /// Loads an ad for the zone; nothing loads before initializeSdk.
  void load(HashSet<string> loaded, string zoneId, string success, string failure) => SdkFrames.later(() => {
    var got = initialized && fills;
    if (got) loaded.Add(zoneId);
    send(got ? success : failure);
  });

  /// Shows a loaded ad of the zone, sending `events` one a frame.
  void show(HashSet<string> loaded, string zoneId, params string[] events) {
    if (!loaded.Remove(zoneId)) return;
    SdkFrames.later(events.Select(e => (System.Action) (() => send(e))).ToArray());
  }

  public void preloadInterstitial(string zoneId) => load(interstitials, zoneId, "LOADEDINTER", "LOADINTERFAILED");
  public bool hasPreloadedInterstitial(string zoneId) => interstitials.Contains(zoneId);
  public void showInterstitialForZoneId(string zoneId) => show(interstitials, zoneId, "DISPLAYEDINTER", "HIDDENINTER");

  public void loadIncentInterstitial(string zoneId) => load(rewarded, zoneId, "LOADEDREWARDED", "LOADREWARDEDFAILED");
  public bool isIncentInterstitialReady(string zoneId) => rewarded.Contains(zoneId);
  /// The video is watched to the end: the reward is approved before it hides.
  public void showIncentInterstitialForZoneId(string zoneId) =>
    show(rewarded, zoneId, "DISPLAYEDREWARDED", "REWARDAPPROVED", "HIDDENREWARDED");
}
