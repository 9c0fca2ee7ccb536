/*
 * Lets a serialized tween callback fire a list of code events, so a tween can trigger game logic
 * at a chosen point of its playback.
 */
using System;
using AdvancedInspector;
using com.beltelor.LORVARELLib.Tween.fun_tween;
using com.beltelor.LORVARELLib.Tween.fun_tween.serialization;
using com.beltelor.LORVARELLib.Tween.fun_tween.serialization.tween_callbacks;
using JetBrains.Annotations;
using UnityEngine;

namespace Assets.modules.code_events.Events {
  public class Callback_CodeEvent : SerializedTweenCallback {
    [SerializeField] 
    private InvokeOn _invokeOn;
    [SerializeField, NotNull, CreateDerived]
    private CodeEvent[] _onEvent = CodeEvent.empty;

    protected override TweenCallback createCallback() {
      return new TweenCallback(evt => {
        // shouldInvoke, from the base class, checks the tween callback event against the chosen
        // InvokeOn setting; the events run only when that check passes.
        if (shouldInvoke(_invokeOn, evt)) _onEvent.invoke();
      });
    }

    public override string ToString() { return String.Format("Code Event @ {0}", this._invokeOn); }
  }
}
