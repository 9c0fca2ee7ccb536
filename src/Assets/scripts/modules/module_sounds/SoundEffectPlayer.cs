/*
 * Component that plays its SoundInfo, scaling the volume by a global position-to-volume function,
 * either on demand or when enabled.
 */
using com.beltelor.LORVARELLib.Components.Interfaces;
using JetBrains.Annotations;
using UnityEngine;

namespace Assets.modules.module_sounds {
  public class SoundEffectPlayer : MonoBehaviour, IMB_OnEnable {
    [SerializeField] SoundInfo soundInfo;
    [SerializeField] bool playOnEnable;
    
    public delegate float VolumeFromPosition(Vector3 position);
    
    /// <summary>
    /// Shared by every player; the default gives full volume for any position.
    /// </summary>
    public static VolumeFromPosition volumeFromPosition = 
      _ => 1f;
    
    [UsedImplicitly]
    public void play() => playAtPosition(transform.position);

    [UsedImplicitly]
    public void playWithVolume(float volume) {
      // Does nothing if no SoundInfo is assigned.
      if (soundInfo) soundInfo.play(volume);
    }

    protected void playAtPosition(Vector3 position) => playWithVolume(volumeFromPosition(position));
    public void OnEnable() {
      if (playOnEnable) play();
    }
  }
}
