/*
 * Fires one set of code events when this object's renderers stop being drawn by a chosen camera,
 * and another set when they start being drawn again. Start attaches a render forwarder to every
 * child renderer, including inactive ones. Each forwarded render call for the chosen camera marks
 * the current frame as seen. Update shifts a three-frame history and compares the two older flags
 * to detect a change. Subscriptions are held in the tracker and released on destroy.
 */
using AdvancedInspector;
using com.beltelor.LORVARELLib.Components.Forwarders;
using com.beltelor.LORVARELLib.Components.Interfaces;
using com.beltelor.LORVARELLib.dispose;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Logger;
using System.Diagnostics;
using JetBrains.Annotations;
using Smooth.Pools;
using UnityEngine;
using UnityEngine.Serialization;

namespace Assets.modules.code_events.Events {
  public class EventInOutOfCameraView : MonoBehaviour, IMB_Start, IMB_Update, IMB_OnDestroy {
    [SerializeField]
    [FormerlySerializedAs("onOutOfCamera"), NotNull, CreateDerived]
    CodeEvent[] outOfCameraView = CodeEvent.empty;
    [SerializeField, NotNull, CreateDerived]
    CodeEvent[] inCameraView = CodeEvent.empty;
    [SerializeField, Help(HelpType.Info, "Optional. If not set uses main camera.")]
    Camera camera;

    /// <summary>
    /// Owns the forwarder subscriptions made in Start, so they can be released together in
    /// OnDestroy.
    /// </summary>
    readonly IDisposableTracker tracker = new DisposableTracker();
    
    [Inspect, ReadOnly, Group("Debug")]
    bool seenInSecondToLastFrame;
    
    [Inspect, ReadOnly, Group("Debug")]
    bool seenLastFrame;
    
    [Inspect, ReadOnly, Group("Debug")]
    bool seenThisFrame;
    
    #region Unity events

    public void Start() {
      using (var _renderers = ListPool<Renderer>.Instance.BorrowDisposable()) {
        GetComponentsInChildren(true, _renderers.value);
        foreach (var renderer in _renderers.value) {
          renderer.gameObject.EnsureComponent<OnWillRenderObjectForwarder>()
                              .onEvent.subscribe(tracker, onWillRenderObject);
        }

        // With no renderer there is nothing to observe, so the component logs an error and removes
        // itself.
        if (_renderers.value.isEmpty()) {
          Log.d.error($"Can't find any renderers on {this} for {nameof(EventInOutOfCameraView)}!");
          Destroy(this);
        }
      }
    }

    public void OnDestroy() { tracker.Dispose(); }

    public void Update() {
      // When no camera is assigned, or the assigned one has been destroyed, Camera.main is looked
      // up again on each Update.
      if (!camera) camera = Camera.main;
      
      // Only the two completed frames are compared. The current frame's flag is shifted in first,
      // so a change is reported one Update after it is recorded in seenLastFrame.
      if (seenInSecondToLastFrame && !seenLastFrame) outOfCameraView.invoke();
      else if (!seenInSecondToLastFrame && seenLastFrame) inCameraView.invoke();
      seenInSecondToLastFrame = seenLastFrame;
      seenLastFrame = seenThisFrame;
      seenThisFrame = false;
    }

    void onWillRenderObject(Camera camera) {
      // Renders by any other camera, such as a scene or secondary camera, do not count as seen.
      if (camera != this.camera) return;

      seenThisFrame = true;
    }
    #endregion
  }
}
