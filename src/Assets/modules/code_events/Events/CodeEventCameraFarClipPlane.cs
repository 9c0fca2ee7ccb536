/*
 * Overrides or restores the main camera's far clip plane when fired. The first overridden value is
 * kept in a static field that all instances share.
 */
using AdvancedInspector;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.unity_serialization;
using JetBrains.Annotations;
using UnityEngine;

namespace Assets.modules.code_events.Events {
  [AddComponentMenu("")]
  public class CodeEventCameraFarClipPlane : CodeEvent {
    [SerializeField, NotNull]
    private UnityOptionFloat cameraFarClip;

    public override void onEvent() {
      var mainCamera = Camera.main;
      if (mainCamera) {
        // With no value, this restores the saved far clip and clears it. With a value, it
        // overrides the far clip and saves the current one only if nothing is saved yet. Example:
        // far clip 1000, then overrides to 50 and 80, and a restore returns 1000.
        cameraFarClip.value.voidFold(
          delegate {
            foreach (var f in originalCameraFarClip) {
              mainCamera.farClipPlane = f;
            }
            originalCameraFarClip = Option<float>.None;
          },
          cameraClipOverride => {
            if (originalCameraFarClip.isNone) originalCameraFarClip = mainCamera.farClipPlane.some();
            mainCamera.farClipPlane = cameraClipOverride;
          }
        );
      }
    }

    private static Option<float> originalCameraFarClip = Option<float>.None;
  }
}
