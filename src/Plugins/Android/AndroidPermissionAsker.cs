/*
 * Chooses one permission-asker implementation when the class is first used, based on the running
 * platform. Off Android it uses the no-op asker: its two ask calls return futures that have
 * already succeeded, and it reports any permission as granted. On Android it uses the real asker.
 */
using com.beltelor.LORVARELLib.Android;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Logger;
using UnityEngine;
using static com.beltelor.LORVARELLib.Functional.F;

namespace com.beltelor.LORVARELGame.Android {
  public static class AndroidPermissionAsker {
    /// <summary>
    /// Application.platform is read only once, so every caller shares this instance. In the Unity
    /// editor the platform is an editor value rather than Android, so the editor gets the no-op
    /// asker.
    /// </summary>
    public static readonly IAndroidPermissionAsker instance =
      Application.platform != RuntimePlatform.Android 
        ? (IAndroidPermissionAsker) new NoOpAndroidPermissionAsker() 
        : new AndroidPermissionAskerReal();
  }

  class NoOpAndroidPermissionAsker : IAndroidPermissionAsker {
    public Future<Unit> askForDangerousPermissions(string bundleIdentifier, AndroidPermissionAskerSettings settings) {
      // The log string is built only when debug logging is enabled. The method itself does no
      // other work.
      if (Log.d.isDebug()) Log.d.debug($"{nameof(NoOpAndroidPermissionAsker)}#{nameof(askForDangerousPermissions)}(" +
                                       $"{nameof(bundleIdentifier)}={bundleIdentifier}, " +
                                       $"{nameof(settings)}={settings}" +
                                        ")");
      return Future.successful(F.unit);
    }

    public Future<Unit> askForSubscriptionPermission(
      AndroidSubscriptionsPermissionAskerExplanation explanation
    ) => Future.successful(F.unit);

    /// <summary>
    /// Returning true lets callers go on as if every permission were granted.
    /// </summary>
    public bool checkForPermission(string permission) => true;
  }
}
