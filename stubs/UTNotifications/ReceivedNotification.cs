// Stand-in for the UTNotifications Unity asset: the notification type it hands to a game when one is received.
namespace UTNotifications {
  public class ReceivedNotification { }
}
