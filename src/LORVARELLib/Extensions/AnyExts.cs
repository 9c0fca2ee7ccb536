namespace com.beltelor.LORVARELLib.Extensions {
  public static class AnyExts {
    /// Discards a value that was computed for its side effects.
    public static void forSideEffects<A>(this A a) {}
  }
}
