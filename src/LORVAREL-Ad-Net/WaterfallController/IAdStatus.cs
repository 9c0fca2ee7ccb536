namespace com.beltelor.LORVARELGame.AdNetworks.waterfall_controller {
  /// What an ad network's fetch tells the waterfall: it got an ad, it failed (or had no fill), or its ad expired.
  public interface IAdStatus<A> {}

  public static class AdStatus<A> {
    public sealed class GotAd : IAdStatus<A> {
      public readonly A value;
      GotAd(A value) { this.value = value; }
      public static GotAd a(A value) => new GotAd(value);
      public override string ToString() => $"{nameof(GotAd)}({value})";
    }

    public sealed class Failure : IAdStatus<A> {
      public static readonly Failure generalInstance = new Failure(false), noFillInstance = new Failure(true);
      public readonly bool noFill;
      Failure(bool noFill) { this.noFill = noFill; }
      public override string ToString() => noFill ? "NoFill" : nameof(Failure);
    }

    public sealed class AdExpired : IAdStatus<A> {
      public static readonly AdExpired instance = new AdExpired();
      AdExpired() {}
      public override string ToString() => nameof(AdExpired);
    }
  }
}
