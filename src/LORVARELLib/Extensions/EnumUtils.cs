/*
 * Lists each value of enum A, typed, as Enum.GetValues returns them.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace com.beltelor.LORVARELLib.Extensions {
  public static class EnumUtils {
    public static IEnumerable<A> GetValues<A>() => Enum.GetValues(typeof(A)).Cast<A>();
  }
}
