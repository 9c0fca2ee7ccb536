/*
 * Each FixedUpdate asks the Rigidbody2D whether it touches any layer in layerMask and turns the
 * answer into a debounced colliding state, where contact counts as lasting until durationInFrames
 * steps pass without it. Start events fire on the step the state turns on, while events on every
 * step it is on, and end events on the step it turns off.
 */
using System;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Serialization;
using AdvancedInspector;
using Assets.modules.code_events.Events;
using com.beltelor.LORVARELLib.Components.Interfaces;
using com.beltelor.LORVARELLib.Logger;
using JetBrains.Annotations;
using static Assets.modules.code_events.Events.CodeEventExts;
using Object = UnityEngine.Object;

namespace Assets.modules.code_events.Triggers {
  [RequireComponent(typeof(Rigidbody2D))]
  public class UnityEventWhileColliding : MonoBehaviour, IMB_Awake, IMB_FixedUpdate {
    [SerializeField] LayerMask layerMask;
    [SerializeField, NotNull, CreateDerived] CodeEvent[] startCollidingCodeEvents = CodeEvent.empty;
    [SerializeField, NotNull, CreateDerived] CodeEvent[] whileCollidingCodeEvents = CodeEvent.empty;
    [SerializeField, NotNull, CreateDerived] CodeEvent[] endCollidingCodeEvents = CodeEvent.empty;
    [SerializeField, Help(HelpType.Info, "Number of FixedUpdate frames not colliding until collision stops.")]
    int durationInFrames;
    [SerializeField, FormerlySerializedAs("startColliding")] UnityEvent startCollidingUnityEvent;
    [SerializeField, FormerlySerializedAs("whileColliding")] UnityEvent whileCollidingUnityEvent;
    [SerializeField, FormerlySerializedAs("endColliding")] UnityEvent endCollidingUnityEvent;

    Rigidbody2D rigidbody2D;
    bool prevColliding;
    int framesNotColliding;

    public void Awake() {
      rigidbody2D = GetComponent<Rigidbody2D>();
      // Initialize above duration to ensure no collision at start
      framesNotColliding = durationInFrames + 1;
    }

    public void FixedUpdate() {
      bool isColliding = rigidbody2D.IsTouchingLayers(layerMask);

      // Update framesNotColliding
      if (isColliding) framesNotColliding = 0;
      else framesNotColliding++;

      // Example with durationInFrames 2: after contact is lost the count goes 1 and then 2, both
      // still colliding, and at 3 the state turns off and the end events run.
      var nowColliding = isColliding || framesNotColliding <= durationInFrames;
      
      if (nowColliding) {
        if (!prevColliding) { // First collision
          startCollidingCodeEvents.invoke();
          startCollidingUnityEvent?.Invoke();
        }

        // While events also run on the first step, right after the start events.
        whileCollidingCodeEvents.invoke();
        whileCollidingUnityEvent?.Invoke();
      } else {
        if (prevColliding) { // End collision 
          endCollidingCodeEvents.invoke();
          endCollidingUnityEvent?.Invoke();
        }
      }
      // Stored so the next step can tell a start or an end from a continuing state.
      prevColliding = nowColliding;
    }
  }
}
