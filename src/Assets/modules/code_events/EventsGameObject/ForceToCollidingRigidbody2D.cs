/*
 * Pushes the Rigidbody2D of a given GameObject. Its velocity is cleared first, then a force of
 * random size within a range is applied.
 */
using AdvancedInspector;
using Assets.modules.code_events.Events;
using com.beltelor.LORVARELLib.Data;
using UnityEngine;
using com.beltelor.LORVARELLib.unity_serialization;

namespace Assets.modules.code_events.EventsGameObject {
  public class ForceToCollidingRigidbody2D : CodeEventGameObject {
    [SerializeField]
    private FRange randomForceToApply;
    [SerializeField]
    private ForceMode2D forceMode;
    [SerializeField, Help(HelpType.Info, "If set force will be applie in direction\nIf not set, force will be applied away from this object")]
    private UnityOptionVector2 forceDirection;
    public override void onEvent(GameObject go) {
      var body = go.GetComponent<Rigidbody2D>();
      if (body) {
        // A set option gives a fixed direction. Otherwise the direction points from this object to
        // the other one, with z dropped by the Vector2 cast. If both positions match, the
        // normalized direction is zero and no force is added.
        var direction = forceDirection.isSome
          ? forceDirection.__unsafeGetValue
          : (Vector2) (go.transform.position - transform.position);
        body.velocity = Vector2.zero;
        body.AddForce(direction.normalized * randomForceToApply.random, forceMode);
      }
    }
  }
}
