/*
 * Runs child events after a delay on the chosen time scale. Each pending delay is tracked, so all
 * of them are cancelled together when the component is disabled, if stopOnDisable is set.
 */
using AdvancedInspector;
using com.beltelor.LORVARELLib.Components.Interfaces;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.dispose;
using JetBrains.Annotations;
using UnityEngine;

namespace Assets.modules.code_events.Events {
  [AddComponentMenu("")]
  public sealed class CodeEventDelayed : CodeEvent, IMB_OnDisable {
    [SerializeField]
    private float delaySeconds;

    [SerializeField, NotNull, CreateDerived]
    private CodeEvent[] codeEvents = CodeEvent.empty;

    [SerializeField]
    private TimeScale timeScale = TimeScale.Unity;

    [SerializeField, Help(HelpType.Info, "If not set, executes events after delay even if this object gets destroyed in the meantime.")]
    private bool runOnSelf = true;

    [SerializeField]
    private bool stopOnDisable;

    private readonly DisposableTracker delayCoroutines = new DisposableTracker();

    public override void onEvent() {
      if (codeEvents.isSet()) {
        // Nothing is scheduled for a null or empty list. Each firing adds its own tracked delay,
        // so firing three times runs the children three times. The owner passed is this component
        // only when runOnSelf is set, and null otherwise.
        delayCoroutines.track(ASync.WithDelay(delaySeconds, () => codeEvents.invoke(), runOnSelf ? this : null, timeScale));
      }
    }

    public void OnDisable() {
      if(stopOnDisable) delayCoroutines.Dispose();
    }
  }
}
