/*
 * activateApp may yield a FacebookAnalytics for logging events and purchases; the wrapper also
 * sets a debug flag and a limit on event and data usage.
 */
using System.Collections.Immutable;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Logger;

namespace com.beltelor.LORVARELGame.FacebookCore {
  public interface FacebookAnalytics {
    /// <summary>
    /// Both the summed value and the parameter array are optional here, unlike in logPurchase.
    /// </summary>
    void logEvent(string eventName, Option<double> valueToSum, Option<ImmutableArray<FacebookEventParameter>> parameters);
    void logPurchase(double purchaseAmount, string currency, ImmutableArray<FacebookEventParameter> parameters);
  }

  public interface IFacebookCoreWrapper {
    Option<FacebookAnalytics> activateApp();
    void setIsDebugEnabled(bool enabled);
    void setLimitEventAndDataUsage(bool limitEventUsage);
  }
}
