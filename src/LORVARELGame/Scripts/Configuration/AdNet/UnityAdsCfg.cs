/*
 * Immutable ad settings holding a game id, a zone id, and an incentivized zone id with its reward
 * key. The constructor assigns the fields in reverse order, which has no effect because each field
 * takes its own parameter; ToString prints all four.
 */
using System;
using UnityEngine;
using com.beltelor.LORVARELLib.Configuration;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Extensions;

namespace com.beltelor.LORVARELGame.Configuration {
  public struct UnityAdsCfg {
    public readonly String gameId;
    public readonly String zoneId;
    public readonly String incZoneId;
    public readonly String incRewardKey;

    public UnityAdsCfg(String gameId, String zoneId, String incZoneId, String incRewardKey) {
      this.incRewardKey = incRewardKey;
      this.incZoneId = incZoneId;
      this.zoneId = zoneId;
      this.gameId = gameId;
    }

    public override String ToString() {
      return $"{nameof(UnityAdsCfg)}[{nameof(gameId)}: {gameId}, " +
                   $"{nameof(zoneId)}: {zoneId}, " +
                   $"{nameof(incZoneId)}: {incZoneId}, " +
                   $"{nameof(incRewardKey)}: {incRewardKey}]";
    }
  }
}
