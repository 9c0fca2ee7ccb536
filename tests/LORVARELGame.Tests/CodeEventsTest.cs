/*
 * Tests code-event triggers and actions driven by simulated contacts and time. A tag trigger runs
 * a spawn and an enable, only for the matching tag and only once. A spawner parents between 2 and
 * 3 clones into the colliding object, a delayed event stops firing when disabled, and an
 * accelerated mover runs onFinish when it arrives. Counter components record how often events ran.
 */
using System;
using System.Linq;
using Assets.modules.code_events.Events;
using Assets.modules.code_events.MoveTowards;
using Assets.modules.code_events.Triggers;
using com.beltelor.LORVARELLib.Concurrent;
using UnityEngine;
using UnityEngine.Events;
using Xunit;

namespace LORVARELGame.Tests {
  public class CodeEventsTest {
    [Fact]
    public void tagTriggerFiresChainThatSpawnsAndEnables() {
      var prefab = new GameObject("coin");
      var hidden = new GameObject("door");
      hidden.SetActive(false);

      var zone = new GameObject("zone");
      // With inObject true, the clone becomes a child of the zone and is placed at the zone's
      // position, (4, 2, 0).
      var spawn = zone.add<Assets.modules.code_events.Events.Spawn>().set("toSpawn", prefab).set("inObject", true);
      var enable = zone.add<EnableDisableGameObject>().set("_gameObject", hidden).set("_enabled", true);
      zone.add<UnityEventOnTagTriggerEnter>().set("tag", "Player").set("codeEvents", new CodeEvent[] { spawn, enable });
      zone.transform.position = new Vector3(4, 2, 0);
      var zoneCollider = zone.add<Collider2D>();
      zoneCollider.isTrigger = true;

      var enemy = new GameObject("enemy").add<Collider2D>();
      // The enemy has no Player tag, so the door stays hidden and nothing is spawned.
      EngineHost.contactEnter2D(zoneCollider, enemy);
      Assert.False(hidden.activeSelf);

      var player = new GameObject("player") { tag = "Player" }.add<Collider2D>();
      EngineHost.contactEnter2D(zoneCollider, player);
      Assert.True(hidden.activeSelf);
      Assert.Equal(1, zone.transform.childCount);
      Assert.Equal("coin(Clone)", zone.transform.GetChild(0).name);
      Assert.Equal(new Vector3(4, 2, 0), zone.transform.GetChild(0).position);

      // A second player entry adds no child; this trigger keeps its default onlyOnce, while the
      // next test sets it to false.
      EngineHost.contactEnter2D(zoneCollider, player);
      Assert.Equal(1, zone.transform.childCount);
    }

    [Fact]
    public void spawnInCollidingObjectSpawnsUpToItsMaximumCount() {
      var zone = new GameObject("zone");
      var spawn = zone.add<Assets.modules.code_events.EventsGameObject.Spawn>().set("toSpawn", new GameObject("gem"))
        .set("counToSpawnFrom", 2).set("counToSpawnTo", 3).set("parentCollidingObject", true);
      zone.add<UnityEventOnTagTriggerEnter>().set("tag", "Player").set("onlyOnce", false)
        .set("codeEventsGO", new CodeEventGameObject[] { spawn });
      var zoneCollider = zone.add<Collider2D>();
      zoneCollider.isTrigger = true;
      var player = new GameObject("player") { tag = "Player" };
      var playerCollider = player.add<Collider2D>();

      var counts = new System.Collections.Generic.HashSet<int>();
      // Forty entries collect the distinct numbers of children added; expecting exactly {2, 3}
      // shows that both ends of the range occur and nothing outside them.
      for (var i = 0; i < 40; i++) {
        var before = player.transform.childCount;
        EngineHost.contactEnter2D(zoneCollider, playerCollider);
        counts.Add(player.transform.childCount - before);
      }
      Assert.Equal(new[] { 2, 3 }, counts.OrderBy(c => c));
    }

    [Fact]
    public void delayedEventFiresAfterItsTimeAndNotAfterBeingDisabled() {
      var go = new GameObject("delayed");
      go.SetActive(false);
      var counter = go.add<Counter>();
      var delayed = go.add<UnityEventDelayed>().set("delaySeconds", 1f).set("stopOnDisable", true)
        .set("codeEvents", counter.asEvents);
      go.SetActive(true);

      // 0.9 s is short of the 1 s delay; after 0.2 s more (1.1 s) the event has fired once.
      EngineHost.run(0.9f);
      Assert.Equal(0, counter.count);
      EngineHost.run(0.2f);
      Assert.Equal(1, counter.count);

      // Reactivating the object starts a new delay; disabling the component halfway, with
      // stopOnDisable set, keeps it from firing in the next second.
      go.SetActive(false);
      go.SetActive(true);
      EngineHost.run(0.5f);
      delayed.enabled = false;
      EngineHost.run(1f);
      Assert.Equal(1, counter.count);
    }

    [Fact]
    public void moveTowardsArrivesAndRunsOnFinish() {
      var target = new GameObject("target").transform;
      target.position = new Vector3(3, 4, 0);
      var mover = new GameObject("mover");
      mover.SetActive(false);
      var counter = mover.add<Counter>();
      mover.add<MoveTowardsAccelerated>().set("_target", target).set("initialSpeed", 5f).set("onFinish", counter.asEvents);
      mover.SetActive(true);

      // The target is 5 units away along (3, 4); 0.5 s at the initial speed of 5 covers 2.5 units,
      // half the way, which gives (1.5, 2, 0).
      EngineHost.frame(0.5f);
      Assert.Equal(new Vector3(1.5f, 2, 0), mover.transform.position);
      Assert.Equal(0, counter.count);
      EngineHost.run(1f, 0.25f);
      // After a further second in 0.25 s steps, the mover sits exactly on the target, and onFinish
      // has run once.
      Assert.Equal(target.position, mover.transform.position);
      Assert.Equal(1, counter.count);
    }
  }
}
