using System;

namespace com.beltelor.LORVARELLib.Extensions {
  public static class Scope {
    /// Runs `f` in a scope of its own, for building a value with local variables.
    public static A locally<A>(Fn<A> f) => f();
  }
}
