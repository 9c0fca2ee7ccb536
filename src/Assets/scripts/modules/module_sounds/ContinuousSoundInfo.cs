/*
 * Asset describing a looping sound with an optional intro clip and a distance falloff curve. play
 * starts both clips on the given object, and calculateVolume turns the distance from the main
 * camera into the volume that ContinuousSoundHelper applies each frame.
 */
using AdvancedInspector;
using JetBrains.Annotations;
using UnityEngine;

namespace Assets.modules.module_sounds {
  [CreateAssetMenu] [AdvancedInspector(true)]
  public class ContinuousSoundInfo : SoundInfoBase {
    [SerializeField] AudioClip optionalPreloop;
    [SerializeField] AudioClip loop;
    [SerializeField] AnimationCurve curve;
    [SerializeField] float maxDistance = 50;

    public AudioSource play(GameObject go, float volume) {
      var preloopDelay = 0f;
      if (optionalPreloop) {
        preloopDelay = optionalPreloop.length;
        internalPlay(optionalPreloop, go.AddComponent<AudioSource>(), loop: false, 
          volume: volume);
      }
      var audio = go.AddComponent<AudioSource>();
      // The loop is scheduled on the DSP clock after the preloop's length so that it follows the
      // intro; only the loop source is returned, so later volume changes reach only the loop.
      internalPlay(loop, audio, loop: true, delay: preloopDelay, volume: volume);
      return audio;
    }
    
    public float calculateVolume(Vector3 position) => 
      calculateVolume(position, curve, maxDistance);

    public static float calculateVolume(
      Vector3 position, AnimationCurve curve, float maxDistance
    ) {
      var tr = CameraFinder.mainCameraPos;
      var distance = tr - position;
      // Only x and y of the offset count. For example, an offset of (30,40,5) gives 50, and with
      // maxDistance 50 the curve is read at 1.
      var v = curve.Evaluate(((Vector2) distance).magnitude / maxDistance);
      // If the volume would be too small to be noticable, just ignore it.
      if (v < .02) v = 0;
      return v;
    }

    static class CameraFinder {
      static Camera camera;

      // Vector3 is a struct so we get a copy out... sad :(
      public static Vector3 mainCameraPos => 
        mainCamera ? mainCamera.transform.position : Vector3.zero;

      static Camera mainCamera {
        get {
          if (camera == null) {
            if (Camera.main != null) {
              camera = Camera.main;
            }
          }
          return camera;
        }
      }
    }
  }
}
