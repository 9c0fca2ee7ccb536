/*
 * Rotates the transform each frame by the rotation vector times the time that passed on the chosen
 * time scale. reset puts back the local rotation recorded in Start.
 */
using com.beltelor.LORVARELLib.Components.Interfaces;
using com.beltelor.LORVARELLib.Concurrent;
using JetBrains.Annotations;
using UnityEngine;

namespace com.beltelor.LORVARELGame.Components {
  public class RotateAnimation : MonoBehaviour, IMB_Start, IMB_Update {
    public Vector3 rotation;
    public Space space = Space.Self;
    public TimeScale timeScale = TimeScale.Unity;

    Quaternion initial;
    float lastNow;

    public void Start() {
      initial = transform.localRotation;
      lastNow = timeScale.now();
    }

    public void Update() {
      var now = timeScale.now();
      // The time step comes from the chosen time scale, not from Time.deltaTime. For example,
      // rotation (0, 90, 0) with a 0.5 step turns 45 degrees around Y.
      var delta = now - lastNow;
      lastNow = now;
      transform.Rotate(rotation * delta, space);
    }

    [PublicAPI]
    public void reset() { transform.localRotation = initial; }
  }
}
