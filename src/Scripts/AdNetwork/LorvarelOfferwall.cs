/*
 * Describes an offerwall as either a game-handled (left) or an SDK-handled (right) set of
 * functions, plus a flag comparing its cost with a banner. The single-type constructors wrap their
 * argument in the matching Either side and pass it to the main constructor.
 */
using com.beltelor.LORVARELLib.Functional;

namespace com.beltelor.LORVARELGame.AdNetworks {
public struct LorvarelOfferwall {
  public readonly Either<GameHandledOfferwallFns, SdkHandledOfferwallFns> fns;
  public readonly OfferwallMoreExpensiveThanBanner moreExpensiveThanBanner;

  public LorvarelOfferwall(Either<GameHandledOfferwallFns, SdkHandledOfferwallFns> fns, OfferwallMoreExpensiveThanBanner moreExpensiveThanBanner) {
    this.fns = fns;
    this.moreExpensiveThanBanner = moreExpensiveThanBanner;
  }
  /// <summary>
  /// Puts the game-handled set on the left, and the explicit right type fixes the Either's type
  /// arguments.
  /// </summary>
  public LorvarelOfferwall(GameHandledOfferwallFns fns, OfferwallMoreExpensiveThanBanner moreExpensiveThanBanner)
  : this(fns.left().r<SdkHandledOfferwallFns>(), moreExpensiveThanBanner) {}
  public LorvarelOfferwall(SdkHandledOfferwallFns fns, OfferwallMoreExpensiveThanBanner moreExpensiveThanBanner)
  : this(fns.right().l<GameHandledOfferwallFns>(), moreExpensiveThanBanner) {}

  public LorvarelOfferwall withFns(Either<GameHandledOfferwallFns, SdkHandledOfferwallFns> fns) =>
    new LorvarelOfferwall(fns, moreExpensiveThanBanner);

  public override string ToString() =>
    string.Format("{0}[{1}: {2}, {3}]", nameof(LorvarelOfferwall), nameof(fns), fns, moreExpensiveThanBanner);

  /// <summary>
  /// Both sides expose network, so fold returns it whichever side is set.
  /// </summary>
  public AdNetwork network => fns.fold(a => a.network, a => a.network);
}
}
