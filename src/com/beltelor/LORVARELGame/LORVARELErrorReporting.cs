/*
 * Registers a default error reporter for each entry in LORVARELSettings.errorReportingData; the
 * work happens in the static constructor, which the empty init call triggers. For each entry it
 * builds the user data from the analytics client id and segment, and tags that add the game
 * variant to the entry's own tags. It then chooses the sender: inside the Unity editor it uses
 * createLogOnError, and otherwise the Android Sentry API when present, falling back to the REST
 * sender. Each reporter is registered with a tracker that never disposes it.
 */
using System.Collections.Generic;
using com.beltelor.LORVARELGame.Vendor.SentryAndroid;
using com.beltelor.LORVARELLib.dispose;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Logger;
using com.beltelor.LORVARELLib.Logger.Reporting;

namespace com.beltelor.LORVARELGame {
  public static class LORVARELErrorReporting {
    // Please don't remove this method, it triggers static constructor.
    public static void init() { }

    static LORVARELErrorReporting() {
      // When the list is empty nothing is registered; with several entries, registerDefault is
      // called once per entry.
      foreach (var eData in LORVARELSettings.errorReportingData) {
        var ui = new SentryAPI.UserInterface(
          new These<SentryAPI.UserInterface.Id, SentryAPI.UserInterface.IpAddress>(
            new SentryAPI.UserInterface.Id(LORVARELGameAnalytics.clientId.value)),
          default(Option<string>),
          default(Option<string>),
          new Dictionary<string, string> {
            { "LORVARELGameSegment", LORVARELGameAnalytics.segment.value.ToString() }
          }
        );

        var extraData = new SentryAPI.ExtraData(
          addTags: addTag => {
            eData.addTags(addTag);
            // When the build has no variant name, the tag value falls back to the literal
            // "empty_string".
            addTag("GameVariant", GeneratedBuildInfo.gameVariantName.getOrElse("empty_string"));
          },
          addExtras: addExtra => eData.addExtras(addExtra)
        );

        var sendData = new SentryAPI.SendOnErrorData(
          appInfo: eData.appInfo,
          extraData: extraData,
          userInterface: ui.some(),
          staticTags: SentryAPI.staticTags(eData.appInfo),
          staticExtras: SentryAPI.staticExtras
        );

        ErrorReporter.OnError onError;
        if (UnityEngine.Application.isEditor) {
          onError = SentryAPI.createLogOnError(
            sendData: sendData,
            sentryDsn: eData.sentryDsn
          );
        }
        else {
          // The first function runs when SentryAndroidAPI.instance is empty and builds the REST
          // sender from the DSN's URL and keys; otherwise the Android instance builds the handler
          // from the same sendData.
          onError = SentryAndroidAPI.instance.fold(
            () => SentryRESTAPI.createSendOnError(
              sendData: sendData,
              reportingUrl: eData.sentryDsn.reportingUrl,
              keys: eData.sentryDsn.keys,
              onlySendUniqueErrors: eData.onlySendUniqueErrors
            ),
            _ => _.createOnError(sendData)
          );
        }

        // Log.Level.WARN is passed as the level argument for this registration.
        ErrorReporter.registerDefault(onError, NeverDisposeDisposableTracker.instance, Log.Level.WARN);
        if (Log.d.isDebug()) Log.d.debug("Registered sentry error reporter");
      }
    }
  }
}
