/*
 * Named event whose parameters map string keys to a string, long or double.
 */
using System.Collections.Generic;
using com.beltelor.LORVARELLib.Functional;

namespace com.beltelor.LORVARELGame.Analytics {
  public interface IFirebaseEvent : INamedAnalyticsEvent {
    IDictionary<string, OneOf<string, long, double>> firebaseParams();
  }
}
