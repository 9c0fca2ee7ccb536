using System;

namespace com.beltelor.LORVARELLib.Tween.fun_tween {
  /// A callback placed at a point of a tween timeline; called when playback passes that point.
  public sealed class TweenCallback {
    public struct Event {
      public readonly bool playingForwards;
      public Event(bool playingForwards) { this.playingForwards = playingForwards; }
    }

    public readonly Act<Event> callback;
    public TweenCallback(Act<Event> callback) { this.callback = callback; }
  }
}
