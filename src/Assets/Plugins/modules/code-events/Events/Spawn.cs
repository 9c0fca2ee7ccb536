/*
 * Spawns a random number of copies of one prefab at a set transform or at this object's pivot.
 * Each copy can be scattered inside an optional box, parented, scaled, and given this object's
 * rotation. OnValidate keeps the count range ordered, and the selected-object gizmo draws the same
 * box used for scattering.
 */
using System;
using AdvancedInspector;
using com.beltelor.LORVARELLib.Components.Interfaces;
using com.beltelor.LORVARELLib.Logger;
using com.beltelor.LORVARELLib.unity_serialization;
using com.beltelor.LORVARELLib.validations;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Serialization;

namespace Assets.modules.code_events.Events {
  [AddComponentMenu("")]
  public class Spawn : CodeEvent, IMB_OnDrawGizmosSelected, IMB_OnValidate {
    [SerializeField, NotNull] GameObject toSpawn;
    [FormerlySerializedAs("counToSpawnFrom")]
    [SerializeField] uint countToSpawnFrom = 1;
    [FormerlySerializedAs("counToSpawnTo")]
    [SerializeField] uint countToSpawnTo = 1;
    [SerializeField] bool scaleSpawnedObject;
    [SerializeField, Inspect("scaleObject")] float scaleTo = 1;
    [SerializeField] bool inheritRotation;
    [SerializeField] bool inObject;
    [SerializeField] UnityOptionVector3 inArea;

    [SerializeField, Help(HelpType.Info, "If position is not set it will spawn on object pivot.")]
    Transform position;

    /// <summary>
    /// Read on each use, so every copy and the gizmo reflect the transform's current position.
    /// </summary>
    Vector3 targetPosition => position ? position.position : gameObject.transform.position;

    /// <summary>
    /// Raises the upper bound to at least the lower one, for example from 3 and to 1 becomes to 3.
    /// </summary>
    public void OnValidate() =>
      countToSpawnTo = Math.Max(countToSpawnTo, countToSpawnFrom);

    public override void onEvent() {
      // The count is a float and the loop runs while i < count, so the number of copies is count
      // rounded up. For example, 1.5 gives 2 copies and exactly 1 gives 1.
      var count = UnityEngine.Random.Range((float) countToSpawnFrom, countToSpawnTo);
      for (int i = 0; i < count; i++) {
        var newPosition = targetPosition;
        // When an area is set, each axis gets an independent offset in [-bound, bound]. That is a
        // box of size bound * 2, matching the gizmo.
        foreach (var bound in inArea.value) {
          newPosition +=
            new Vector3(UnityEngine.Random.Range(-bound.x, bound.x), UnityEngine.Random.Range(-bound.y, bound.y),
              UnityEngine.Random.Range(-bound.z, bound.z));
        }

        var go = Instantiate(toSpawn, newPosition, Quaternion.identity);
        if (inObject) go.transform.parent = gameObject.transform;
        if (scaleSpawnedObject) go.transform.localScale = new Vector3(scaleTo, scaleTo, scaleTo);
        // Copies this object's rotation, not that of the position transform.
        if (inheritRotation) go.transform.rotation = transform.rotation;
      }
    }

    bool scaleObject() => scaleSpawnedObject;

    public void OnDrawGizmosSelected() {
      foreach (var bound in inArea.value) {
        Gizmos.DrawWireCube(targetPosition, bound * 2);
      }
    }
  }
}
