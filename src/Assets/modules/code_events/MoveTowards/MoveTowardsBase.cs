/*
 * Base for components that move this transform toward a target each frame while enabled, then fire
 * finish events on arrival. Subclasses decide the step. Enabling starts a per-frame loop that
 * passes the frame delta and the time elapsed before that frame. Disabling disposes the loop.
 */
using System;
using AdvancedInspector;
using Assets.modules.code_events.Events;
using com.beltelor.LORVARELLib.Components.Interfaces;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Reactive;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Serialization;

namespace Assets.modules.code_events.MoveTowards {
  public abstract class MoveTowardsBase
    : MonoBehaviour, IMB_OnEnable, IMB_OnDisable, IMB_Awake, IMB_OnValidate {

    [SerializeField, NotNull, FormerlySerializedAs("target")]
    private Transform _target;
    [Help(HelpType.Info, "Distance from the target to stop and trigger events")]
    [SerializeField]
    private float offset;
    
    [SerializeField, NotNull, CreateDerived]
    private CodeEvent[] onFinish = CodeEvent.empty;
    
    protected Transform t;
    private IDisposable movement = Subscription.empty;

    protected abstract void run(float deltaTime, float elapsedTime);

    protected Transform target { get { return this._target; } }

    /// <summary>
    /// Caches the transform before OnEnable starts the loop, because every run implementation moves
    /// t.
    /// </summary>
    public void Awake() {
      t = transform;
    }

    public void OnEnable() {
      var elapsedTime = 0.0f;
      // elapsedTime restarts at zero on each enable, so re-enabling begins the movement timing
      // again.
      movement = ASync.EveryFrame(this, () => {
        var deltaTime = Time.deltaTime;
        run(deltaTime, elapsedTime);
        elapsedTime += deltaTime;
        // Arrival means within offset plus a small margin, compared as squared distances; offset
        // 0.5 stops about 0.5 units away. On arrival the callback fires the finish events and
        // returns false, and it returns true to keep going.
        if ((t.position - target.position).sqrMagnitude <= 0.0001f + offset * offset) {
          onFinish.invoke();
          return false;
        } else return true;
      });
    }

    public void OnDisable() { movement.Dispose(); }
    
    public void OnValidate() {
      // Keeps offset non-negative; because the arrival test squares it, a negative value would act
      // like its positive.
      this.offset = Math.Max(this.offset, 0);
    }
  }
}
