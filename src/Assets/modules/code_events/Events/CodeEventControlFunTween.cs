/*
 * Runs the chosen action on the assigned tween manager when the event fires.
 */
using com.beltelor.LORVARELLib.Tween.fun_tween.serialization.manager;
using JetBrains.Annotations;
using UnityEngine;

namespace Assets.modules.code_events.Events {
  public class CodeEventControlFunTween : CodeEvent {
    [SerializeField, NotNull]
    private FunTweenManager _manager;
    [SerializeField]
    private FunTweenManager.Action _action;

    public override void onEvent() { _manager.run(this._action); }
  }
}
