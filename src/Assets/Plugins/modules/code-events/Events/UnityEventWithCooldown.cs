/*
 * Invokes a UnityEvent at most once per cooldown period, measured with the chosen time scale.
 */
using com.beltelor.LORVARELLib.Concurrent;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Events;

namespace Assets.modules.code_events.Events {
  [AddComponentMenu("")]
  public class UnityEventWithCooldown : CodeEvent {
    [SerializeField, NotNull]
    UnityEvent evt;
    [SerializeField]
    float cooldownSeconds = 1.5f;
    [SerializeField]
    TimeScale timeScale = TimeScale.Unity;

    /// <summary>
    /// Starting at negative infinity lets the first invocation always pass the cooldown check.
    /// </summary>
    float _savedTime = float.NegativeInfinity;
    
    public override void onEvent() {
      // Calls blocked by the cooldown do not restart it. With a cooldown of 1.5 and a fire at 10,
      // a call at 11 is ignored and one at 11.5 fires.
      if (timeScale.now() >= _savedTime + cooldownSeconds) {
        _savedTime = timeScale.now();
        evt.Invoke();
      }
    }
  }
}
