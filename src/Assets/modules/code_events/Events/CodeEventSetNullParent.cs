/*
 * Detaches the target transform to the scene root when fired. If
 * destroyTargetWhenThisGetsDestroyed is set, destroying this component also destroys the target's
 * GameObject, even after it was detached.
 */
using com.beltelor.LORVARELLib.Components.Interfaces;
using UnityEngine;

namespace Assets.modules.code_events.Events {
  [AddComponentMenu("")]
  public class CodeEventSetNullParent : CodeEvent, IMB_OnDestroy {
    [SerializeField]
    private Transform target;

    [SerializeField]
    private bool destroyTargetWhenThisGetsDestroyed;

    public override void onEvent() {
      target.parent = null;
    }

    public void OnDestroy() {
      if (destroyTargetWhenThisGetsDestroyed && target)
        Destroy(target.gameObject);
    }
  }
}
