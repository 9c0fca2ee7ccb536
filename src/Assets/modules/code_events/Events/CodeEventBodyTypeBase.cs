/*
 * Base for events that apply a stored Rigidbody2D body type; firing calls the subclass's
 * changeBody.
 */
using AdvancedInspector;
using UnityEngine;

namespace Assets.modules.code_events.Events {
  [AddComponentMenu("")]
  public abstract class CodeEventBodyTypeBase : CodeEvent {
    [SerializeField]
    protected RigidbodyType2D type;

    protected abstract void changeBody();

    public override void onEvent() { changeBody(); }
  }
}
