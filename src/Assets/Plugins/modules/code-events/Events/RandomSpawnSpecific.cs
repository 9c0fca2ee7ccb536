/*
 * Spawns objects from what objects.random() yields. For each chosen specification, it spawns a
 * random count of what that specification's toSpawn.random() yields, with the spec's own position
 * and parenting and no scaling.
 */
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.validations;
using JetBrains.Annotations;
using UnityEngine;
using AdvancedInspector;

namespace Assets.modules.code_events.Events {
  [AddComponentMenu("")]
  class RandomSpawnSpecific : CodeEvent {
    [System.Serializable]
    struct SpecifiedObject {
      [NonEmpty, NotNull] public GameObject[] toSpawn;
      public int counToSpawnFrom;
      public int counToSpawnTo;
      public bool inObject;
      [Help(HelpType.Info, "If position is not set it will spawn on object pivot.")]
      public Transform position;
    }

    [SerializeField, NotNull, NonEmpty]
    SpecifiedObject[] objects;

    public override void onEvent() {
      foreach (var spec in objects.random()) {
        foreach (var obj in spec.toSpawn.random()) {
          // The +1 makes the exclusive integer upper bound inclusive.
          var countToSpawn = Random.Range(spec.counToSpawnFrom, spec.counToSpawnTo + 1);
          // The position is computed once per chosen object, so all of its copies appear at the
          // same point.
          var pos = spec.position ? spec.position.position : gameObject.transform.position;
          for (var i = 0; i < countToSpawn; i++) {
            var go = Instantiate(obj, pos, Quaternion.identity);
            if (spec.inObject) go.transform.parent = gameObject.transform;
          }
        }
      }
    }
  }
}
