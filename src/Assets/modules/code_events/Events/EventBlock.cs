/*
 * Groups several code events under one and fires them in array order; the inspector attributes
 * require a non-empty list.
 */
using AdvancedInspector;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.validations;
using JetBrains.Annotations;
using UnityEngine;

namespace Assets.modules.code_events.Events {
  [AddComponentMenu("")]
  public class EventBlock : CodeEvent {
    [SerializeField, CreateDerived, NotNull, NonEmpty]
    private CodeEvent[] events = F.emptyArray<CodeEvent>();
    
    public override void onEvent() {
      events.invoke();
    }
  }
}
