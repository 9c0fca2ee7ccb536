/*
 * Submits any event that can convert itself to GA to the stored GA client. The event picks which
 * GA call to make, and the method always returns unit.
 */
using com.beltelor.GoogleAnalytics;
using com.beltelor.LORVARELGame.Analytics;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Logger;

namespace com.beltelor.LORVARELGame.Analytics {
  public class LORVARELAnalyticsGAReporter 
    : LORVARELAnalyticsPipelineStage<IConvertableToGA, Unit> {
    public readonly IGAClient gaClient;

    public LORVARELAnalyticsGAReporter(IGAClient gaClient) {
      this.gaClient = gaClient;
    }

    void LORVARELAnalyticsPipelineStage<IConvertableToGA>.report(IConvertableToGA data) => report(data);

    public Unit report(IConvertableToGA data) {
      data.submit(gaClient);
      return F.unit;
    }
  }
}
