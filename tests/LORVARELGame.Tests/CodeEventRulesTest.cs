/*
 * Tests code-event rules that need no rendering or contacts. These cover a NumericEvent that
 * compares its number against thresholds, a skip counter, a cooldown on unscaled time, and
 * reference events called by ID. The Future and promise pair is tested for single completion and
 * for map and flatMap chaining.
 */
using System;
using Assets.modules.code_events.Events;
using Assets.modules.code_events.Triggers;
using com.beltelor.LORVARELLib.Concurrent;
using UnityEngine;
using UnityEngine.Events;
using Xunit;

namespace LORVARELGame.Tests {
  public class CodeEventRulesTest {
    /// <summary>
    /// OnNumber and Comparers are non-public nested types, so this builds one by reflection and
    /// parses the comparer enum value from its name.
    /// </summary>
    static object onNumber(int number, string comparer, Counter counter) {
      var type = typeof(NumericEvent).GetNestedType("OnNumber", System.Reflection.BindingFlags.NonPublic);
      var o = Activator.CreateInstance(type, true).set("number", number).set("codeEvents", counter.asEvents);
      var comparers = typeof(NumericEvent).GetNestedType("Comparers", System.Reflection.BindingFlags.NonPublic);
      return o.set("comparer", Enum.Parse(comparers, comparer));
    }

    [Fact]
    public void numericEventFiresOnEqualGreaterAndLess() {
      var go = new GameObject("score");
      go.SetActive(false);
      Counter equal = go.add<Counter>(), greater = go.add<Counter>(), less = go.add<Counter>();
      var type = typeof(NumericEvent).GetNestedType("OnNumber", System.Reflection.BindingFlags.NonPublic);
      // Array.CreateInstance creates an array of the nested element type, so it can be assigned to
      // onNumberEvents through set.
      var events = Array.CreateInstance(type, 3);
      events.SetValue(onNumber(5, "Equal", equal), 0);
      events.SetValue(onNumber(5, "GreaterThan", greater), 1);
      events.SetValue(onNumber(5, "LessThan", less), 2);
      var numeric = go.add<NumericEvent>().set("startingNumber", 3).set("onNumberEvents", events);
      go.SetActive(true);
      // The starting number 3 is checked when the object is activated: 3 is less than 5, so only
      // less fires.
      Assert.Equal((0, 0, 1), (equal.count, greater.count, less.count));

      numeric.addNumber(2);
      // addNumber(2) makes 5, so equal fires and less does not fire again.
      Assert.Equal((1, 0, 1), (equal.count, greater.count, less.count));
      numeric.changeNumber(9);
      // Changing to 9 twice fires greater only once, so setting the same value again does not run
      // the events.
      numeric.changeNumber(9);
      Assert.Equal((1, 1, 1), (equal.count, greater.count, less.count));
      Assert.Equal(9, numeric.number.value);
    }

    [Fact]
    public void skipXEventsRunsOnlyAfterSkipping() {
      var go = new GameObject("skip");
      var counter = go.add<Counter>();
      var skip = go.add<CodeEventSkipXEvents>().set("skipEvents", 2).set("codeEvents", counter.asEvents);
      // With skipEvents at 2, the first two calls are swallowed and the third and fourth run the
      // events.
      skip.onEvent();
      skip.onEvent();
      Assert.Equal(0, counter.count);
      skip.onEvent();
      skip.onEvent();
      Assert.Equal(2, counter.count);
    }

    [Fact]
    public void cooldownIgnoresEventsUntilItPasses() {
      var calls = 0;
      var evt = new UnityEvent();
      evt.AddListener(() => calls++);
      var cooldown = new GameObject("cooldown").add<UnityEventWithCooldown>()
        .set("evt", evt).set("cooldownSeconds", 1f).set("timeScale", TimeScale.UnscaledTime);
      // 1.1 s pass before the first call, which is more than the 1 s cooldown; the immediate
      // second call is then ignored.
      EngineHost.run(1.1f);
      cooldown.onEvent();
      cooldown.onEvent();
      Assert.Equal(1, calls);
      EngineHost.run(0.5f);
      // Only 0.5 s after the accepted call, this call is still ignored; at 1.1 s after it, the
      // next call goes through.
      cooldown.onEvent();
      Assert.Equal(1, calls);
      EngineHost.run(0.6f);
      cooldown.onEvent();
      Assert.Equal(2, calls);
    }

    [Fact]
    public void referenceEventsRunByIdOnlyWhileEnabled() {
      var go = new GameObject("refs");
      go.SetActive(false);
      Counter a = go.add<Counter>(), b = go.add<Counter>();
      go.add<ReferenceEvent>().set("ID", "open").set("codeEvents", a.asEvents);
      var other = go.add<ReferenceEvent>().set("ID", "close").set("codeEvents", b.asEvents);
      var doOpen = go.add<DoReferenceEvent>().set("ID", "open");
      go.SetActive(true);

      // DoReferenceEvent runs only the ReferenceEvent with the same ID, so b, on "close", stays at
      // 0.
      doOpen.onEvent();
      Assert.Equal((1, 0), (a.count, b.count));
      // The "close" reference is pointed at a's counter and disabled, so calling "close" then runs
      // nothing and a stays at 1.
      other.set("codeEvents", a.asEvents).enabled = false;
      go.add<DoReferenceEvent>().set("ID", "close").onEvent();
      Assert.Equal((1, 0), (a.count, b.count));
      // With the object inactive, calling "open" no longer reaches its reference either.
      go.SetActive(false);
      doOpen.onEvent();
      Assert.Equal(1, a.count);
    }

    [Fact]
    public void futureCompletesOnceAndChains() {
      // Future.async returns the future and its promise; map, flatMap and onComplete are attached
      // before completion, and mapped has no value until then.
      var f = Future<int>.async(out var promise);
      var mapped = f.map(i => i * 2);
      var chained = f.flatMap(i => Future.successful($"got {i}"));
      int seen = 0;
      f.onComplete(i => seen = i);
      Assert.True(mapped.value.isNone);

      // Completing with 21 runs the callback (21), the map (42) and the flatMap ("got 21").
      promise.complete(21);
      Assert.Equal(21, seen);
      Assert.Equal(42, mapped.value.get);
      Assert.Equal("got 21", chained.value.get);
      // A completed promise refuses a second completion: tryComplete returns false and complete
      // throws, and the value stays 21.
      Assert.False(promise.tryComplete(1));
      Assert.Throws<InvalidOperationException>(() => promise.complete(1));
      Assert.Equal(21, f.value.get);
    }
  }
}
