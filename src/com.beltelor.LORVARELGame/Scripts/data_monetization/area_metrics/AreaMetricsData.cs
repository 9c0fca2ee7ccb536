namespace com.beltelor.LORVARELGame.data_monetization.area_metrics {
  /// What `IAreaMetrics.init` hands the Area Metrics SDK; no file of the framework reads its fields.
  public struct AreaMetricsData { }
}
