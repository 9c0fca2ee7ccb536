/*
 * Holds an A, a B or both, as two Options set by whichever constructor is used; a struct default
 * leaves both None.
 */
namespace com.beltelor.LORVARELLib.Functional {
  /// This, that, or both.
  public struct These<A, B> {
    public readonly Option<A> thisValue;
    public readonly Option<B> thatValue;

    public These(A a) { thisValue = a.some(); thatValue = Option<B>.None; }
    public These(B b) { thisValue = Option<A>.None; thatValue = b.some(); }
    public These(A a, B b) { thisValue = a.some(); thatValue = b.some(); }

    public override string ToString() => $"These({thisValue}, {thatValue})";
  }
}
