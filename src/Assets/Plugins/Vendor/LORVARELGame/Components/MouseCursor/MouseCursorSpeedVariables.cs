/*
 * Asset of tuning values for the controller cursor: a curve that shapes how its speed ramps from
 * minimum to maximum, and those two speeds.
 */
using AdvancedInspector;
using System;
using com.beltelor.LORVARELLib.Data;
using UnityEngine;

namespace com.beltelor.LORVARELGame.Components.MouseCursor {
  [Serializable]
  [CreateAssetMenu(menuName = "Mouse Cursor Speed")]
  [AdvancedInspector(true)]
  public class MouseCursorSpeedVariables : ScriptableObject {
    public AnimationCurve animCurve = AnimationCurve.EaseInOut(0f, 0, 1f, 1f);
    public float minCursorMovementSpeed = 15;
    public float maxCursorMovementSpeed = 35;
  }
}
