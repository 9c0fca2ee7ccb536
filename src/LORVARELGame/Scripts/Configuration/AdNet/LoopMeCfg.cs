/*
 * Immutable pair of app keys, one for interstitial and one for rewarded ads, with full value
 * semantics: typed and object Equals, a matching hash code and the == and != operators. The typed
 * Equals uses null-aware string comparison, so null keys on both sides count as equal.
 */
using System;
using com.beltelor.LORVARELLib.Configuration;
using com.beltelor.LORVARELLib.Functional;

namespace com.beltelor.LORVARELGame.Configuration {
  public struct LoopMeCfg : IEquatable<LoopMeCfg> {
    public readonly String interstitialAppKey;
    public readonly String rewardedAppKey;

    public LoopMeCfg(String interstitialAppKey, String rewardedAppKey) {
      this.interstitialAppKey = interstitialAppKey;
      this.rewardedAppKey = rewardedAppKey;
    }

    public override String ToString() {
      return $"{nameof(LoopMeCfg)}(interstitialAppKey: {interstitialAppKey}, rewardedAppKey: {rewardedAppKey})";
    }

    #region Equals

    public override int GetHashCode() {
      unchecked {
        var hashCode = 0;
        // Two steps of multiply-by-397 then XOR: for key hashes 3 and 4 the result is (0 * 397 ^
        // 3) * 397 ^ 4, that is 1191 ^ 4 = 1187.
        hashCode = (hashCode * 397)
                 ^ (interstitialAppKey != null ? interstitialAppKey.GetHashCode() : 0);
        hashCode = (hashCode * 397)
                 ^ (rewardedAppKey != null ? rewardedAppKey.GetHashCode() : 0);
        return hashCode;
      }
    }

    public bool Equals(LoopMeCfg other) {
      return
        string.Equals(interstitialAppKey, other.interstitialAppKey) &&
        string.Equals(rewardedAppKey, other.rewardedAppKey);
    }

    public override bool Equals(object obj) {
      if (obj == null) return false;
      return obj is LoopMeCfg && Equals((LoopMeCfg)obj);
    }

    public static bool operator ==(LoopMeCfg left, LoopMeCfg right) => left.Equals(right);
    public static bool operator !=(LoopMeCfg left, LoopMeCfg right) => !left.Equals(right);

    #endregion
  }
}
