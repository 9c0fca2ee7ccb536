/*
 * Builds the full analytics pipeline from LORVARELAnalyticsDependencies and forwards every event
 * to the resulting fan-out. GA passes through an optional keep-alive wrapper and then a whitelist
 * built from the settings, and Crunchy gets the same optional keep-alive. Firebase, Flurry and
 * Facebook reporters exist only when their clients are supplied. When useKeepAlive holds a period,
 * GA and Crunchy each get their own keep-alive timer with that period, and both timers share one
 * time context.
 */
using com.beltelor.GoogleAnalytics;
using com.beltelor.LORVARELGame.FacebookCore;
using com.beltelor.LORVARELGame.FlurryAnalytics.com.flurry.android;
using com.beltelor.LORVARELLib.Android.Bindings.com.google.firebase.analytics;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Logger;
using JetBrains.Annotations;

namespace com.beltelor.LORVARELGame.Analytics {
  public class LORVARELAnalyticsStack : LORVARELAnalytics {
    readonly LORVARELAnalyticsFanOut fanOut;

    public LORVARELAnalyticsStack(
      LORVARELAnalyticsDependencies deps, ILog log, 
      Option<Duration> useKeepAlive, Option<FacebookAnalytics> fbAnalytics,
      ITimeContext timeContext = null
    ) {
      // Defaulted once here so both keep-alive wrappers run on the same time context.
      timeContext = timeContext.orDefault();

      // GA sometimes takes a while to start sending events.
      // Here we're using user's only "refreshes" as keep alive for GA
      // to make sure that we won't miss any events.

      var gaReporter = new LORVARELAnalyticsGAReporter(deps.gaClient);

      // The whitelist is the outer stage, so the keep-alive wrapper and its timer reset only see
      // what the whitelist forwards.
      var whitelistedGa = LORVARELAnalyticsWhitelist.a(
        useKeepAlive.fold<LORVARELAnalyticsPipelineStage<IConvertableToGA, Unit>>(
          () => gaReporter,
          keepAlive => 
            LORVARELAnalyticsKeepAlive.a(
              gaReporter, keepAlive, "ga", AE_GASessionKeepAlive.instance, log,
              timeContext
            )
        ), deps.settings.gaWhitelist, log
      );
      
      // The casts widen each reporter to its pipeline interface so the Option types match the
      // fan-out constructor.
      var maybeFireReporter = deps.firebaseAnalytics.map(
        a => (LORVARELAnalyticsPipelineStage<IFirebaseEvent>) new LORVARELAnalyticsFirebaseReporter(a, log)
      );
      
      var maybeFlurryReporter = deps.flurry.map(
        a => (LORVARELAnalyticsPipelineStage<IFlurryEvent>) new LORVARELAnalyticsFlurryReporter(a)
      );

      var crunchyReporter = crunchy(deps.crunchy, useKeepAlive, log, timeContext);
      var maybeFacebook =
        fbAnalytics.map(a => new LORVARELAnalyticsFacebookReporter(a).upcast<LORVARELAnalyticsFacebookReporter, LORVARELAnalyticsPipelineStage<IFacebookEvent>>());

      fanOut = new LORVARELAnalyticsFanOut(whitelistedGa, maybeFireReporter, maybeFlurryReporter, crunchyReporter, maybeFacebook);
    }
    /// <summary>
    /// Returns the plain Crunchy reporter when there is no keep-alive period. Otherwise it wraps
    /// the reporter with the Crunchy keep-alive event.
    /// </summary>
    public static LORVARELAnalyticsPipelineStage<ICrunchyEvent, LazyVal<Future<bool>>> crunchy(
      CrunchyParams crunchyParams, Option<Duration> useKeepAlive, ILog log, ITimeContext timeContext = null
    ) {
      var crunchyReporter = new LORVARELAnalyticsCrunchyReporter(crunchyParams, log); 
      return useKeepAlive.fold(
        (LORVARELAnalyticsPipelineStage<ICrunchyEvent, LazyVal<Future<bool>>>) crunchyReporter,
        keepAlive =>
          LORVARELAnalyticsKeepAlive.a(
            crunchyReporter, keepAlive, "crunchy", AE_CrunchySessionKeepAlive.instance, 
            log, timeContext
          )
      );
    }

    public LORVARELAnalyticsReport report(IAnalyticsEvent data) => fanOut.report(data);
  }
}
