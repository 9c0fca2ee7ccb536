/*
 * Wraps the functions that ad network integrations provide for banners, interstitials, rewarded
 * ads and offerwalls, so that an exception thrown by a network is logged with the network name
 * instead of escaping. The banner, interstitial and rewarded classes each take an AdWaterfallInit
 * and rebuild it with three parts: the same network, a guarded fetch action, and a status stream
 * mapped so that the functions it carries are guarded too. Show wrappers turn an exception into a
 * failed AdShowResult, while action wrappers only log it. Offerwall classes guard their enable,
 * disable or show actions the same way.
 */
using System;
using System.Runtime.CompilerServices;
using com.beltelor.LORVARELGame.AdNetworks.waterfall_controller;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Logger;
using com.beltelor.LORVARELLib.Reactive;
using UnityEngine;
using static com.beltelor.LORVARELGame.AdNetworks.waterfall_controller.AdStatus;

namespace com.beltelor.LORVARELGame.AdNetworks {
  /// <summary>
  /// Pairs the show and hide calls for one banner: show reports its outcome as an AdShowResult,
  /// while hide returns nothing.
  /// </summary>
  public struct BannerShowHideFns {
    public readonly Fn<AdShowResult<Unit>> show;
    public readonly Action hide;

    public BannerShowHideFns(Fn<AdShowResult<Unit>> show, Action hide) {
      this.show = show;
      this.hide = hide;
    }
  }

  public class BannerFns {
    public readonly AdWaterfallInit<BannerShowHideFns> init;

    public BannerFns(AdWaterfallInit<BannerShowHideFns> init) {
      // Inside these lambdas, init is the constructor parameter and not the field, so the guarded
      // fetch calls the network's original startFetch. The wrappers below read the network from
      // the field, which holds the same value.
      this.init = new AdWaterfallInit<BannerShowHideFns>(
        init.network, 
        () => {
          try { init.startFetch(); }
          catch (Exception e) {
            Log.d.error(
              $"Error while fetching {init.network} banner", 
              e
            );
          }
        },
        init.adStatusChanged.map(adStatus =>
          adStatus.mapGotAd(wrapFns)
        )
      );
    }

    BannerShowHideFns wrapFns(BannerShowHideFns fns) => 
      new BannerShowHideFns(wrapShowFn(fns.show), wrapFn(fns.hide));

    Fn<AdShowResult<Unit>> wrapShowFn(Fn<AdShowResult<Unit>> fn) => () => {
      try { return fn(); }
      catch (Exception e) {
        Log.d.error(
          $"Error while showing {init.network} banner", 
          e
        );
        // A throwing show reports failException, so the caller gets a failure result instead of an
        // exception.
        return AdShowResult.failException;
      }
    };

    Action wrapFn(Action fn) => () => {
      try { fn(); }
      catch (Exception e) {
        Log.d.error(
          $"Error while hiding {init.network} banner", 
          e
        );
      }
    };
  }

  public class InterstitialFns {
    public readonly AdWaterfallInit<ShowInterstitialFn> init;

    public InterstitialFns(AdWaterfallInit<ShowInterstitialFn> init) {
      this.init = new AdWaterfallInit<ShowInterstitialFn>(
        init.network,
        () => {
          try { init.startFetch(); }
          catch (Exception e) {
            Log.d.error(
              $"Error while fetching {init.network} interstitial", 
              e
            );
          }
        },
        init.adStatusChanged.map(adStatus =>
          adStatus.mapGotAd(wrapFn)
        )
      );
    }

    ShowInterstitialFn wrapFn(ShowInterstitialFn fn) {
      return report => {
        try { return fn(report); }
        catch (Exception e) {
          Log.d.error(
            $"Error while showing {init.network} interstitial", 
            e
          );
          return AdShowResult.failException;
        }
      };
    }
  }

  public class RewardedFns {
    public readonly AdWaterfallInit<ShowRewardedFn> init;

    public RewardedFns(AdWaterfallInit<ShowRewardedFn> init) {
      this.init = new AdWaterfallInit<ShowRewardedFn>(
        init.network,
        () => {
          try { init.startFetch(); }
          catch (Exception e) {
            Log.d.error(
              $"Error while fetching {init.network} incentivized", 
              e
            );
          }
        },
        init.adStatusChanged.map(adStatus =>
          adStatus.mapGotAd(wrapFn)
        )
      );
    }


    ShowRewardedFn wrapFn(ShowRewardedFn fn) {
      return () => {
        try { return fn(); }
        catch (Exception e) {
          Log.d.error(
            $"Error while showing {init.network} incentivized", 
            e
          );
          // The failure is built directly as an AdShowResult<Future<bool>> with FailException, to
          // match the rewarded result type.
          return 
            new AdShowResult<Future<bool>>(AdShowFailure.FailException);
        }
      };
    }
  }

  /**
   * Offerwalls which are handled internally by the third party SDK.
   **/
  public class SdkHandledOfferwallFns {
    public readonly AdNetwork network;
    public readonly Action enable, disable;

    public SdkHandledOfferwallFns(AdNetwork network, Action enable, Action disable) {
      this.network = network;
      // The parameters shadow the fields, so enable() and disable() inside these lambdas call the
      // passed actions rather than the wrapped fields, which keeps each wrapper from calling
      // itself.
      this.enable = () => {
        try { enable(); }
        catch (Exception e) {
          Log.d.error(
            $"Error while enabling SDK handled offerwall {network}",
            e
          );
        }
      };
      this.disable = () => {
        try { disable(); }
        catch (Exception e) {
          Log.d.error(
            $"Error while disabling SDK handled offerwall {network}",
            e
          );
        }
      };
    }

    /// <summary>
    /// Routes to the guarded actions, so an SDK exception while toggling is logged and does not
    /// propagate.
    /// </summary>
    public void setEnabled(bool enabled) {
      if (enabled) enable();
      else disable();
    }
  }

  /**
  * Offerwalls which are handled by the game itself.
  **/
  public class GameHandledOfferwallFns {
    public readonly AdNetwork network;
    public readonly IRxVal<bool> isReady;
    public readonly Action show;
    public GameHandledOfferwallFns(
      AdNetwork network, IRxVal<bool> isReady, Action show
    ) {
      this.network = network;
      // isReady is stored as given; only show is wrapped.
      this.isReady = isReady;
      this.show = () => {
        try { show(); }
        catch (Exception e) {
          Log.d.error(
            $"Error while showing game handled offerwall {network}",
            e
          );
        }
      };
    }
  }
}
