/*
 * Base for code events that apply a random force: invoking the event calls the subclass's
 * applyForce.
 */
using UnityEngine;
using UnityEngine.Events;

namespace Assets.modules.code_events.Events {
  [AddComponentMenu("")]
  abstract class RandomForceBase : CodeEvent {
    [SerializeField]
    Vector2 from;
    [SerializeField]
    Vector2 to;

    protected abstract void applyForce();
    public override void onEvent() { applyForce(); }
    /// <summary>
    /// Each axis is drawn independently with the float Random.Range, which includes both ends.
    /// </summary>
    protected Vector2 randomForceToBody() => new Vector2(Random.Range(from.x, to.x), Random.Range(from.y, to.y));
  }
}
