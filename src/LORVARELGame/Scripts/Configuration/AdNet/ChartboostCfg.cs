/*
 * Immutable credentials for an ad network: app id, app signature and an
 * OfferwallMoreExpensiveThanBanner value, with value equality over all three fields and a ToString
 * for logging. It has Equals overloads but no == operator, so comparing two instances with == does
 * not compile and callers must use Equals.
 */
using System;
using com.beltelor.LORVARELGame.AdNetworks;
using UnityEngine;

namespace com.beltelor.LORVARELGame.Configuration {
  public struct ChartboostCfg {
    public readonly String appId;
    public readonly String appSignature;
    public readonly OfferwallMoreExpensiveThanBanner moreExpensiveThanBanner;

    public ChartboostCfg(String appId, String appSignature, OfferwallMoreExpensiveThanBanner moreExpensiveThanBanner) {
      this.appId = appId;
      this.appSignature = appSignature;
      this.moreExpensiveThanBanner = moreExpensiveThanBanner;
    }

    #region Equals

    public bool Equals(ChartboostCfg other) {
      return
        string.Equals(appId, other.appId) &&
        string.Equals(appSignature, other.appSignature) &&
        moreExpensiveThanBanner == other.moreExpensiveThanBanner;
    }

    public override bool Equals(object obj) {
      if (obj == null) return false;
      return obj is ChartboostCfg && Equals((ChartboostCfg)obj);
    }

    public override int GetHashCode() {
      unchecked {
        // Seeds the hash with appId's hash (0 when null) rather than with 0, then folds in the
        // other two fields with the multiply-by-397 and XOR step.
        var hashCode = (appId != null ? appId.GetHashCode() : 0);
        hashCode = (hashCode * 397) ^ (appSignature != null ? appSignature.GetHashCode() : 0);
        hashCode = (hashCode * 397) ^ moreExpensiveThanBanner.GetHashCode();
        return hashCode;
      }
    }

    #endregion

    public override String ToString() {
      return $"{nameof(ChartboostCfg)}[{nameof(appId)}: {appId}, " +
                                      $"{nameof(appSignature)}: {appSignature}, " +
                                      $"{nameof(moreExpensiveThanBanner)}: {moreExpensiveThanBanner} ]";
    }
  }
}
