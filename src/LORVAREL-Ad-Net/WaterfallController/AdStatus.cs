/*
 * Query helpers over IAdStatus that test or extract the concrete status subclass, returning Option
 * where a value may be absent.
 */
using System;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;

namespace com.beltelor.LORVARELGame.AdNetworks.waterfall_controller {
  public static class AdStatus {
    public static Option<A> gotAdValue<A>(this IAdStatus<A> state) => ((state as AdStatus<A>.GotAd).opt()).map(got => got.value);
    public static bool isNoAd<A>(this IAdStatus<A> state) => state is AdStatus<A>.Failure;
    public static Option<AdStatus<A>.Failure> asFailure<A>(this IAdStatus<A> state) => (state as AdStatus<A>.Failure).opt();
    public static bool isAdExpired<A>(this IAdStatus<A> state) => state is AdStatus<A>.AdExpired;
    /// <summary>
    /// Any status other than GotAd is returned unchanged; a GotAd status is rebuilt with f applied
    /// to its value.
    /// </summary>
    public static IAdStatus<A> mapGotAd<A>(this IAdStatus<A> state, Fn<A, A> f)
    => gotAdValue(state).fold<IAdStatus<A>>(state, value => AdStatus<A>.GotAd.a(f(value)));
  }
}
