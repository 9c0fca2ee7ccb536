/*
 * When fired with a GameObject, spawns a random number of prefab copies. Each copy is placed
 * inside that object's 2D collider bounds, at a set transform, or at this object. Each copy can
 * then be parented to this object or to the given object, scaled uniformly, and rotated to match
 * this object. The private bool methods are named by the Inspect attributes to show or hide fields
 * in the inspector.
 */
using System;
using AdvancedInspector;
using Assets.modules.code_events.Events;
using JetBrains.Annotations;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Assets.modules.code_events.EventsGameObject {
  [AddComponentMenu("")]
  class Spawn : CodeEventGameObject {
    [SerializeField, NotNull]
    private GameObject toSpawn;
    [SerializeField]
    private int counToSpawnFrom = 1;
    [SerializeField]
    private int counToSpawnTo = 1;
    [SerializeField]
    private bool scaleSpawnedObject;
    [SerializeField, Inspect("scaleObject")]
    private float scaleTo = 1f;
    [SerializeField]
    private bool inheritRotation;
    [SerializeField]
    private bool inObject;
    [SerializeField]
    private bool inCollidingObject;
    [SerializeField]
    private bool parentCollidingObject;
    [SerializeField, Help(HelpType.Info, "If position is not set it will spawn on object pivot."), Inspect("inObjectCollider")]
    private Transform position;

    public override void onEvent(GameObject obj) {
      // The integer Range excludes its upper bound, so one is added: 1 to 3 gives 1, 2 or 3
      // copies.
      var count = UnityEngine.Random.Range(this.counToSpawnFrom, this.counToSpawnTo + 1);
      for (var i = 0; i < count; i++) {
        var spawned = UnityEngine.Object.Instantiate(toSpawn, targetPosition(obj), Quaternion.identity);
        if (inObject)
          spawned.transform.parent = gameObject.transform;
        // When both parenting flags are set, the given object wins because it is assigned last.
        if (parentCollidingObject)
          spawned.transform.parent = obj.transform;
        if (scaleSpawnedObject)
          spawned.transform.localScale = new Vector3(scaleTo, scaleTo, scaleTo);
        if (inheritRotation)
          spawned.transform.rotation = transform.rotation;
      }
    }

    /// <summary>
    /// Uses a random point in the collider's bounds only when inCollidingObject is set and the
    /// object has a Collider2D. Otherwise it uses the position transform, and falls back to this
    /// object's pivot.
    /// </summary>
    private Vector3 targetPosition(GameObject obj) {
      if (inCollidingObject) {
        var collider = obj.GetComponent<Collider2D>();
        if (collider) {
          return randomColliderBounds(collider);
        }
      }
      return position ? position.position : gameObject.transform.position;
    }

    private static Vector3 randomColliderBounds(Collider2D col) {
      var bounds = col.bounds;
      return new Vector3(
        UnityEngine.Random.Range(bounds.min.x, bounds.max.x),
        UnityEngine.Random.Range(bounds.min.y, bounds.max.y),
        UnityEngine.Random.Range(bounds.min.z, bounds.max.z));
    }

    private bool scaleObject() {
      return scaleSpawnedObject;
    }

    private bool inObjectCollider() {
      return !this.inCollidingObject;
    }
  }
}
