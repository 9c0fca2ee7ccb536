/*
 * Tests gamepad handling built on InControl. Attaching or detaching a pad toggles on-screen hints,
 * and a held D-pad direction keeps reporting presses. The left stick moves a controller mouse
 * cursor that clicks the UI beneath it, stays inside the screen and is hidden while no pad is
 * attached. Each test builds its own GameObjects and advances time through EngineHost frames.
 * Dispose detaches every device, clears held keys and destroys the objects, so no state carries
 * over to the next test.
 */
using System;
using System.Collections.Generic;
using com.beltelor.LORVARELGame.Components.Controller;
using com.beltelor.LORVARELGame.Components.MouseCursor;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Reactive;
using InControl;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

namespace LORVARELGame.Tests {
  public class GamepadTest : IDisposable {
    /// <summary>
    /// The pad does nothing until a test attaches it with InputManager.AttachDevice.
    /// </summary>
    readonly InputDevice pad = new InputDevice("pad");
    readonly GameObject canvasGo = new GameObject("canvas", typeof(RectTransform));
    GameObject cursorGo;
    Transform pointer;

    public void Dispose() {
      // The device list is copied first because detaching changes the collection being enumerated.
      foreach (var d in new List<InputDevice>(InputManager.Devices)) InputManager.DetachDevice(d);
      Keyboard.held.Clear();
      Object.Destroy(canvasGo);
      // cursorGo exists only when enabledCursor ran. Unity's bool conversion is false for a
      // missing or destroyed object.
      if (cursorGo) Object.Destroy(cursorGo);
    }

    /// <summary>
    /// Adds an EventSystem if the scene has none, then builds the cursor with its private fields
    /// set by name. It keeps the pointer transform for later assertions and switches the cursor on,
    /// so it reacts to input.
    /// </summary>
    ControllerMouseCursor.Init enabledCursor() {
      if (!EventSystem.current) new GameObject("events").add<EventSystem>();
      cursorGo = new GameObject("cursor");
      var cursor = cursorGo.add<ControllerMouseCursor>()
        .set("cursorSpeed", ScriptableObject.CreateInstance<MouseCursorSpeedVariables>())
        .set("mouseCursorTransform", pointer = new GameObject("pointer", typeof(RectTransform)).transform)
        .set("canvas", cursorGo.add<Canvas>());
      var init = new ControllerMouseCursor.Init(cursor, RxRef.a(canvasGo.add<Canvas>()), 3);
      init.enabled.value = true;
      return init;
    }

    [Fact]
    public void attachingAPadShowsHintsAndTracksItsDPad() {
      var hints = new GameObject("hints");
      var hint = new GameObject("hint");
      hint.transform.SetParent(hints.transform);
      hints.add<DisableChildrenOnInactiveController>();
      var presses = new List<InputController.DPad>();
      // The subscription is tied to the hints object, which gets destroyed at the end of the test.
      InputController.track(InputController.dpadList, InputController.TRIGGER_RESET_DURATION).subscribe(hints, presses.Add);
      // With no pad attached, one frame is enough for the hint child to be disabled.
      EngineHost.frame(0.25f);
      Assert.False(hint.activeSelf);

      InputManager.AttachDevice(pad);
      Assert.True(hint.activeSelf);
      pad.setValue(InputControlType.DPadUp, 1);
      // Holding Up across these frames yields three Up values rather than one, so a held direction
      // repeats.
      EngineHost.run(1.25f, 0.25f);
      Assert.Equal(new[] { InputController.DPad.Up, InputController.DPad.Up, InputController.DPad.Up }, presses);

      InputManager.DetachDevice(pad);
      Assert.False(hint.activeSelf);
      Object.Destroy(hints);
    }

    [Fact]
    public void stickMovesCursorAndAClicksWhatIsUnderIt() {
      var button = new GameObject("button", typeof(RectTransform), typeof(Image));
      button.transform.SetParent(canvasGo.transform, false);
      ((RectTransform) button.transform).sizeDelta = new Vector2(40, 40);
      // The button is placed where the cursor ends up after one 0.1 s frame of full right stick,
      // so pressing A lands on it.
      button.transform.localPosition = new Vector3(1041, 540);
      var clicks = 0;
      button.uiClick().subscribe(button, _ => clicks++);
      var init = enabledCursor();
      InputManager.AttachDevice(pad);
      Assert.True(cursorGo.activeSelf);

      pad.setValue(InputControlType.LeftStickRight, 1);
      EngineHost.frame(0.1f);
      // The stick is released right after that single frame, so the position read below reflects
      // exactly one frame of movement.
      pad.setValue(InputControlType.LeftStickRight, 0);
      var position = init.cursorPosition.value.position;
      // The third argument is xUnit's decimal precision, so values equal to two places pass.
      Assert.Equal(1041, position.x, 2);
      Assert.Equal(540, position.y, 2);
      // The pointer is reparented under the game canvas, and its local position mirrors the cursor
      // position.
      Assert.Equal(canvasGo.transform, pointer.parent);
      Assert.Equal(position, (Vector2) pointer.localPosition);

      pad.setValue(InputControlType.Action1, 1);
      EngineHost.frame(0.1f);
      // Pressing A alone does not click. The click fires on release, in the following frame.
      Assert.Equal(0, clicks);
      pad.setValue(InputControlType.Action1, 0);
      EngineHost.frame(0.1f);
      Assert.Equal(1, clicks);
      Assert.Equal(position, init.cursorPosition.value.position);
    }

    [Fact]
    public void cursorStaysOnScreen() {
      var init = enabledCursor();
      InputManager.AttachDevice(pad);
      pad.setValue(InputControlType.LeftStickRight, 1);
      pad.setValue(InputControlType.LeftStickUp, 1);
      EngineHost.run(3, 0.1f);
      // Three seconds of full right and up push the cursor to the top-right pixel, where it is
      // clamped at width - 1 and height - 1.
      Assert.Equal(new Vector2(Screen.width - 1, Screen.height - 1), init.cursorPosition.value.position);
    }

    [Fact]
    public void cursorIsHiddenAndStillWithoutAPad() {
      var init = enabledCursor();
      var start = init.cursorPosition.value.position;
      // A held arrow key without a pad leaves the cursor hidden and unmoved.
      Keyboard.held.Add(Key.RightArrow);
      EngineHost.run(0.5f, 0.1f);
      Assert.False(cursorGo.activeSelf);
      Assert.Equal(start, init.cursorPosition.value.position);

      // Once a pad is attached, the right arrow that is still held moves the cursor right within a
      // single frame.
      InputManager.AttachDevice(pad);
      EngineHost.frame(0.1f);
      Assert.True(init.cursorPosition.value.position.x > start.x);
    }
  }
}
