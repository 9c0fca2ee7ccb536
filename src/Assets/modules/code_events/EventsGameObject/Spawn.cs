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
      var count = UnityEngine.Random.Range(this.counToSpawnFrom, this.counToSpawnTo + 1);
      for (var i = 0; i < count; i++) {
        var original = UnityEngine.Object.Instantiate(toSpawn, targetPosition(obj), Quaternion.identity);
        if (inObject)
          original.transform.parent = gameObject.transform;
        if (parentCollidingObject)
          original.transform.parent = obj.transform;
        if (scaleSpawnedObject)
          original.transform.localScale = new Vector3(scaleTo, scaleTo, scaleTo);
        if (inheritRotation)
          original.transform.rotation = transform.rotation;
      }
    }

    private Vector3 targetPosition(GameObject obj) {
      if (inCollidingObject) {
        var colliderX = obj.GetComponent<Collider2D>();
        if (colliderX) {
          return randomColliderBounds(colliderX);
        }
      }
      return position ? position.position : gameObject.transform.position;
    }

    private static Vector3 randomColliderBounds(Collider2D col) {
      var randomCoords = col.bounds;
      return new Vector3(
        UnityEngine.Random.Range(randomCoords.min.x, randomCoords.max.x),
        UnityEngine.Random.Range(randomCoords.min.y, randomCoords.max.y),
        UnityEngine.Random.Range(randomCoords.min.z, randomCoords.max.z));
    }

    private bool scaleObject() {
      return scaleSpawnedObject;
    }

    private bool inObjectCollider() {
      return !this.inCollidingObject;
    }
  }
}
