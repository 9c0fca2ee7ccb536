/*
 * Applies a random force drawn from the base class range to a chosen Rigidbody2D. When none is
 * assigned it uses the body on this object, and it logs an error if neither exists.
 */
using AdvancedInspector;
using UnityEngine;

namespace Assets.modules.code_events.Events {
  [AddComponentMenu("")]
  class RandomForce : RandomForceBase {
    [SerializeField, Help(HelpType.Info, "If not set, will use this game object Rigidbody2D to apply force.")]
    Rigidbody2D forceToApply;

    protected override void applyForce() {
      if (forceToApply)
        forceToApply.AddForce(randomForceToBody());
      else
        if (GetComponent<Rigidbody2D>())
          GetComponent<Rigidbody2D>().AddForce(randomForceToBody());
        else
          Debug.LogError($"No RigidBody2D found on object: \n{getRecursiveNameOfGameObject(gameObject)}.");
    }

    /// <summary>
    /// Builds the hierarchy path from this object up to the root, for example "Child &lt;- Parent
    /// &lt;- Root", so the log shows which object lacked a body.
    /// </summary>
    string getRecursiveNameOfGameObject(GameObject go) => go.name + (go.transform.parent ? " <- " + getRecursiveNameOfGameObject(go.transform.parent.gameObject) : "");
  }
}
