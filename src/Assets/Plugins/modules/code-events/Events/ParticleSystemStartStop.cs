/*
 * Plays or stops the referenced particle system, depending on the ShouldStart flag.
 */
using UnityEngine;

namespace Assets.modules.code_events.Events {
  [AddComponentMenu("")]
  public class ParticleSystemStartStop : CodeEvent {
    public ParticleSystem ParticleSystem = null;
    public bool ShouldStart = false;

    public override void onEvent() {      
      if (ShouldStart) ParticleSystem.Play();
      else ParticleSystem.Stop();
    }
  }
}
