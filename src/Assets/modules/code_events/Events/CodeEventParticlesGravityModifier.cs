/*
 * Sets the gravity modifier multiplier on the target particle system's main module when fired.
 */
using AdvancedInspector;
using JetBrains.Annotations;
using UnityEngine;

namespace Assets.modules.code_events.Events {
  [AddComponentMenu("")]
  public class CodeEventParticlesGravityModifier : CodeEvent {
    [SerializeField, NotNull]
    private ParticleSystem target;
    [SerializeField]
    private float value;

    public override void onEvent() {
      // main is a module struct, and setting a property on this copy still writes through to the
      // particle system.
      var main = target.main;
      main.gravityModifierMultiplier = this.value;
    }
  }
}
