/*
 * A singleton holding one player-pref-backed set of strings, gaWhitelist, stored under a "_v3" key
 * for the name "GA".
 */
using System.Collections.Immutable;
using com.beltelor.LORVARELLib.Data;
using UnityEngine;

namespace com.beltelor.LORVARELGame.Analytics {
  public class LORVARELAnalyticsSettings {
    /// <summary>
    /// The two older keys for the name are deleted each time this runs, before the current key is
    /// bound.
    /// </summary>
    static PrefVal<ImmutableHashSet<string>> init(string name) {
      // Cleanup dead pref keys
      PlayerPrefs.DeleteKey($"LORVARELAnalyticsSettings_{name}_whitelist");
      PlayerPrefs.DeleteKey($"LORVARELAnalyticsSettings_{name}_whitelist_v2");

      return PrefVal.player.hashSet($"LORVARELAnalyticsSettings_{name}_whitelist_v3", SerializedRW.str);
    }

    public static readonly LORVARELAnalyticsSettings instance = new LORVARELAnalyticsSettings();
    /// <summary>
    /// This field initializer runs once, when the singleton is built.
    /// </summary>
    public readonly PrefVal<ImmutableHashSet<string>> gaWhitelist = init("GA");

    private LORVARELAnalyticsSettings() {}
  }
}
