/*
 * Activates or deactivates the assigned GameObject with SetActive, using the stored flag, when the
 * event fires.
 */
using AdvancedInspector;
using JetBrains.Annotations;
using UnityEngine;

namespace Assets.modules.code_events.Events {
  [AddComponentMenu("")]
  public class EnableDisableGameObject : CodeEvent {
    
    [SerializeField]
    private GameObject _gameObject;
    
    [SerializeField]
    private bool _enabled;

    public override void onEvent() {
      this._gameObject.SetActive(this._enabled);
    }
  }
}
