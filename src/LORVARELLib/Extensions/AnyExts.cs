namespace com.beltelor.LORVARELLib.Extensions {
  public static class AnyExts {
    /// Discards a value that was computed for its side effects.
    public static void forSideEffects<A>(this A a) {}

    /// Runs `f` with the value, then gives the value.
    public static A tap<A>(this A a, System.Act<A> f) {
      f(a);
      return a;
    }
  }
}
