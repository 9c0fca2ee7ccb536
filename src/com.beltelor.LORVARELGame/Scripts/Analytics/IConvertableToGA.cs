namespace com.beltelor.LORVARELGame.Analytics {
  /// An event that Google Analytics gets, as an event, app view or timing (see `IConvertableToGAExts.submit`).
  public interface IConvertableToGA : IAnalyticsEvent { }
}
