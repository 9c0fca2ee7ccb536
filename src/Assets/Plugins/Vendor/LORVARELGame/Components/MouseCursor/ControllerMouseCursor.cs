/*
 * Moves an on-screen cursor with controller input and turns the A action into UI pointer events at
 * the cursor's position. The MonoBehaviour holds the serialized references and forwards Update to
 * an event. Init wires it up: it reparents the cursor onto the current root canvas and scales the
 * speed settings. It also attaches the per-frame handler only while a controller is connected and
 * enabled is true. The cursor position is kept as a ScreenPosition in a reactive ref that starts
 * at the screen centre.
 */
using com.beltelor.LORVARELGame.Components.Controller;
using com.beltelor.LORVARELLib.Components.Interfaces;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Reactive;
using JetBrains.Annotations;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace com.beltelor.LORVARELGame.Components.MouseCursor {
  public class ControllerMouseCursor : MonoBehaviour, IMB_Update {

    [SerializeField, NotNull] MouseCursorSpeedVariables cursorSpeed;
    [SerializeField, NotNull] RectTransform mouseCursorTransform;
    [SerializeField, NotNull] Canvas canvas;

    /// <summary>
    /// Raised from Update; it is null while no handler is attached, so Update then does nothing.
    /// </summary>
    event System.Action onUpdate;

    public void Update() {
      onUpdate?.Invoke();
    }

    public class Init {
      private readonly ControllerMouseCursor backing;
      private readonly IRxVal<Canvas> rootCanvas;
      private readonly int sortingLayerID;
      private readonly float minCursorMovementSpeed;
      private readonly float maxCursorMovementSpeed;

      public readonly IRxRef<bool> enabled = RxRef.a(false);
      public IRxVal<ScreenPosition> cursorPosition => _cursorPosition;
      readonly IRxRef<ScreenPosition> _cursorPosition
        = RxRef.a(new ScreenPosition(new Vector2(Screen.width/2f, Screen.height/2f)));

      private float speedCurveTime;
      private float currentCursorMovementSpeed;

      public Init(ControllerMouseCursor backing, IRxVal<Canvas> rootCanvas, int sortingLayerID) {
        this.backing = backing;
        this.rootCanvas = rootCanvas;
        this.sortingLayerID = sortingLayerID;
        // Each time the root canvas changes, the cursor is moved under it and keeps its local
        // position, rotation and scale rather than its world ones.
        rootCanvas.subscribe(backing.gameObject, c => backing.mouseCursorTransform.SetParent(c.transform, false));

        // Speeds are divided by 20: the defaults 15 and 35 become 0.75 and 1.75 screen heights per
        // second.
        minCursorMovementSpeed = backing.cursorSpeed.minCursorMovementSpeed / 20;
        maxCursorMovementSpeed = backing.cursorSpeed.maxCursorMovementSpeed / 20;
        currentCursorMovementSpeed = minCursorMovementSpeed;
        // Zipping with and2 yields true only while a controller is connected and enabled is true
        // at the same time.
        ControllerIsConnected.isConnected.zip(enabled, F.and2)
          .subscribe(backing.gameObject, setEnabled);
      }

      /// <summary>
      /// Assigning with = replaces any handler already attached, so repeated true values don't
      /// stack. The sorting layer is set again on every change, whichever way it goes.
      /// </summary>
      private void setEnabled(bool enabled) {
        backing.canvas.sortingLayerID = sortingLayerID;
        backing.gameObject.SetActive(enabled);
        if (enabled) backing.onUpdate = onUpdate;
        else backing.onUpdate -= onUpdate;
      }

      /// <summary>
      /// Reused every frame; RaycastAll clears it before filling it.
      /// </summary>
      private readonly System.Collections.Generic.List<RaycastResult> raycastResults =
        new System.Collections.Generic.List<RaycastResult>();

      private void onUpdate() {
        var a = InputController.playerActions.a;
        var controller = InputController.playerActions;
        // The cursor does not move while A is held or B is active, so pressing does not drag the
        // cursor.
        if (!a.IsPressed && !controller.b) {
          var horizontal = controller.horizontal.Value;
          var vertical = controller.vertical.Value;
          if (!Mathf.Approximately(horizontal, 0) || !Mathf.Approximately(vertical, 0)) {
            speedCurveTime += Time.unscaledDeltaTime;
            var position = _cursorPosition.value.position;
            // The step is Screen.height × speed × frame time. At speed 0.75 on a 1080-pixel screen
            // at 60 fps, it moves 1080 × 0.75 / 60 = 13.5 pixels, then is clamped to the screen.
            var move = Screen.height / (1f/currentCursorMovementSpeed) * Time.unscaledDeltaTime;
            position.x = Mathf.Clamp(position.x + move * horizontal, 0, Screen.width - 1);
            position.y = Mathf.Clamp(position.y + move * vertical, 0, Screen.height - 1);
            _cursorPosition.value = new ScreenPosition(position);
            Vector2 localPosition;
            // Converts the screen point into the root canvas's local space using that canvas's
            // camera, so the cursor graphic lines up with the position.
            RectTransformUtility.ScreenPointToLocalPointInRectangle(
              (RectTransform) rootCanvas.value.transform, position, rootCanvas.value.worldCamera, out localPosition);
            backing.mouseCursorTransform.localPosition = localPosition;

            // Speeds up the longer the stick is held. The curve is read at the time since movement
            // began, and the result blends min to max. With the default curve, one second of
            // holding reaches max. The new speed takes effect on the next frame.
            currentCursorMovementSpeed= Mathf.SmoothStep(minCursorMovementSpeed,maxCursorMovementSpeed,
              backing.cursorSpeed.animCurve.Evaluate(speedCurveTime));
          }
          else {
            // With no stick input, speed and ramp time reset, so the next move starts slow again.
            currentCursorMovementSpeed = minCursorMovementSpeed;
            speedCurveTime = 0;
          }
        }
        // Raycasts the UI at the cursor, and only the first hit gets events, passed up its parent
        // chain to a handler. A press sends pointer-down; a release sends pointer-up and then
        // click.
        if (a.WasPressed || a.WasReleased) {
          var eventData = new PointerEventData(EventSystem.current) {
            position = _cursorPosition.value.position, button = PointerEventData.InputButton.Left,
          };
          EventSystem.current.RaycastAll(eventData, raycastResults);
          if (raycastResults.Any()) {
            var gameObj = raycastResults.First().gameObject;
            if (a.WasPressed) {
              ExecuteEvents.ExecuteHierarchy(gameObj, eventData, ExecuteEvents.pointerDownHandler);
            }
            if (a.WasReleased) {
              ExecuteEvents.ExecuteHierarchy(gameObj, eventData, ExecuteEvents.pointerUpHandler);
              ExecuteEvents.ExecuteHierarchy(gameObj, eventData, ExecuteEvents.pointerClickHandler);
            }
          }
        }
      }
    }
  }
}
