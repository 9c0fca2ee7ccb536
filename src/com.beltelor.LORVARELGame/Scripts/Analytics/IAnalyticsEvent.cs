namespace com.beltelor.LORVARELGame.Analytics {
  /// An event a game reports through `LORVARELAnalytics`: the back-ends it reaches are those whose
  /// interfaces (IConvertableToGA*, IFirebaseEvent, IFlurryEvent, IFacebookEvent, ICrunchyEvent) it declares.
  public interface IAnalyticsEvent { }
}
