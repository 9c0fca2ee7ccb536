/*
 * Android permission contract: two asks that each complete a Future of Unit, and a synchronous
 * check for one named permission.
 */
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Functional;
using UnityEngine;
using UnityEngine.Android;

namespace com.beltelor.LORVARELGame.Android {
  public interface IAndroidPermissionAsker {
    Future<Unit> askForDangerousPermissions(string bundleIdentifier, AndroidPermissionAskerSettings settings);
    bool checkForPermission(string permission);
    Future<Unit> askForSubscriptionPermission(AndroidSubscriptionsPermissionAskerExplanation explanations);
  }
}
