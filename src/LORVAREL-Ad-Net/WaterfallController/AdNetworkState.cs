/*
 * Builds and queries IAdNetworkState values: ready wraps a value, and the predicates classify a
 * state by its concrete subclass or by its finished flag and held value.
 */
namespace com.beltelor.LORVARELGame.AdNetworks.waterfall_controller {
  public static class AdNetworkState {
    public static IAdNetworkState<A> ready<A>(A a) => new AdNetworkState<A>.Ready(a);

    public static bool isReady<A>(this IAdNetworkState<A> state) => state.value.isSome;
    /// <summary>
    /// Requires both conditions; an unfinished state without a value counts as fetching instead.
    /// </summary>
    public static bool noAd<A>(this IAdNetworkState<A> state) => state.finished && state.value.isNone;
    public static bool isStarted<A>(this IAdNetworkState<A> state) => state is AdNetworkState<A>.Started;
    public static bool isDelayed<A>(this IAdNetworkState<A> state) => state is AdNetworkState<A>.StartedDelayed;
    public static bool isConsuming<A>(this IAdNetworkState<A> state) => state is AdNetworkState<A>.Retrieved;
    public static bool isFetching<A>(this IAdNetworkState<A> state) => !state.finished;
  }
}
