using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Reactive;

namespace com.beltelor.LORVARELGame.LocalNotifications {
  public interface ILocalNotifications {
    /** Example of how to listen for received push notifications
     *
     * receivedNotifications.subscribe(n => {
     *   Debug.Log("Received notification: " + n.primaryText + ":" + n.secondaryText);
     * });
     */
    IObservable<UTNotifications.ReceivedNotification> receivedNotifications { get; }

    /** Example of how to create a push notification.
     *
     * localNotifications.schedule(5.seconds(), new NotificationBasicParams {
     *   primaryText = "new push notification",
     *   secondaryText = "push notification from device to device"
     * });
     */
    void post(NotificationBasicParams p);
    /// <summary>
    /// notifyAfter is the delay before the notification; scheduleRepeating adds an interval between
    /// repeats.
    /// </summary>
    void schedule(Duration notifyAfter, NotificationBasicParams p);
    void scheduleRepeating(Duration notifyAfter, Duration interval, NotificationBasicParams p);
    void cancelAll();
    /// <summary>
    /// Cancels one notification by id; cancelAll takes no id.
    /// </summary>
    void cancelNotification(LocalNotificationId id);
  }
}
