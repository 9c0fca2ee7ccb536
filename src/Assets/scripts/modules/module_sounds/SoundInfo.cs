/*
 * Plays one-shot sound effects from a set of clips, borrowing pooled AudioSources and limiting how
 * often each asset can start a sound. play picks a random clip, pitch and volume and starts it
 * through SoundInfoBase.internalPlay. It then binds the pooled source to a scene, so the source is
 * released when that scene unloads or playback ends. Callers get an AudioOperations handle that
 * checks the borrow id before acting, so the handle goes inert once the source is reused.
 */
using System.Collections.Generic;
using AdvancedInspector;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Pools;
using com.beltelor.LORVARELLib.unity_serialization;
using com.beltelor.LORVARELLib.validations;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Audio;

namespace Assets.modules.module_sounds {
  [CreateAssetMenu, AdvancedInspector(true)]
  public partial class SoundInfo : SoundInfoBase {
    [NotNull, NonEmpty, Expandable(true, true), SerializeField] AudioClip[] clips;
    [RangeValue(-3, 3)] [SerializeField] RangeFloat pitchRange = new RangeFloat(1, 1);
    [RangeValue(0, 1)] [SerializeField] RangeFloat volumeRange = new RangeFloat(1, 1);
    public int maxSimultaneousSounds = 4;
    public float delayBetweenSounds = .2f;

    /// <summary>
    /// Static, so every SoundInfo shares the same pooled sources.
    /// </summary>
    static readonly GameObjectPool<PooledSound> pool = GameObjectPool.a(
      GameObjectPool.Init<PooledSound>.noReparenting(
        "Audio sources", 
        () => new GameObject("Pooled Audio Source").AddComponent<PooledSound>()
      )
    );

    public partial struct PlayIn {
      /// <summary>
      /// Selects the scene a sound is tied to: the scene active at play time, no scene, or a given
      /// scene.
      /// </summary>
      public readonly
        OneOf<ActiveScene, AllScenes, Scene> playIn;

      PlayIn(OneOf<ActiveScene, AllScenes, Scene> playIn) { this.playIn = playIn; }

      public static PlayIn activeScene => 
        new PlayIn(new OneOf<ActiveScene, AllScenes, Scene>(default(ActiveScene)));

      public static PlayIn allScenes => 
        new PlayIn(new OneOf<ActiveScene, AllScenes, Scene>(default(AllScenes)));

      public static PlayIn given(Scene scene) => 
        new PlayIn(new OneOf<ActiveScene, AllScenes, Scene>(scene));
    }
    
    public struct AudioOperations {
      public static AudioOperations a(PooledSound pooledSound) =>
        new AudioOperations(pooledSound, pooledSound.id);

      readonly PooledSound pooledSound;
      /// <summary>
      /// Id captured at creation; it matches pooledSound.id only while the same borrow lasts. For
      /// example, the first borrow gives id 1; after release and reborrow the source holds 2, so
      /// this handle reports not playing and ignores stop.
      /// </summary>
      readonly int id;

      AudioOperations(PooledSound pooledSound, int id) {
        this.pooledSound = pooledSound;
        this.id = id;
      }

      public static readonly AudioOperations empty = new AudioOperations(null, 0);

      bool isValid { 
        get {
          return pooledSound && pooledSound.id == id;
        }
      }
      public bool isPlaying { 
        get {
          return isValid && pooledSound.audioSource.isPlaying;
        }
      }
      public void stop() {
        if (isValid) pooledSound.stop();
      }
    }
    /// <summary>
    /// Maps an asset's instance id to how many sounds it started within the last delayBetweenSounds
    /// seconds.
    /// </summary>
    static readonly Dictionary<int, int> activeSounds = new Dictionary<int, int>();

    [PublicAPI]
    public AudioOperations play(float volume = 1f) => 
      play(PlayIn.activeScene, volume, null);

