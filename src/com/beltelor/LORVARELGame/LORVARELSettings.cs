using com.beltelor.LORVARELLib.Configuration;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Logger.Reporting;

namespace com.beltelor.LORVARELGame {
  /// The game's settings, from the settings resource ("LORVARELSettings").
  public static class LORVARELSettings {
    /// <summary>
    /// Read once, when the class is first used; errorReportingData and serverUrl are computed again
    /// on each read. The DSN puts the Sentry key after the scheme, and a DSN that fails to parse
    /// gives none.
    /// </summary>
    public static readonly bool portrait = GeneratedBuildInfo.settings.getBool("portrait");

    /// Where errors are reported: the Sentry store of the settings' server, when the settings name a Sentry key.
    public static Option<LORVARELGame.ErrorReportingData> errorReportingData =>
      GeneratedBuildInfo.settings.optGet("sentryPublicKey", Config.stringParser).flatMap(key =>
        SentryAPI.DSN.parse($"{serverUrl.Replace("://", $"://{key}@")}/{GeneratedBuildInfo.settings.getString("sentryProject")}")
          .rightValue.map(dsn => new LORVARELGame.ErrorReportingData(
            new ErrorReporter.AppInfo(GeneratedBuildInfo.bundleIdentifier, LORVARELGame.appVersion ?? "", GeneratedBuildInfo.productShortName),
            dsn, true, _ => {}, _ => {}
          ))
      );

    /// The company's servers; the environment variable LORVAREL_SERVER_URL overrides the settings.
    public static string serverUrl =>
      System.Environment.GetEnvironmentVariable("LORVAREL_SERVER_URL") ?? GeneratedBuildInfo.settings.getString("serverUrl");
  }
}
