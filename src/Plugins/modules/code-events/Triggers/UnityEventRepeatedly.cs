/*
 * Once start is called from outside, a coroutine runs the code events and the UnityEvent after
 * each delay in intervals in turn, then loops back to the first delay or stops after the last one,
 * depending on loop. stop, which start also calls, ends it.
 */
using UnityEngine;
using UnityEngine.Events;
using System.Collections;
using Assets.modules.code_events.Events;
using com.beltelor.LORVARELLib.Extensions;
using UnityEngine.Serialization;
using static Assets.modules.code_events.Events.CodeEventExts;
using JetBrains.Annotations;
using AdvancedInspector;

namespace Assets.modules.code_events.Triggers {
  /// <summary>
  /// Use WaitForSeconds to repeatedly run a UnityEvent
  /// </summary>
  public class UnityEventRepeatedly : MonoBehaviour {
    [SerializeField, NotNull, CreateDerived] CodeEvent[] codeEvent = CodeEvent.empty;
    [SerializeField, FormerlySerializedAs("onInterval")] UnityEvent unityEvent;
    [SerializeField] float[] intervals = {1f};
    [SerializeField] bool loop = true;
    [SerializeField] bool invokeBeforeDelay;

    WaitForSeconds[] cachedIntervals;

    public void start() {
      // The WaitForSeconds objects are built on the first start only, so later edits to intervals
      // are not picked up.
      if (cachedIntervals == null)
        cachedIntervals = intervals.map(f => new WaitForSeconds(f));

      if (cachedIntervals.Length == 0) {
        Debug.LogError($"{nameof(cachedIntervals)} must contain at least one element");
      }
      else {
        stop();
        StartCoroutine(run());
      }
    }

    public void stop() {
      StopAllCoroutines();
    }

    IEnumerator run() {
      if (invokeBeforeDelay) invokeEvents();
      
      int index = 0;

      while (true) {
        // Example with intervals {1, 2}, loop off and invokeBeforeDelay on: events run at 0, 1 and
        // 3 seconds, then the coroutine ends.
        yield return cachedIntervals[index];
        index++;
        invokeEvents();

        if (index >= cachedIntervals.Length) {
          index = 0;
          
          // if not looping end the sequence
          if (!loop) {
            break;
          }
        }
      }
    }

    void invokeEvents() {
      codeEvent.invoke();
      unityEvent.Invoke();
    }
  }
}
