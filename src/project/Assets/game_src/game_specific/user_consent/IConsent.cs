using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Reactive;

namespace com.beltelor.LORVARELGame.user_consent {
  /// What the player allows to be collected about them.
  public interface IConsent {
    IRxVal<bool> analyticsDataCollectionAllowed { get; }
    IRxVal<ThingRestriction> adTargetingDataCollectionAllowed { get; }
    IRxVal<bool> dataMonetizationAllowed { get; }
    Option<GDPRConsent> asGDPR { get; }
    Option<GlobalConsent> asGlobal { get; }
  }

  public enum ThingRestriction : byte { Unrestricted, RestrictedByUser, RestrictedByAge }

  /// The player may consent whatever their age (instead of the age deciding).
  public struct CanConsent {
    public override string ToString() => nameof(CanConsent);
  }
}
