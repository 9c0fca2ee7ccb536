/*
 * Forwards the invocation to one code event picked from the list by the serialized random source.
 */
using AdvancedInspector;
using System;
using com.beltelor.LORVARELLib.Components;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.validations;
using JetBrains.Annotations;
using UnityEngine;

namespace Assets.modules.code_events.Events {
  [AddComponentMenu("")]
  public class SelectRandom : CodeEvent {
    [SerializeField, CreateDerived, NonEmpty, NotNull]
    CodeEvent[] events = F.emptyArray<CodeEvent>();
    [SerializeField]
    RngOption random;

    /// <summary>
    /// The index is drawn from a Range of 0 to Length - 1, and the generator state after the draw
    /// is written back into random.__rng, so the next call draws from the updated state.
    /// </summary>
    public override void onEvent() =>
      events[random.rng.nextIntInRange(new com.beltelor.LORVARELLib.Data.Range(0, events.Length - 1), out random.__rng)].onEvent();
  }
}
