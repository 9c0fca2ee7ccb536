/*
 * Spawns a random number of copies of what toSpawn.random() yields, at a set transform or at this
 * object's pivot. Each copy is optionally parented to this object and uniformly scaled.
 */
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.validations;
using JetBrains.Annotations;
using UnityEngine;
using AdvancedInspector;

namespace Assets.modules.code_events.Events
{
  [AddComponentMenu("")]
  class RandomSpawn : CodeEvent {
    [SerializeField, NonEmpty, NotNull]
    GameObject[] toSpawn;
    [SerializeField]
    bool scaleSpawnedObject;
    [SerializeField]
    int counToSpawnFrom = 1;
    [SerializeField]
    int counToSpawnTo = 1;
    [SerializeField]
    bool inObject;
    [SerializeField]
    [Help(HelpType.Info, "If position is not set it will spawn on object pivot.")]
    Transform position;
    [SerializeField, Inspect("scaleObject")]
    float scaleTo = 1;

    public override void onEvent() {
      foreach (GameObject itemToSpawn in toSpawn.random()) {
        // The integer Random.Range excludes its upper bound, so the +1 makes counToSpawnTo
        // inclusive: from 1 to 3 gives 1, 2 or 3 copies.
        int countToSpawn = Random.Range(counToSpawnFrom, counToSpawnTo + 1);
        for (var i = 0; i < countToSpawn; i++) {
        // The position is read again for each copy, so every copy uses the transform's current
        // location.
        var pos = position ? position.position : gameObject.transform.position;
        var go = Instantiate(itemToSpawn, pos, Quaternion.identity);
        if (inObject) go.transform.parent = gameObject.transform;
        if (scaleSpawnedObject) go.transform.localScale = new Vector3(scaleTo, scaleTo, scaleTo);
        }
      }
    }

    /// <summary>
    /// Referenced by name from the Inspect attribute on scaleTo.
    /// </summary>
    bool scaleObject() => scaleSpawnedObject;
  }
}
