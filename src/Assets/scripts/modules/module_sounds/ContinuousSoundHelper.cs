/*
 * Drives one looping sound on its own GameObject, with a volume that follows a target object.
 * playWithVolume creates the object and calls init, which starts playback through
 * ContinuousSoundInfo and keeps the returned loop AudioSource. Each LateUpdate recomputes the
 * volume from the target's distance to the main camera, volumeMultiplier and the audio setting for
 * the sound's type. Once the target is gone or inactive, or has been cleared by stop or fadeOut,
 * the volume ramps down and the object destroys itself.
 */
using System;
using com.beltelor.LORVARELLib.Components.Interfaces;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using UnityEngine;

namespace Assets.modules.module_sounds {
  public class ContinuousSoundHelper : MonoBehaviour, IMB_LateUpdate {
    Transform target;
    ContinuousSoundInfo soundInfo;
    AudioSource audio;
    /// <summary>
    /// Read every frame, so toggling the setting mutes or restores the sound while it plays.
    /// </summary>
    Val<bool> audioEnabled;

    [NonSerialized] public float volumeMultiplier = 1;

    public void init(GameObject go, ContinuousSoundInfo soundInfo, float volumeMultiplier) {
      target = go.transform;
      this.soundInfo = soundInfo;
      this.volumeMultiplier = volumeMultiplier;
      audioEnabled = AudioSettings.audioEnabled(soundInfo.type);
      audio = soundInfo.play(gameObject, calculateVolume());
    }
    
    float settingsVolumeMultiplier => audioEnabled.value ? 1 : 0;    
    float calculateVolume() => soundInfo.calculateVolume(target.position) * volumeMultiplier * settingsVolumeMultiplier;

    public void LateUpdate() {
      if (target && target.gameObject.activeInHierarchy && audio) {
        audio.volume = calculateVolume();
      }
      // Gameobject was destroyed
      else {
        // The ramp runs at 10 per unscaled second, so a volume of 1 reaches silence in 0.1s;
        // destruction happens on the first frame the volume is under the threshold.
        if (audio.volume < 0.000001f) {
          Destroy(gameObject);
        }
        audio.volume = Mathf.MoveTowards(audio.volume, 0, Time.unscaledDeltaTime * 10);
      }
    }

    /// <summary>
    /// Clearing target sends LateUpdate into the fade-and-destroy branch.
    /// </summary>
    public void stop() { target = null; }

    public void fadeOut(float duration = .2f) {
      StartCoroutine(fadeOutEnumerator(duration));
    }

    System.Collections.IEnumerator fadeOutEnumerator(float duration) {
      var startMultiplier = volumeMultiplier;
      foreach (var p in new CoroutineInterval(duration.seconds(), TimeScale.UnscaledTime)) {
        volumeMultiplier = Mathf.Lerp(startMultiplier, 0, p.value);
        yield return null;
      }
      volumeMultiplier = 0;
      stop();
    }

    public static ContinuousSoundHelper playWithVolume(
      GameObject target, ContinuousSoundInfo soundInfo, float volume
    ) {
      var comp = new GameObject("Continuous Sound").AddComponent<ContinuousSoundHelper>();
      if (soundInfo.type == AudioType.Music) comp.dontDestroyOnLoad();
      comp.init(target, soundInfo, volume);
      return comp;
    }
  }
}
