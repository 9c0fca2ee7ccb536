/*
 * Shared base for events that change one Animator parameter. It holds the animator and the
 * parameter name, and each subclass reports its parameter type so the inspector lists only
 * matching names.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using AdvancedInspector;
using UnityEngine;
using AnimatorControllerParameterType = UnityEngine.AnimatorControllerParameterType;

namespace Assets.modules.code_events.Events {
  public abstract class ChangeAnimatorParameterBase : CodeEvent {
    [SerializeField]
    protected Animator animator;
    [SerializeField, Restrict("restrict")]
    protected string parameterName;

    protected abstract AnimatorControllerParameterType type { get; }

    /// <summary>
    /// The Restrict attribute names this method to get the allowed names: only parameters whose
    /// type matches the subclass, or an empty list when no animator is assigned.
    /// </summary>
    private IList restrict() {
      if (animator) {
        if (!Application.isPlaying) animator.Rebind();
        return animator.parameters
          .Where(param => param.type == type)
          .Select(param => param.name)
          .ToList();
      }
      else return new List<string>();
    }
  }

}
