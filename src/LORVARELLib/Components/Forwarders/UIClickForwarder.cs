using com.beltelor.LORVARELLib.Reactive;
using UnityEngine;
using UnityEngine.EventSystems;

namespace com.beltelor.LORVARELLib.Components.Forwarders {
  /// Forwards the pointer clicks that the event system hands its game object as events.
  public class UIClickForwarder : MonoBehaviour, IPointerClickHandler {
    readonly Subject<PointerEventData> _onClick = new Subject<PointerEventData>();
    public IObservable<PointerEventData> onClick => _onClick;

    public void OnPointerClick(PointerEventData eventData) => _onClick.push(eventData);
  }
}
