/*
 * Destroys the assigned GameObject when fired, skipping it when the reference is unset or already
 * destroyed.
 */
using AdvancedInspector;
using JetBrains.Annotations;
using UnityEngine;

namespace Assets.modules.code_events.Events {
  [AddComponentMenu("")]
  public class CodeEventDestroyGO : CodeEvent {
    [SerializeField, NotNull]
    private GameObject objectToDestroy;

    public override void onEvent() {
      if (objectToDestroy) Destroy(objectToDestroy);
    }
  }
}
