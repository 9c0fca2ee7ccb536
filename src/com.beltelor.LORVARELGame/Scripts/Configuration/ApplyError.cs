/*
 * Error contract made of a message plus extra string pairs for context.
 */
using System;
using System.Collections.Immutable;
using com.beltelor.LORVARELGame.AdNetworks;
using com.beltelor.LORVARELGame.Analytics;
using com.beltelor.LORVARELGame.Data;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.dispose;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Logger;
using UnityEngine;
using com.beltelor.LORVARELGame.data_monetization.area_metrics;

namespace com.beltelor.LORVARELGame.Configuration {
  public interface ApplyError {
    string message { get; }
    /// <summary>
    /// Each extra is a Tpl of two strings, and ImmutableArray keeps callers from changing the array
    /// once it is built.
    /// </summary>
    ImmutableArray<Tpl<string, string>> extras { get; }
  }
}
