/*
 * Tests components that react to what EngineHost delivers. A view event follows render calls frame
 * by frame, and a collision component runs start, while and end events. A tween callback fires
 * only when the tween plays forward across its time, and a rotation animation turns each frame and
 * can be reset. Counter components count how often each configured event ran, and set assigns
 * fields by name.
 */
using Assets.modules.code_events.Events;
using Assets.modules.code_events.Triggers;
using com.beltelor.LORVARELGame.Components;
using com.beltelor.LORVARELLib.Tween.fun_tween.serialization.manager;
using com.beltelor.LORVARELLib.Tween.fun_tween.serialization.tween_callbacks;
using UnityEngine;
using Xunit;

namespace LORVARELGame.Tests {
  /// Triggers and events driven by what the host delivers: render callbacks, contacts, tweens.
  public class CodeEventHostTest {
    [Fact]
    public void cameraViewEventsFollowWhatTheCameraRenders() {
      var camera = new GameObject("camera") { tag = "MainCamera" }.add<Camera>();
      var go = new GameObject("enemy");
      var renderer = go.add<Renderer>();
      Counter entered = go.add<Counter>(), left = go.add<Counter>();
      go.add<EventInOutOfCameraView>().set("inCameraView", entered.asEvents).set("outOfCameraView", left.asEvents);

      // Renders the enemy only when seen, then advances one frame; whether the enemy is in view is
      // decided per frame from these render calls.
      void frame(bool seen) {
        if (seen) EngineHost.render(camera, renderer);
        EngineHost.frame(0.02f);
      }
      frame(false);
      frame(true);
      frame(true);
      frame(true);
      // Three seen frames after an unseen one give a single enter and no exit: the first unseen
      // frame does not count as leaving.
      Assert.Equal((1, 0), (entered.count, left.count));
      frame(false);
      frame(false);
      // Two unseen frames after the seen ones produce exactly one exit.
      Assert.Equal((1, 1), (entered.count, left.count));
      Object.Destroy(camera.gameObject);
    }

    [Fact]
    public void whileCollidingRunsStartWhileAndEnd() {
      var go = new GameObject("body");
      // Fields are set while the object is inactive, and the object is activated only after set
      // has filled them in.
      go.SetActive(false);
      go.add<Rigidbody2D>();
      var self = go.add<Collider2D>();
      Counter start = go.add<Counter>(), during = go.add<Counter>(), end = go.add<Counter>();
      // The mask 1 << 8 selects layer 8, the layer the ground is put on below.
      go.add<UnityEventWhileColliding>().set("layerMask", (LayerMask) (1 << 8)).set("durationInFrames", 1)
        .set("startCollidingCodeEvents", start.asEvents).set("whileCollidingCodeEvents", during.asEvents)
        .set("endCollidingCodeEvents", end.asEvents);
      go.SetActive(true);
      var ground = new GameObject("ground") { layer = 8 }.add<Collider2D>();

      EngineHost.contactEnter2D(self, ground);
      // 0.1 s in 0.02 s steps is 5 frames: start runs once and while runs once per frame.
      EngineHost.run(0.1f, 0.02f);
      Assert.Equal(1, start.count);
      Assert.Equal(5, during.count);
      EngineHost.contactExit2D(self, ground);
      EngineHost.run(0.1f, 0.02f);
      // After the exit, while runs once more (5 becomes 6) and end runs once.
      Assert.Equal((1, 6, 1), (start.count, during.count, end.count));
    }

    [Fact]
    public void tweenCallbackRunsCodeEventsInItsDirection() {
      var go = new GameObject("tween");
      var counter = go.add<Counter>();
      var callback = go.add<Callback_CodeEvent>().set("_invokeOn", InvokeOn.Forward).set("_onEvent", counter.asEvents);
      // The manager has a single element whose callback sits at 0.5 s.
      var manager = go.add<FunTweenManager>().set("_elements", new[] {
        new FunTweenManager.Element { time = 0.5f, callback = callback }
      });
      var control = go.add<CodeEventControlFunTween>().set("_manager", manager)
        .set("_action", FunTweenManager.Action.PlayForwards);

      control.onEvent();
      // The first 0.4 s stop short of the callback's 0.5 s, and the next 0.7 s pass it, so it runs
      // once.
      EngineHost.run(0.4f, 0.1f);
      Assert.Equal(0, counter.count);
      EngineHost.run(0.7f, 0.1f);
      Assert.Equal(1, counter.count);
      // Playing backwards crosses 0.5 s again, but the callback is set to Forward, so the count
      // stays at 1.
      manager.run(FunTweenManager.Action.PlayBackwards);
      EngineHost.run(1.1f, 0.1f);
      Assert.Equal(1, counter.count);
    }

    [Fact]
    public void rotateAnimationTurnsEachFrameAndResets() {
      var rotate = new GameObject("fan").add<RotateAnimation>();
      rotate.rotation = new Vector3(0, 0, 90);
      // Two half-second frames end at 45 degrees, half the 90 set as rotation; reset puts the z
      // angle back to 0.
      EngineHost.frame(0.5f);
      EngineHost.frame(0.5f);
      Assert.Equal(45, rotate.transform.eulerAngles.z, 3);
      rotate.reset();
      Assert.Equal(0, rotate.transform.eulerAngles.z, 3);
    }
  }
}
