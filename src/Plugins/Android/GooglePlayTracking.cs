/*
 * Builds a utm_source/utm_medium pair and a referrer query parameter that carries it.
 */
using System;
using com.beltelor.LORVARELLib.Data.typeclasses;

namespace com.beltelor.LORVARELGame.Analytics {
  /** Analytics for Google Play in particular. **/
  public static class GooglePlayTracking {
    public static string dataString(string productShortName, string fromSource) => 
      $"utm_source={Str.s(productShortName)}&utm_medium={Str.s(fromSource)}";

    /// <summary>
    /// The whole pair is percent-escaped, so its own "=" and "&amp;" become "%3D" and "%26". The
    /// pair therefore travels as the single referrer value instead of splitting the outer query.
    /// </summary>
    public static string queryStringPart(string productShortName, string fromSource) =>
      $"referrer={Str.s(Uri.EscapeDataString(dataString(productShortName, fromSource)))}";
  }
}
