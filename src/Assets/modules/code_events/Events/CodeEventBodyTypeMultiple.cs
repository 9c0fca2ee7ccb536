/*
 * Applies the chosen Rigidbody2D body type to every body in the assigned array, in array order,
 * when the event fires.
 */
using AdvancedInspector;
using JetBrains.Annotations;
using UnityEngine;

namespace Assets.modules.code_events.Events {
  [AddComponentMenu("")]
  public sealed class CodeEventBodyTypeMultiple : CodeEventBodyTypeBase {
    [SerializeField, NotNull]
    private Rigidbody2D[] bodies;

    protected override void changeBody() {
      foreach (var body in bodies)
        body.bodyType = this.type;
    }
  }
}
