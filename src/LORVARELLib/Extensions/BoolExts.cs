using com.beltelor.LORVARELLib.Functional;

namespace com.beltelor.LORVARELLib.Extensions {
  public static class BoolExts {
    /// `a` if the condition holds, else None.
    public static Option<A> opt<A>(this bool condition, A a) => condition ? a.some() : Option<A>.None;
    /// `f`'s value if the condition holds, else None.
    public static Option<A> opt<A>(this bool condition, System.Fn<A> f) => condition ? f().some() : Option<A>.None;
  }
}
