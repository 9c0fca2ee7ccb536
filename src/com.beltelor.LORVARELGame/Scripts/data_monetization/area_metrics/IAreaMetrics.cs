/*
 * Contract with an init that takes AreaMetricsData and an optional user age, plus an optOut call.
 */
using System.Runtime.CompilerServices;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Logger;
using com.beltelor.LORVARELLib.Reactive;


namespace com.beltelor.LORVARELGame.data_monetization.area_metrics {
  public interface IAreaMetrics {
    void init(
      AreaMetricsData data, Option<Age> userAgeOpt
    );

    void optOut();
  }
}
