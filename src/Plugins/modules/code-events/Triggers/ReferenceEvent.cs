/*
 * Keeps a static registry, keyed by a string ID, of the instances currently enabled, so other code
 * can fetch every enabled instance sharing an ID through eventsByID and call triggerEvents on
 * each.
 */
using System.Collections.Generic;
using AdvancedInspector;
using Assets.modules.code_events.Events;
using com.beltelor.LORVARELLib.Components.Interfaces;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using JetBrains.Annotations;
using UnityEngine;

namespace Assets.modules.code_events.Triggers {
  /**
   * A MonoBehaviour that allows you to trigger code events with a string tag.
   */
  public class ReferenceEvent : MonoBehaviour, IMB_OnEnable, IMB_OnDisable {
    /// <summary>
    /// Shared by all instances: OnEnable adds and OnDisable removes, so each set holds the
    /// instances enabled under that ID.
    /// </summary>
    static readonly Dictionary<string, HashSet<ReferenceEvent>> enabled =
      new Dictionary<string, HashSet<ReferenceEvent>>();

    [SerializeField] string ID;

    public static HashSet<ReferenceEvent> eventsByID(string ID) =>
      enabled.getOrUpdate(ID, () => new HashSet<ReferenceEvent>());

    public void OnEnable() => eventsByID(ID).Add(this);
    public void OnDisable() => eventsByID(ID).Remove(this);

    [SerializeField, NotNull, CreateDerived]
    CodeEvent[] codeEvents = CodeEvent.empty;

    public void triggerEvents() => codeEvents.invoke();
  }
}
