/*
 * Extension helpers that fire every event in an array in order, treating a null array as nothing
 * to do, and test whether an event array is non-null and holds at least one entry.
 */
using com.beltelor.LORVARELLib.Extensions;
using UnityEngine;

namespace Assets.modules.code_events.Events {
  public static class CodeEventExts {
    public static void invoke(this CodeEvent[] evts) {
      if (evts == null) return;
      foreach (var evt in evts)
        evt.onEvent();
    }

    public static void invoke(this CodeEventGameObject[] evts, GameObject go) {
      if (evts == null) return;
      foreach (var evt in evts)
        evt.onEvent(go);
    }

    public static bool isSet<A>(this A[] evts) where A : CodeEventBase {
      return evts != null && evts.nonEmpty();
    }
  }
}
