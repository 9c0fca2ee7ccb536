/*
 * A small state machine that computes where the camera should be while it follows a target and
 * then while it glides back to the player camera position. chase moves it from None to Chasing,
 * resetChase from Chasing to Returning, and getCameraPos moves it from Returning back to None once
 * the return finishes.
 */
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using UnityEngine;

namespace Assets.modules.camera_chase {
  public class CameraChaseController {
    Either<Transform, Vector3> target;
    float chaseDuration;
    float zoom;

    public enum ChaseState: byte
    {
      None,
      Chasing,
      Returning
    }

    public ChaseState state { get; private set; } = ChaseState.None;

    float resetDuration;
    float resetProgressTime;
    Vector3 resetStartPos;

    /// <summary>
    /// SmoothDamp's running velocity, carried between frames while chasing and zeroed by resetChase
    /// so that a later chase starts from rest.
    /// </summary>
    Vector3 cameraChaseVelocity;
    
    public void chase(Either<Transform, Vector3> target, float chaseDuration, float zoom) {
      this.chaseDuration = chaseDuration;
      this.target = target;
      this.zoom = zoom;

      state = ChaseState.Chasing;
    }

    public void resetChase(float duration, Vector3 resetStartPos) {
      // A reset is ignored unless a chase is active, so calling it while idle or already returning
      // keeps the current return running.
      if (state != ChaseState.Chasing) return;
      this.resetStartPos = resetStartPos;
      resetDuration = duration;
      resetProgressTime = 0;
      state = ChaseState.Returning;
      cameraChaseVelocity = Vector3.zero;
    }

    public Vector3 getCameraPos(Vector3 currentCameraPos, Vector3 playerCamPos, float deltaTime) {
      // In the None state neither branch runs, so the method returns Vector3.zero; callers should
      // read state before they use the result.
      Vector3 newCameraPos = Vector3.zero;
      
      if (state == ChaseState.Chasing) {
        // A Transform target is read on every call, so the camera follows a moving object; a
        // Vector3 target stays fixed. In both cases the position is passed through withZ(zoom).
        var targetPos = target.fold(t => t.position, a => a).withZ(zoom);
        newCameraPos = Vector3.SmoothDamp(currentCameraPos, targetPos, ref cameraChaseVelocity,
          chaseDuration, float.PositiveInfinity, deltaTime);
      } else if (state == ChaseState.Returning) {
        resetProgressTime += deltaTime;
        // Worked example: with resetDuration 0.5 and deltaTime 0.1 per call, progress goes 0.2,
        // 0.4 and so on, and reaches 1 on the fifth call.
        float progress = resetProgressTime / resetDuration;
        // playerCamPos is read on each call, so the return tracks a player who is moving.
        // Vector3.Lerp clamps progress to 1, so overshooting lands exactly on the player camera.
        newCameraPos = Vector3.Lerp(resetStartPos, playerCamPos, progress);
        if (progress >= 1) {
          state = ChaseState.None;
        }
      }

      return newCameraPos;
    }
  }
}
