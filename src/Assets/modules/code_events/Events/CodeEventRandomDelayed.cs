/*
 * Each time it fires, runs child events once after a random delay between the two bounds, on the
 * chosen time scale.
 */
using AdvancedInspector;
using com.beltelor.LORVARELLib.Concurrent;
using JetBrains.Annotations;
using UnityEngine;

namespace Assets.modules.code_events.Events {
  [AddComponentMenu("")]
  public sealed class CodeEventRandomDelayed : CodeEvent {
    [SerializeField]
    private float delaySecondsFrom;
    [SerializeField]
    private float delaySecondsTo;

    [SerializeField, NotNull, CreateDerived]
    private CodeEvent[] codeEvents = CodeEvent.empty;

    [SerializeField]
    private TimeScale timeScale = TimeScale.Unity;

    [SerializeField, Help(HelpType.Info, "If not set, executes events after delay even if this object gets destroyed in the meantime.")]
    private bool runOnSelf = true;

    public override void onEvent() {
      // The float Range includes both bounds, so 1 to 3 can give any delay from 1 to 3 seconds.
      // The returned handle is not kept, so nothing here cancels the delay.
      if (codeEvents.isSet())
        ASync.WithDelay(Random.Range(delaySecondsFrom, delaySecondsTo), () => codeEvents.invoke(), runOnSelf ? this : null, timeScale);
    }
  }
}
