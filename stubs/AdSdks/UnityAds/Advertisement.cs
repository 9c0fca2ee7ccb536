// Stands in for the Unity Ads SDK (UnityEngine.Advertisements): Initialize gets the SDK ready on a
// later frame; then each placement holds an ad (Ready), or none when `fills` is off (NoFill). A shown
// ad finishes (watched to the end) on the next frame and the placement holds a new ad the frame after.
// The metadata given (such as GDPR consent) is kept to be read back.
using System;
using System.Collections.Generic;
using AdSdks;

namespace UnityEngine.Advertisements {
  public enum PlacementState { Ready, NotAvailable, Disabled, Waiting, NoFill }

  public enum ShowResult { Failed, Skipped, Finished }

  public class ShowOptions {
    public Action<ShowResult> resultCallback { get; set; }
  }

  public class MetaData {
    public readonly string category;
    public readonly Dictionary<string, object> values = new Dictionary<string, object>();
    public MetaData(string category) { this.category = category; }
    public void Set(string key, object value) => values[key] = value;
  }

  public static class Advertisement {
    /// The metadata given to the SDK, by category.
    public static readonly Dictionary<string, MetaData> metaData = new Dictionary<string, MetaData>();
    public static void SetMetaData(MetaData data) => metaData[data.category] = data;

    /// Whether Unity Ads has an ad for a placement; a test turns it off for "no fill".
    public static bool fills = true;

    public static string gameId { get; private set; }
    static bool initializing, initialized;
    static readonly HashSet<string> showing = new HashSet<string>();

    public static void Initialize(string gameId) {
      if (initializing) return;
      Advertisement.gameId = gameId;
      initializing = true;
      SdkFrames.later(() => initialized = true);
    }

    public static PlacementState GetPlacementState(string placementId) =>
      !initializing ? PlacementState.NotAvailable
      : !initialized || showing.Contains(placementId) ? PlacementState.Waiting
      : fills ? PlacementState.Ready
      : PlacementState.NoFill;

    public static bool IsReady(string placementId) => GetPlacementState(placementId) == PlacementState.Ready;

    public static void Show(string placementId, ShowOptions options) {
      var callback = options?.resultCallback;
      if (!IsReady(placementId)) {
        SdkFrames.later(() => callback?.Invoke(ShowResult.Failed));
        return;
      }
      showing.Add(placementId);
      SdkFrames.later(() => callback?.Invoke(ShowResult.Finished), () => showing.Remove(placementId));
    }
  }
}
