using com.beltelor.LORVARELLib.Reactive;
using UnityEngine;
using UnityEngine.EventSystems;

namespace com.beltelor.LORVARELLib.Components.Forwarders {
  /// Turns a drag over its game object into ticks: one for each `tickDistance` pixels slid along an axis.
  public class SlideTickerForwarder : MonoBehaviour, IBeginDragHandler, IDragHandler {
    [SerializeField] float tickDistance = 50;

    readonly Subject<Vector2Int> _onSlideTick = new Subject<Vector2Int>();
    /// The ticks slid since the last event, per axis (negative: left/down).
    public IObservable<Vector2Int> onSlideTick => _onSlideTick;

    Vector2 slid;

    public void OnBeginDrag(PointerEventData eventData) => slid = Vector2.zero;

    public void OnDrag(PointerEventData eventData) {
      slid += eventData.delta;
      var ticks = new Vector2Int((int) (slid.x / tickDistance), (int) (slid.y / tickDistance));
      if (ticks.x == 0 && ticks.y == 0) return;
      slid -= new Vector2(ticks.x * tickDistance, ticks.y * tickDistance);
      _onSlideTick.push(ticks);
    }
  }
}
