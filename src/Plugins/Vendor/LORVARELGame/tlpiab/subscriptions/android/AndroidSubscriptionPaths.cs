using System.IO;
using com.beltelor.LORVARELGame.Purchases;
using com.beltelor.LORVARELLib.Filesystem;
using UnityEngine;

namespace com.beltelor.LORVARELGame.tlpiab.subscriptions.android {
  /// Where the subscription files are kept: the purchase tokens not yet checked, and the last valid subscription.
  static class AndroidSubscriptionPaths {
    static PathStr dir { get {
      var path = PathStr.a(Application.persistentDataPath) / "subscriptions";
      Directory.CreateDirectory((string) path);
      return path;
    } }

    public static PathStr subscriptionDataPath(string uniqueId) => dir / $"{uniqueId}.subscription";
    public static PathStr tokenFilePath(SubscriptionIAP iap) => dir / $"{iap.uniqueId}.token";
  }
}
