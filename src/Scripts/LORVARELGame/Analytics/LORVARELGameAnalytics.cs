using System;
using System.Collections.Generic;
using com.beltelor.LORVARELLib.Data;

namespace com.beltelor.LORVARELGame {
  public static class LORVARELGameAnalytics {
    /// How long a back-end may go without an event before it is sent a keep-alive.
    public static readonly Duration DEFAULT_KEEP_ALIVE = Duration.fromSeconds(5 * 60);

    /// This install's id for the analytics back-ends: made on the first run, then kept.
    public static readonly PrefVal<string> clientId = kept(
      PrefVal.player.custom("LORVARELGameAnalytics_clientId", "", SerializedRW.str), "", () => Guid.NewGuid().ToString()
    );

    /// This install's segment (0 to 99) for splitting users into groups: drawn on the first run, then kept.
    public static readonly PrefVal<int> segment = kept(
      PrefVal.player.integer("LORVARELGameAnalytics_segment", -1), -1, () => new Random().Next(100)
    );

    static PrefVal<A> kept<A>(PrefVal<A> pref, A unset, Fn<A> create) {
      if (EqualityComparer<A>.Default.Equals(pref.value, unset)) pref.value = create();
      return pref;
    }
  }
}
