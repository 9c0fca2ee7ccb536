namespace Assets.modules.module_sounds {
  public partial class SoundInfo {
    /// Where a sound plays (SoundInfo.PlayIn): it stops when the scene active at its start unloads.
    public struct ActiveScene {}
    /// Where a sound plays (SoundInfo.PlayIn): it plays on through scene loads.
    public struct AllScenes {}
  }
}
