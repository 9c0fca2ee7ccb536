/*
 * Fires its child events after waiting a set number of frames, using a coroutine started on this
 * component.
 */
using System.Collections;
using AdvancedInspector;
using JetBrains.Annotations;
using UnityEngine;

namespace Assets.modules.code_events.Events {
  public class AfterFramesCodeEvent : CodeEvent {
    [SerializeField]
    private uint skipFrames = 1;

    [SerializeField, CreateDerived, NotNull]
    private CodeEvent[] onFrame = CodeEvent.empty;

    public override void onEvent() { StartCoroutine(onFrameCoroutine()); }

    private IEnumerator onFrameCoroutine() {
      // Each null yield waits one frame; with skipFrames at 0 the loop is skipped and the children
      // run at once.
      for (var i = 0; i < skipFrames; i++) {
        yield return null;
      }
      onFrame.invoke();
    }
  }
}
