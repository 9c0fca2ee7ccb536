namespace com.beltelor.LORVARELGame.LocalNotifications {
  /// What a local notification shows (see the example in `ILocalNotifications`).
  public class NotificationBasicParams {
    public string primaryText, secondaryText;
  }

  /// Names a posted or scheduled local notification, so it can be cancelled.
  public struct LocalNotificationId {
    public readonly int id;

    public LocalNotificationId(int id) { this.id = id; }

    public override string ToString() => $"{nameof(LocalNotificationId)}({id})";
  }
}
