namespace com.beltelor.LORVARELLib.Tween.fun_tween.serialization.tween_callbacks {
  /// In which playback direction a tween callback runs.
  public enum InvokeOn : byte { Forward, Backward, Both }
}
