/*
 * Ad interfaces returned by retrieveAd, giving a network, a typed value and a consumed callback,
 * plus a reset action name.
 */
using com.beltelor.LORVARELLib.Functional;

namespace com.beltelor.LORVARELGame.AdNetworks.waterfall_controller {
  public static class AdWaterfallController {
    public const string ACT_RESET = "reset";

    public interface Ad {
      AdNetwork network { get; }
      void consumed();
    }

    public interface Ad<out A> : Ad {
      A value { get; }
    }
  }
}
