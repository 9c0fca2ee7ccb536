/*
 * Represents a screen view that converts to a GA app view, a Firebase event and a Flurry event,
 * each carrying the screen name. The Firebase and Flurry forms share the fixed event name
 * game_screen_view and pass the screen under a "name" parameter.
 */
using System.Collections.Generic;
using com.beltelor.GoogleAnalytics;
using com.beltelor.LORVARELLib.Android.Bindings.com.google.firebase.analytics;
using com.beltelor.LORVARELLib.Data.typeclasses;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;

namespace com.beltelor.LORVARELGame.Analytics {
  public class AE_ScreenView : IConvertableToGAAppView, IFirebaseEvent, IFlurryEvent {
    public readonly string screenName;

    public string eventName => "game_screen_view";

    public AE_ScreenView(string screenName) {
      this.screenName = screenName;
    }

    public GAAppView toGA() =>
      new GAAppView(screenName);

    public IDictionary<string, OneOf<string, long, double>> firebaseParams() =>
      FirebaseEvent.createEmptyParams().addAnd("name", screenName.firebaseParam());

    /// <summary>
    /// Starts from a fresh dictionary, so adding the name never alters the shared empty one.
    /// </summary>
    public IDictionary<string, string> flurryParams() =>
      FlurryEvent.createEmptyParams().addAnd("name", screenName);

    public override string ToString() => $"{nameof(AE_ScreenView)}({screenName})";
  }
}
