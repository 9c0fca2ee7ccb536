namespace com.beltelor.LORVARELGame.Analytics {
  /// What a Facebook event logs: `FacebookData` (a named event) or `FacebookPurchaseData` (a purchase).
  public interface IFacebookData { }
}
