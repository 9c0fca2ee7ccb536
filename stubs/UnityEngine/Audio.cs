// Stand-in for Unity's audio (AudioSource, AudioClip, AudioMixerGroup, AudioSettings.dspTime): nothing is heard.
// A source plays its clip from the time it is started (or scheduled for) until the clip's length has passed on
// the frame loop, unless it loops or is stopped.
namespace UnityEngine {
  public class AudioClip : Object {
    public float length { get; private set; }

    /// A clip of `lengthSamples` samples at `frequency` samples a second.
    public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
      new AudioClip { name = name, length = (float) lengthSamples / frequency };
  }

  public static class AudioSettings {
    /// The audio clock, in seconds: real time on the frame loop.
    public static double dspTime => Time.realtimeSinceStartup;
  }

  public class AudioSource : Behaviour {
    public AudioClip clip;
    public Audio.AudioMixerGroup outputAudioMixerGroup;
    public float volume = 1, pitch = 1;
    public bool loop;
    public bool ignoreListenerVolume;
    [System.NonSerialized] double? startedAt;

    public void Play() => startedAt = AudioSettings.dspTime;
    public void PlayScheduled(double time) => startedAt = time;
    public void Stop() => startedAt = null;

    public bool isPlaying =>
      startedAt.HasValue && clip && (loop || AudioSettings.dspTime < startedAt.Value + clip.length);
  }
}

namespace UnityEngine.Audio {
  public class AudioMixerGroup : Object {}
}
