/*
 * A struct with one read-only field, a LazyVal of a Future<bool>. The constructor sets it, and the
 * struct has no other state or behaviour.
 */
using System.Collections.Immutable;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Logger;
using UnityEngine;
using static com.beltelor.LORVARELLib.Functional.F;

namespace com.beltelor.LORVARELGame.Analytics {
  public struct LORVARELAnalyticsReport {
    #region Crunchy

    public readonly LazyVal<Future<bool>> crunchyResult;

    public LORVARELAnalyticsReport(LazyVal<Future<bool>> crunchyResult) {
      this.crunchyResult = crunchyResult;
    }
    #endregion
  }
}
