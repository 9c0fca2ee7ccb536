/*
 * Gathers the permissions in the app's package info whose base protection level is dangerous,
 * through PackageManager calls over JNI, and keeps those not yet granted. If the settings give
 * explanation content, an alert dialog is shown first and the request follows its dismissal;
 * otherwise the request goes out at once. Both paths end in one request for all the permissions,
 * whose future completes once each has been answered; the subscription path does the same for a
 * single permission.
 */
using System.Collections.Generic;
using System.Linq;
using com.beltelor.LORVARELLib.Android;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Logger;
using UnityEngine;
using UnityEngine.Android;

namespace com.beltelor.LORVARELGame.Android {
  /// Asks the player for the app's dangerous permissions that are not granted yet, explaining them first.
  class AndroidPermissionAskerReal : IAndroidPermissionAsker {
    /// <summary>
    /// GET_PERMISSIONS is passed as the getPackageInfo flag; PROTECTION_MASK_BASE keeps only the
    /// base bits of protectionLevel to compare with PROTECTION_DANGEROUS.
    /// </summary>
    const int GET_PERMISSIONS = 0x1000, PROTECTION_DANGEROUS = 1, PROTECTION_MASK_BASE = 0xf;

    public Future<Unit> askForDangerousPermissions(string bundleIdentifier, AndroidPermissionAskerSettings settings) {
      // ToArray runs the lazy query once, so the JNI calls aren't repeated for logging, the count
      // and the request.
      var notGranted = dangerousPermissions(bundleIdentifier).Where(p => !checkForPermission(p)).ToArray();
      if (Log.d.isDebug()) Log.d.debug($"{nameof(AndroidPermissionAskerReal)}: not granted: {string.Join(", ", notGranted)}");
      // Nothing to ask: complete at once, with no dialog.
      if (notGranted.Length == 0) return Future.successful(F.unit);
      var explanations = settings.explanations;
      return explanations.dialogContent(settings, notGranted).fold(
        () => request(notGranted),
        content => showDialog(explanations.dialogTitle, content, explanations.dialogOkButtonText)
          .flatMap(_ => request(notGranted))
      );
    }

    public bool checkForPermission(string permission) => Permission.HasUserAuthorizedPermission(permission);

    public Future<Unit> askForSubscriptionPermission(AndroidSubscriptionsPermissionAskerExplanation explanation) {
      var permission = explanation.permission.permissionName;
      if (checkForPermission(permission)) return Future.successful(F.unit);
      return showDialog(explanation.dialogTitle, explanation.dialogContent, explanation.dialogOkButtonText)
        .flatMap(_ => request(new[] { permission }));
    }

    /// The permissions the app's manifest asks for whose protection level is dangerous.
    static IEnumerable<string> dangerousPermissions(string bundleIdentifier) {
      var packageManager = AndroidActivity.appContext.java.Call<AndroidJavaObject>("getPackageManager");
      var requested = packageManager.Call<AndroidJavaObject>("getPackageInfo", bundleIdentifier, GET_PERMISSIONS)
        .Get<string[]>("requestedPermissions") ?? new string[0];
      return requested.Where(p =>
        (packageManager.Call<AndroidJavaObject>("getPermissionInfo", p, 0).Get<int>("protectionLevel")
          & PROTECTION_MASK_BASE) == PROTECTION_DANGEROUS
      );
    }

    /// Completes once the player has answered every permission.
    static Future<Unit> request(string[] permissions) => Future<Unit>.async(promise => {
      // Each answer, granted or denied, counts down; the third of three completes the future.
      var left = permissions.Length;
      var callbacks = new PermissionCallbacks();
      void answered(string _) { if (--left == 0) promise.complete(F.unit); }
      callbacks.PermissionGranted += answered;
      callbacks.PermissionDenied += answered;
      callbacks.PermissionDeniedAndDontAskAgain += answered;
      Permission.RequestUserPermissions(permissions, callbacks);
    });

    /// An Android alert dialog with one button; completes when the player dismisses it.
    static Future<Unit> showDialog(string title, string content, string okButtonText) => Future<Unit>.async(promise => {
      var listener = new DismissListener(promise);
      // The dialog is built on the UI thread; the positive button has no listener of its own, so
      // it only dismisses, which fires DismissListener.
      AndroidActivity.runOnUI(() =>
        new AndroidJavaObject("android.app.AlertDialog$Builder", AndroidActivity.current.java)
          .Call<AndroidJavaObject>("setTitle", title)
          .Call<AndroidJavaObject>("setMessage", content)
          .Call<AndroidJavaObject>("setPositiveButton", okButtonText, null)
          .Call<AndroidJavaObject>("setOnDismissListener", listener)
          .Call<AndroidJavaObject>("show")
      );
    });

    class DismissListener : JavaListenerProxy {
      readonly Promise<Unit> promise;
      public DismissListener(Promise<Unit> promise) : base("android.content.DialogInterface$OnDismissListener") {
        this.promise = promise;
      }
      /// <summary>
      /// tryComplete, so a repeated dismiss leaves the future as it is.
      /// </summary>
      void onDismiss(AndroidJavaObject dialog) => promise.tryComplete(F.unit);
    }
  }
}
