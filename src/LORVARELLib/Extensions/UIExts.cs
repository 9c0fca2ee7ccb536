/*
 * Gives a game object's UI click stream, adding a UIClickForwarder on first use and reusing it
 * after that.
 */
using com.beltelor.LORVARELLib.Components.Forwarders;
using com.beltelor.LORVARELLib.Reactive;
using UnityEngine;
using UnityEngine.EventSystems;

namespace com.beltelor.LORVARELLib.Extensions {
  public static class UIExts {
    /// The pointer clicks on `go`'s UI.
    public static IObservable<PointerEventData> uiClick(this GameObject go) => go.EnsureComponent<UIClickForwarder>().onClick;
  }
}