    [PublicAPI]
    public AudioOperations play(AudioMixerGroup group) => 
      play(PlayIn.activeScene, 1f, group);

    [PublicAPI]
    public AudioOperations play(PlayIn playIn, float volume = 1f, AudioMixerGroup mixerGroup = null) {
      var id = GetInstanceID();
      int activeN;
      // A missing entry leaves activeN at 0. With the defaults of 4 and 0.2, a fifth play within
      // 0.2 unscaled seconds of the first is refused, even if the earlier sounds have already
      // ended.
      if (!activeSounds.TryGetValue(id, out activeN) || activeN < maxSimultaneousSounds) {
        var pooledSound = pool.borrow();
        internalPlay(
	        clips.random().get, pooledSound.audioSource, 
          pitch: Random.Range(pitchRange.min, pitchRange.max), 
          volume: Random.Range(volumeRange.min, volumeRange.max) * volume, 
          delay: 0, mixerGroup: mixerGroup
        );

        activeN++;
        activeSounds[id] = activeN;
        // ActiveScene is resolved now, so the sound stops if the scene that was active at play
        // time unloads; AllScenes gives no scene, so the sound never stops for unloads.
        pooledSound.wakeUp(pool, 
          playIn.playIn.fold<Option<Scene>>(
            _ => SceneManager.GetActiveScene().some<Scene>(), 
            _ => F.none_,
            v => v.some<Scene>()
          )
        );
        ASync.WithDelay(delayBetweenSounds, () => activeSounds[id]--, null, TimeScale.UnscaledTime);

        return AudioOperations.a(pooledSound);
      }
      else return default(AudioOperations);
    }

    [AdvancedInspector.Inspect("isPlaying"), UsedImplicitly]
    public void playFromUnityEvent() {
      play();
    }
    /// <summary>
    /// Reports play mode, not whether this sound is playing; it backs the inspector entry for
    /// playFromUnityEvent.
    /// </summary>
    bool isPlaying => Application.isPlaying;
  }

  [System.Serializable]
  public class SoundInfoOption : UnityOption<SoundInfo> {
    [PublicAPI]
    public SoundInfoOption() {}
    [PublicAPI]
    public SoundInfoOption(Option<SoundInfo> value) : base(value) {}
  }

  public static class SoundInfoExts {
    public static void playIfSet(
      this SoundInfo sound, float volume = 1, AudioMixerGroup mixerGroup = null
    ) => playIfSet(sound, SoundInfo.PlayIn.activeScene, volume, mixerGroup);
    
    public static void playIfSet(
      this SoundInfo sound, SoundInfo.PlayIn playIn, float volume = 1, AudioMixerGroup mixerGroup = null
    ) {
      if (sound) sound.play(playIn, volume, mixerGroup);
    }

    public static void playIfSet(this Option<SoundInfo> sound) {
      foreach (var s in sound)
        s.play();
    }
  }

  public abstract class SoundInfoBase : ScriptableObject {
    [SerializeField] AudioType _type = AudioType.Sound;
    [SerializeField] AudioMixerGroup group;

    public AudioType type => _type;
    
    protected void internalPlay(
      AudioClip clip, AudioSource audio, float pitch = 1, float volume = 1, bool loop = false, 
      float delay = 0, AudioMixerGroup mixerGroup = null
    ) {
      audio.clip = clip;
      // A per-call mixer group overrides the asset's own group.
      audio.outputAudioMixerGroup = mixerGroup ? mixerGroup : group;
      audio.pitch = pitch;
      audio.loop = loop;
      // When audio of this type is disabled, the source still plays, at volume 0.
      audio.volume = AudioSettings.audioEnabled(_type).value ? volume : 0;
      if (delay > 0) {
        // Delays use the DSP clock, which ContinuousSoundInfo relies on to chain its loop after
        // the preloop.
        audio.PlayScheduled(UnityEngine.AudioSettings.dspTime + delay);
      }
      else {
        audio.Play();
      }
    }
  }
}
