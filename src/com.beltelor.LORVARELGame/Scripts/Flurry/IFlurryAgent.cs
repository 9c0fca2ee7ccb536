/*
 * Event logging contract, by name alone or with string key-value parameters.
 */
using System.Collections.Generic;
using UnityEngine;

namespace com.beltelor.LORVARELGame.FlurryAnalytics.com.flurry.android {
  public interface IFlurryAgent {
    void logEvent(string eventName);
    void logEvent(string eventName, IEnumerable<KeyValuePair<string, string>> parameters);
  }
}
