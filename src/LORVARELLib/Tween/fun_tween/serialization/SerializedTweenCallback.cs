/*
 * Base for inspector-set callbacks: subclasses build the TweenCallback, which is made on first use
 * and then reused.
 */
using AdvancedInspector;
using com.beltelor.LORVARELLib.Tween.fun_tween.serialization.tween_callbacks;

namespace com.beltelor.LORVARELLib.Tween.fun_tween.serialization {
  /// A tween callback set up in the inspector.
  public abstract class SerializedTweenCallback : ComponentMonoBehaviour {
    TweenCallback _callback;
    public TweenCallback callback => _callback ?? (_callback = createCallback());

    protected abstract TweenCallback createCallback();

    /// <summary>
    /// Both always passes; Forward passes forward events; any other setting passes only backward
    /// ones.
    /// </summary>
    protected static bool shouldInvoke(InvokeOn on, TweenCallback.Event evt) =>
      on == InvokeOn.Both || (on == InvokeOn.Forward) == evt.playingForwards;
  }
}
