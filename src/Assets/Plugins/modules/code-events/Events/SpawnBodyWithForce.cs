/*
 * Instantiates a body at a transform and pushes it along that transform's facing direction with a
 * random force, optionally also copying its rotation.
 */
using UnityEngine;

namespace Assets.modules.code_events.Events {
  [AddComponentMenu("")]
  class SpawnBodyWithForce : CodeEvent {
    [SerializeField, JetBrains.Annotations.NotNull] Rigidbody2D go;
    [SerializeField, JetBrains.Annotations.NotNull] Transform position;
    [SerializeField] ForceMode2D forceMode;
    [SerializeField] float forceFrom;
    [SerializeField] float forceTo;
    [SerializeField] bool inheritRotation;

    public override void onEvent() {
      float force = Random.Range(forceFrom, forceTo);
      
      var degrees = position.rotation.eulerAngles.z;
      var radians = degrees * Mathf.Deg2Rad;
      // The direction comes only from the z angle: 0 degrees gives (1, 0) and 90 degrees gives (0,
      // 1).
      var direction = new Vector2(Mathf.Cos(radians), Mathf.Sin(radians));

      var go = Instantiate(this.go, position.position, Quaternion.identity);
      if (inheritRotation)
        go.transform.rotation = position.rotation;
      // The force follows the transform's direction whether or not the spawned body's rotation was
      // inherited.
      go.AddForce(direction * force, forceMode);
    }
  }
}
