/*
 * Switches one Rigidbody2D to the body type chosen in the base class when the event fires.
 */
using AdvancedInspector;
using JetBrains.Annotations;
using UnityEngine;

namespace Assets.modules.code_events.Events {
  [AddComponentMenu("")]
  public sealed class CodeEventBodyType : CodeEventBodyTypeBase {
    [SerializeField, NotNull]
    private Rigidbody2D body;

    protected override void changeBody() { body.bodyType = this.type; }
  }
}
