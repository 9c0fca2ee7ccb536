/*
 * Defines two small events that each convert to GA, Firebase, Flurry and crunchy forms. One is a
 * dconsole invocation with no parameters; the other is a tlpiab SKU query error carrying its
 * message. The crunchy type strings differ from eventName: they are hyphenated, and for dconsole
 * the name is shortened.
 */
using System.Collections.Generic;
using com.beltelor.GoogleAnalytics;
using com.beltelor.LORVARELLib.Android.Bindings.com.google.firebase.analytics;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;

namespace com.beltelor.LORVARELGame.Analytics {
  public class AE_DConsoleInvoked :
    IConvertableToGAEvent, IFirebaseEvent, IFlurryEvent, ICrunchyEvent {
    public string eventName => "dconsole_invoked";

    public GAEvent toGA() => new GAEvent(eventName);

    /// <summary>
    /// Returns the shared empty dictionary, so callers must not add to it.
    /// </summary>
    public IDictionary<string, OneOf<string, long, double>> firebaseParams() =>
      FirebaseEvent.emptyParamsDoNotMutate;

    public IDictionary<string, string> flurryParams() => 
      FlurryEvent.emptyParamsDoNotMutate;

    public CrunchyData crunchy => new CrunchyData("dconsole", CrunchyData.emptyParams);
  }

  public class AE_TLPIAB_QuerySKUsError :
    IConvertableToGAEvent, IFirebaseEvent, IFlurryEvent, ICrunchyEvent {
    public readonly string errorMessage;

    public string eventName => "tlpiab_query_skus_error";

    public AE_TLPIAB_QuerySKUsError(string errorMessage) {
      this.errorMessage = errorMessage;
    }

    /// <summary>
    /// GA gets the message cut by trimTo(500) as its third argument. Flurry gets the full message,
    /// Firebase gets it through FirebaseEvent.param, and the crunchy form omits it.
    /// </summary>
    public GAEvent toGA() => new GAEvent(
      eventName, null, errorMessage.trimTo(500)
    );

    public IDictionary<string, OneOf<string, long, double>> firebaseParams() =>
      FirebaseEvent.createEmptyParams().addAnd(
        "error_msg", FirebaseEvent.param(errorMessage)
      );
    public IDictionary<string, string> flurryParams() => 
      FlurryEvent.createEmptyParams().addAnd("error_msg", errorMessage);
    public CrunchyData crunchy => new CrunchyData(
      "tlpiab-query-skus-error", CrunchyData.emptyParams
    );
  }
}
