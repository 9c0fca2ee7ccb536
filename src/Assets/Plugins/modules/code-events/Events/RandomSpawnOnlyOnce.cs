/*
 * Spawns one object from objectPool for each SpawnInfo entry. It takes the objects in turn from a
 * sequence built with shuffleRepeatedly, and each entry sets the spawn point, parenting and scale.
 */
using System.Collections.Generic;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.validations;
using JetBrains.Annotations;
using UnityEngine;

namespace Assets.modules.code_events.Events {
  [AddComponentMenu("")]
  class RandomSpawnOnlyOnce : CodeEvent {
    [SerializeField, NotNull, NonEmpty]    
    GameObject[] objectPool;
    [SerializeField, NotNull]
    SpawnInfo[] spawnTimes;

    [System.Serializable]
    struct SpawnInfo {
      public bool inObject;
      public bool scaleObject;
      public float scale;
      [NotNull] public Transform position;
    }

    /// <summary>
    /// Created lazily and kept across events, so later invocations continue from where the previous
    /// one stopped instead of restarting the sequence.
    /// </summary>
    IEnumerator<GameObject> randomized;

    void init() {
      if (randomized == null) {
        // Seeded from Rng.now the first time the event fires; later calls reuse the same
        // enumerator.
        randomized = objectPool.shuffleRepeatedly(Rng.now).GetEnumerator();
      }
    }

    public override void onEvent() {
      init();
      foreach (var sObj in spawnTimes) {
        spawn(sObj);
      }
    }

    void spawn(SpawnInfo sObj) {
      // Advances before reading Current, since a fresh enumerator has no current element until
      // MoveNext is called.
      randomized.MoveNext();
      var obj = randomized.Current;
      var go = Instantiate(obj, sObj.position.position, Quaternion.identity);
      if (sObj.inObject) go.transform.parent = transform;
      if (sObj.scaleObject) go.transform.localScale = new Vector3(sObj.scale, sObj.scale, sObj.scale);
    }
  }
}
