/*
 * Shares one PlayerActions instance with its default bindings and pairs the trigger and D-pad
 * actions with enum tags. track turns such a list into a single observable that emits each
 * action's tag on frames where that action is pressed. Each input gets its own stream, and the
 * streams are joined afterwards.
 */
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Reactive;
using InControl;

namespace com.beltelor.LORVARELGame.Components.Controller {
  public static class InputController {
    public static readonly Duration TRIGGER_RESET_DURATION = new Duration(400);

    public static readonly PlayerActions playerActions = PlayerActions.createWithDefaultBindings();

    public enum Trigger : byte { Left, Right }

    /** Make sure that every item in this list has order by appearance in cue card. */
    public static readonly ImmutableList<System.Tpl<PlayerAction, Trigger>> triggersList =
      ImmutableList.Create(
        F.t(playerActions.leftTrigger, Trigger.Left),
        F.t(playerActions.rightTrigger, Trigger.Right)
      );

    public enum DPad : byte { Left, Up, Right, Down }

    /** Make sure that every item in this list has order by appearance in cue card. */
    public static readonly ImmutableList<System.Tpl<PlayerAction, DPad>> dpadList =
      ImmutableList.Create(
        F.t(playerActions.up, DPad.Up),
        F.t(playerActions.right, DPad.Right),
        F.t(playerActions.down, DPad.Down),
        F.t(playerActions.left, DPad.Left)
      );

    /// <summary>
    /// Uses onceEvery(timeout) as the step applied to each input's stream before joining, so the
    /// timeout counts per input, not across all inputs.
    /// </summary>
    public static IObservable<A> track<A>(
      IEnumerable<System.Tpl<PlayerAction, A>> inputs,
      Duration timeout
    ) => track(inputs, a => a.onceEvery(timeout));

    public static IObservable<A> track<A>(
      IEnumerable<System.Tpl<PlayerAction, A>> inputs,
      System.Fn<IObservable<A>, IObservable<A>> processStream = null,
      bool holding = true
    ) {
      // With no processing step, each stream is used unchanged.
      processStream = processStream ?? (a => a);
      var observables = 
        inputs.Select(input => processStream(createStream(input._1, input._2, holding))).ToList();
      return observables.joinAll();
    }

    /// <summary>
    /// Checks the action every frame. When holding is true it emits a on every frame the action is
    /// down; otherwise it emits only on the frame it was first pressed. collect drops the frames
    /// where opt yields nothing.
    /// </summary>
    private static IObservable<A> createStream<A>(
      IInputControl action, A a, bool holding = true
    ) => Observable.everyFrame.collect(_ =>
      holding ? action.IsPressed.opt(a) : action.WasPressed.opt(a)
    );
  }
}
