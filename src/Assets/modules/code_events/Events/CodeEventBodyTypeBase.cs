using AdvancedInspector;
using UnityEngine;
using BodyType2 = UnityEngine.RigidbodyType2D;

namespace Assets.modules.code_events.Events {
  [AddComponentMenu("")]
  public abstract class CodeEventBodyTypeBase : CodeEvent {
    [SerializeField]
    protected BodyType2 type;

    protected abstract void changeBody();

    public override void onEvent() { changeBody(); }
  }
}
