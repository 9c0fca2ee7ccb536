/*
 * Looks up the reference events registered under an ID and triggers each one, logging a warning
 * when none are found.
 */
using System;
using System.Collections.Generic;
using AdvancedInspector;
using Assets.modules.code_events.Triggers;
using com.beltelor.LORVARELLib.Logger;
using Smooth.Pools;
using UnityEngine;

namespace Assets.modules.code_events.Events {
  [AddComponentMenu("")]
  public class DoReferenceEvent : CodeEvent {
    [SerializeField]
    private string ID;

    public override void onEvent() {
      var events = ReferenceEvent.eventsByID(ID);
      
      if (events.Count == 0) {
        if (Log.d.isWarn())
          Log.d.warn(String.Format("Could not find any events with ID [{0}]", this.ID));
      }
      else {
        // copy events into temporary list to support editor list chancges
        var copyEvents = ListPool<ReferenceEvent>.Instance.Borrow();
        // The list is borrowed from a pool and returned after use, so the release must stay after
        // the loop and the list must not be kept.
        copyEvents.AddRange(events);
        foreach (var referenceEvent in copyEvents) 
          referenceEvent.triggerEvents();
        ListPool<ReferenceEvent>.Instance.Release(copyEvents);
      }
    }
  }
}
