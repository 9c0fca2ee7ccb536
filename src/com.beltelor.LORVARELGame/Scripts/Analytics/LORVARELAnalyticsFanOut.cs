/*
 * Routes one analytics event to every backend stage whose event interface it implements, so a
 * single event can reach GA, Firebase, Flurry, Facebook and Crunchy at once. The GA and Crunchy
 * stages are always present. The Firebase, Flurry and Facebook stages are optional and are skipped
 * when absent. Only the Crunchy stage's result is kept, wrapped in a LORVARELAnalyticsReport so
 * callers can follow the Crunchy submission.
 */
using System;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Functional;
using JetBrains.Annotations;

namespace com.beltelor.LORVARELGame.Analytics {
  public class LORVARELAnalyticsFanOut 
      : LORVARELAnalyticsPipelineStage<IAnalyticsEvent, LORVARELAnalyticsReport>, IEquatable<LORVARELAnalyticsFanOut> {
    /// <summary>
    /// Shared result for events that are not Crunchy events, lifted once from
    /// Future&lt;bool&gt;.unfulfilled, so every report holds a value even when nothing went to
    /// Crunchy.
    /// </summary>
    static readonly LazyVal<Future<bool>> crunchyNotSubmitted = F.lazyLift(Future<bool>.unfulfilled);

    [NotNull] public readonly LORVARELAnalyticsPipelineStage<IConvertableToGA> ga;

    [NotNull]
    public readonly Option<LORVARELAnalyticsPipelineStage<IFirebaseEvent>> maybeFirebase;

    [NotNull]
    public readonly Option<LORVARELAnalyticsPipelineStage<IFlurryEvent>> maybeFlurry;

    [NotNull]
    public readonly LORVARELAnalyticsPipelineStage<ICrunchyEvent, LazyVal<Future<bool>>> crunchy;

    [NotNull]
    public readonly Option<LORVARELAnalyticsPipelineStage<IFacebookEvent>> maybeFacebook;

    /// <summary>
    /// Stages run in a fixed order: GA, Firebase, Flurry, Facebook, then Crunchy. Each check is
    /// independent, so an event matching none of the interfaces sends nothing and returns the
    /// shared crunchyNotSubmitted value.
    /// </summary>
    public LORVARELAnalyticsReport report(IAnalyticsEvent data) {
      if (data is IConvertableToGA gaEvent)
        ga.report(gaEvent);
      // An optional stage is called only when the event implements its interface and the Option
      // holds a reporter.
      if (data is IFirebaseEvent firebaseEvent && maybeFirebase.valueOut(out var fireReporter))
        fireReporter.report(firebaseEvent);
      if (data is IFlurryEvent flurry && maybeFlurry.valueOut(out var flurryReporter))
        flurryReporter.report(flurry);
      if (data is IFacebookEvent facebook && maybeFacebook.valueOut(out var fbReporter))
        fbReporter.report(facebook);

      var crunchyResult = crunchyNotSubmitted;
      if (data is ICrunchyEvent crunchyData)
        crunchyResult = crunchy.report(crunchyData);
      
      return new LORVARELAnalyticsReport(crunchyResult);
    }

    /// <summary>
    /// The untyped pipeline interface drops the report, so callers who go through it lose the
    /// Crunchy result.
    /// </summary>
    void LORVARELAnalyticsPipelineStage<IAnalyticsEvent>.report(IAnalyticsEvent data) => report(data);

    public LORVARELAnalyticsFanOut(
      LORVARELAnalyticsPipelineStage<IConvertableToGA> ga, 
      Option<LORVARELAnalyticsPipelineStage<IFirebaseEvent>> maybeFirebase, 
      Option<LORVARELAnalyticsPipelineStage<IFlurryEvent>> maybeFlurry, 
      LORVARELAnalyticsPipelineStage<ICrunchyEvent, LazyVal<Future<bool>>> crunchy, 
      Option<LORVARELAnalyticsPipelineStage<IFacebookEvent>> maybeFacebook
    ) {
      this.ga = ga;
      this.maybeFirebase = maybeFirebase;
      this.maybeFlurry = maybeFlurry;
      this.crunchy = crunchy;
      this.maybeFacebook = maybeFacebook;
    }


    public override string ToString() => $"LORVARELAnalyticsFanOut(ga: {ga}, maybeFirebase: {maybeFirebase}, maybeFlurry: {maybeFlurry}, crunchy: {crunchy}, maybeFacebook: {maybeFacebook})";
    /// <summary>
    /// Uses the same 397 multiply-and-XOR combining as LORVARELAnalyticsDependencies. The two
    /// required stages are null-guarded, and the Option fields are hashed directly.
    /// </summary>
    public override int GetHashCode() {
      unchecked {
        var hashCode = 0;
        hashCode = (hashCode * 397) ^ (ga != null ? ga.GetHashCode() : 0);
        hashCode = (hashCode * 397) ^ maybeFirebase.GetHashCode();
        hashCode = (hashCode * 397) ^ maybeFlurry.GetHashCode();
        hashCode = (hashCode * 397) ^ (crunchy != null ? crunchy.GetHashCode() : 0);
        hashCode = (hashCode * 397) ^ maybeFacebook.GetHashCode();
        return hashCode;
      }
    }
    public bool Equals(LORVARELAnalyticsFanOut other) => 
      ga.Equals(other.ga) && 
      maybeFirebase.Equals(other.maybeFirebase) && 
      maybeFlurry.Equals(other.maybeFlurry) && 
      crunchy.Equals(other.crunchy) && 
      maybeFacebook.Equals(other.maybeFacebook);
    public override bool Equals(object obj) {
      if (ReferenceEquals(null, obj)) return false;
      if (ReferenceEquals(this, obj)) return true;
      return obj is LORVARELAnalyticsFanOut && Equals((LORVARELAnalyticsFanOut) obj);
    }
    public static bool operator ==(LORVARELAnalyticsFanOut left, LORVARELAnalyticsFanOut right) => object.Equals(left, right);
    public static bool operator !=(LORVARELAnalyticsFanOut left, LORVARELAnalyticsFanOut right) => !object.Equals(left, right);
  }
}
