/*
 * Component wrapper that owns at most one ContinuousSoundHelper at a time, starting it on demand
 * or on enable and passing stop, fade and volume changes to it.
 */
using JetBrains.Annotations;
using UnityEngine;

namespace Assets.modules.module_sounds {
  public class ContinuousSoundPlayer : MonoBehaviour {
    [SerializeField] ContinuousSoundInfo soundInfo;
    [SerializeField] float defaultPlayVolume = 1;
    [SerializeField] bool playOnEnable;
    ContinuousSoundHelper playingAudio;
    bool playInAllScenes;

    public void init(
      ContinuousSoundInfo soundInfo, bool playOnEnable = false, bool playInAllScenes = false
    ) {
      this.soundInfo = soundInfo;
      this.playOnEnable = playOnEnable;
      this.playInAllScenes = playInAllScenes;
      // When playInAllScenes is set, both this object and each helper it starts survive scene
      // loads.
      if (playInAllScenes) DontDestroyOnLoad(gameObject);
    }

    public void play() { playWithVolume(defaultPlayVolume); }
    public void playWithVolume(float volume) => playWithTarget(gameObject, volume);

    public void playWithTarget(GameObject target, float volume = 1) {
      // Already playing
      if (playingAudio) return;
      playingAudio = ContinuousSoundHelper.playWithVolume(target, soundInfo, volume);
      if (playInAllScenes) DontDestroyOnLoad(playingAudio.gameObject);
    }

    public void fadeOut() { 
      if (playingAudio) {
        playingAudio.fadeOut();
        playingAudio = null;
      }
    }

    public void stop() {
      if (playingAudio) {
        playingAudio.stop();
        playingAudio = null;
      }
    }

    public void OnEnable() {
      if (playOnEnable) {
        play();
      }
    }

    public void setVolume(float volume) {
      if (playingAudio) {
        // This overwrites the multiplier directly; a helper already handed to fadeOut is no longer
        // referenced, so it is unaffected.
        playingAudio.volumeMultiplier = volume;
      }
    }
  }
}
