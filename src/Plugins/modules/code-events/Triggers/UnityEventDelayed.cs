/*
 * Each time the component is enabled it schedules run after delaySeconds through
 * ASync.WithDelayFixedUpdate, and run invokes the code events and then the UnityEvent.
 */
using System;
using AdvancedInspector;
using Assets.modules.code_events.Events;
using com.beltelor.LORVARELLib.Components.Interfaces;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Serialization;

namespace Assets.modules.code_events.Triggers {
  public class UnityEventDelayed : MonoBehaviour, IMB_OnDisable {
    [SerializeField] float delaySeconds = 1.0f;
    [SerializeField] bool stopOnDisable;
    [SerializeField, FormerlySerializedAs("afterDelay")] UnityEvent unityEvent;
    [SerializeField, NotNull, CreateDerived] CodeEvent[] codeEvents = CodeEvent.empty;

    /// <summary>
    /// Holds the action returned by the latest scheduling call; it starts as a no-op, so a disable
    /// before any enable calls nothing.
    /// </summary>
    Action finishAction = () => { };

    void OnEnable() => finishAction = ASync.WithDelayFixedUpdate(gameObject, delaySeconds, run);

    public void OnDisable() {
      if (stopOnDisable) finishAction();
    }

    void run() {
      codeEvents.invoke();
      unityEvent?.Invoke();
    }
  }
}
