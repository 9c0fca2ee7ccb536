namespace com.beltelor.LORVARELLib.Functional {
  /// A value that can be read (and, for `Ref`, written).
  public interface Val<out A> {
    A value { get; }
  }

  public interface Ref<A> : Val<A> {
    new A value { get; set; }
  }

  public class SimpleRef<A> : Ref<A> {
    public A value { get; set; }
    public SimpleRef(A value) { this.value = value; }
    public override string ToString() => $"{nameof(SimpleRef<A>)}({value})";
  }

  public static class Ref {
    public static Ref<A> a<A>(A value) => new SimpleRef<A>(value);
  }
}
