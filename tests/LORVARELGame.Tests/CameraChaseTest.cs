/*
 * Drives a CameraChaseController frame by frame with a fixed 0.02 s step, feeding each returned
 * position back in. The tests check that the camera eases toward a chased transform or fixed point
 * and takes the zoom as its z coordinate. They also check that it follows a target that moves, and
 * that after resetChase it returns linearly to the player and goes back to the None state.
 */
using Assets.modules.camera_chase;
using com.beltelor.LORVARELLib.Functional;
using UnityEngine;
using Xunit;

namespace LORVARELGame.Tests {
  public class CameraChaseTest {
    /// <summary>
    /// Each result becomes the next frame's camera, so the frames add up: 150 frames simulate 3 s.
    /// </summary>
    static Vector3 run(CameraChaseController chase, Vector3 camera, Vector3 player, int frames) {
      for (var i = 0; i < frames; i++) camera = chase.getCameraPos(camera, player, 0.02f);
      return camera;
    }

    /// <summary>
    /// Checks distance within 0.01 instead of exact equality, because the eased positions are float
    /// results.
    /// </summary>
    static void near(Vector3 expected, Vector3 actual) =>
      Assert.True((expected - actual).magnitude < 0.01f, $"expected {expected}, was {actual}");

    [Fact]
    public void chasesMovingTargetThenEasesBackToPlayer() {
      var target = new GameObject("target").transform;
      target.position = new Vector3(10, 5, 0);
      var chase = new CameraChaseController();
      var player = new Vector3(0, 0, -10);

      chase.chase(Either<Transform, Vector3>.Left(target), chaseDuration: 0.3f, zoom: -7);
      // 150 frames (3 s) run well past the 0.3 s chase duration, so the camera should have settled
      // at (10, 5, -7).
      var camera = run(chase, player, player, 150);
      Assert.Equal(CameraChaseController.ChaseState.Chasing, chase.state);
      near(new Vector3(10, 5, -7), camera);

      target.position = new Vector3(-4, 2, 0);
      camera = run(chase, camera, player, 150);
      near(new Vector3(-4, 2, -7), camera);

      chase.resetChase(1f, camera);
      Assert.Equal(CameraChaseController.ChaseState.Returning, chase.state);
      // 25 frames of 0.02 s are 0.5 s of the 1 s reset, so the camera should be at the 0.5 lerp
      // between start and player.
      var halfway = run(chase, camera, player, 25);
      near(Vector3.Lerp(camera, player, 0.5f), halfway);
      // Another 26 frames make 51 in all, which is 1.02 s, past the reset's 1 s, so the state is
      // back to None.
      run(chase, halfway, player, 26);
      Assert.Equal(CameraChaseController.ChaseState.None, chase.state);
    }

    [Fact]
    public void chasesFixedPointAndIgnoresResetWhenNotChasing() {
      var chase = new CameraChaseController();
      chase.resetChase(1f, Vector3.zero);
      Assert.Equal(CameraChaseController.ChaseState.None, chase.state);

      chase.chase(Either<Transform, Vector3>.Right(new Vector3(3, 3, 0)), chaseDuration: 0.5f, zoom: -5);
      // A single frame must move the camera off the origin without reaching (3, 3, -5), which
      // shows it eases rather than jumping.
      var first = chase.getCameraPos(Vector3.zero, Vector3.zero, 0.02f);
      Assert.True(first.magnitude > 0 && first.magnitude < new Vector3(3, 3, -5).magnitude, "eases, does not jump");
      near(new Vector3(3, 3, -5), run(chase, first, Vector3.zero, 200));
    }
  }
}
