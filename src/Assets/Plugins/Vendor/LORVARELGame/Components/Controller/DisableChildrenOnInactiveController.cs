/*
 * Shows or hides the children of its GameObject to follow the controller-connected flag,
 * subscribing in Start.
 */
using com.beltelor.LORVARELLib.Components.Interfaces;
using com.beltelor.LORVARELLib.Reactive;
using UnityEngine;

namespace com.beltelor.LORVARELGame.Components.Controller {
  public class DisableChildrenOnInactiveController : MonoBehaviour, IMB_Start {
    public void Start() {
      ControllerIsConnected.isConnected.subscribe(gameObject, setActive);
    }

    private void setActive(bool active) {
      // Only direct children are toggled; this GameObject itself stays active.
      foreach (Transform t in transform) t.gameObject.SetActive(active);
    }
  }
}
