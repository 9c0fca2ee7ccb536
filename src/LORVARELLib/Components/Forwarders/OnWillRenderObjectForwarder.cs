using com.beltelor.LORVARELLib.Reactive;
using UnityEngine;

namespace com.beltelor.LORVARELLib.Components.Forwarders {
  /// Forwards OnWillRenderObject as events carrying the camera that is about to render.
  public class OnWillRenderObjectForwarder : MonoBehaviour {
    readonly Subject<Camera> _onEvent = new Subject<Camera>();
    public IObservable<Camera> onEvent => _onEvent;

    void OnWillRenderObject() => _onEvent.push(Camera.current);
  }
}
