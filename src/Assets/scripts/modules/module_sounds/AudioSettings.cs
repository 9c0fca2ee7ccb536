using com.beltelor.LORVARELLib.Functional;

namespace Assets.modules.module_sounds {
  public enum AudioType : byte { Sound, Music }

  /// The player's switches for sound effects and for music: sounds of a switched-off type play silent.
  public static class AudioSettings {
    static readonly Ref<bool> sound = Ref.a(true), music = Ref.a(true);

    public static Ref<bool> audioEnabled(AudioType type) => type == AudioType.Music ? music : sound;
  }
}
