/*
 * Turns any IFirebaseEvent into a FirebaseEvent through FirebaseEvent.a, using its name and
 * params; the result is either a string list or the event.
 */
using System.Collections.Immutable;
using com.beltelor.LORVARELLib.Android.Bindings.com.google.firebase.analytics;
using com.beltelor.LORVARELLib.Functional;

namespace com.beltelor.LORVARELGame.Analytics {
  public static class IConvertableToFirebaseEventExts {
    public static Either<ImmutableList<string>, FirebaseEvent> toFirebase(this IFirebaseEvent evt) =>
      FirebaseEvent.a(evt.eventName, evt.firebaseParams());
  }
}
