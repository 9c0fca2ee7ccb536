/*
 * Plugs the Kidoz SDK into the game's ad-network provider on Android by building one static
 * factory. Its init step starts the SDK, optionally logs every SDK event, registers debug-console
 * actions and creates a future that completes on the SDK's init success. That future and the Kidoz
 * config travel in FactoryData to the banner, interstitial, rewarded and offerwall builders. Each
 * builder turns the SDK's global events into a cache-result stream and maps the init future to its
 * load and show functions, so nothing is loaded before init succeeds. SDK calls returning an int
 * status go through checkStatus, where 0 means success.
 */
using System;
using System.Collections.Immutable;
using com.beltelor.LORVARELGame.AdNetworks.waterfall_controller;
using com.beltelor.LORVARELGame.Configuration;
using com.beltelor.LORVARELLib;
using com.beltelor.LORVARELLib.Android;
using com.beltelor.LORVARELLib.Components.DebugConsole;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.dispose;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Logger;
using com.beltelor.LORVARELLib.Reactive;
using com.beltelor.LORVARELLib.Utilities;
using UnityEngine;

namespace com.beltelor.LORVARELGame.AdNetworks {
    class KidozAdNet : AdNetworkProviderHelpers {
        const AdNetwork NETWORK = AdNetwork.Kidoz;

        /// <summary>
        /// Treats a status of 0 as success; any other value is logged with the call's name and
        /// yields false.
        /// </summary>
        private static bool checkStatus(string name, int status) {
            if (status != 0) {
                Log.d.error($"Kidoz {name} returned status {status}");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Forces the lazy panel creation through view.strict and changes visibility only when that
        /// returned status 0. A failed panel init is logged by checkStatus and the visibility call
        /// is skipped; a nonzero result from the visibility change is only logged.
        /// </summary>
        static void setSdkButtonState(LazyVal<int> view, bool visible) {
            if (!checkStatus("panel init", view.strict)) return;
            var result = KidozSDK.Kidoz.changePanelVisibility(visible);
            if (result != 0) Log.d.error(
                $"Error while setting kidoz panel visibility to {visible}: {result}"
            );
        }

        /// <summary>
        /// Banner show and hide are posted to the Android UI thread; both the banner builder and
        /// the debug console use these wrappers.
        /// </summary>
        static void showBannerOnUI() => AndroidActivity.runOnUI(KidozSDK.Kidoz.showBanner);
        static void hideBannerOnUI() => AndroidActivity.runOnUI(KidozSDK.Kidoz.hideBanner);

        /// <summary>
        /// Carries what every ad-type builder needs from init: the Kidoz config and the future that
        /// completes on initSuccess. Equality compares both fields.
        /// </summary>
        struct FactoryData : IEquatable<FactoryData> {
            public readonly KidozCfg cfg;
            public readonly Future<Unit> initFuture;

            public FactoryData(KidozCfg cfg, Future<Unit> initFuture) {
                this.cfg = cfg;
                this.initFuture = initFuture;
            }

            public override string ToString() => $"FactoryData(cfg: {cfg}, initFuture: {initFuture})";

            public override int GetHashCode() {
                unchecked {
                    // Starting from 0 makes the first step equal cfg's hash, and the second gives
                    // cfg hash × 397 XOR initFuture hash. For example, hashes 1 and 2 give 397 ^ 2
                    // = 399. Unchecked lets the multiplication wrap instead of throwing.
                    var hashCode = 0;
                    hashCode = (hashCode * 397) ^ cfg.GetHashCode();
                    hashCode = (hashCode * 397) ^ initFuture.GetHashCode();
                    return hashCode;
                }
            }

            public bool Equals(FactoryData other) => cfg.Equals(other.cfg) && initFuture.Equals(other.initFuture);

            public override bool Equals(object obj) {
                if (obj == null) return false;
                // A boxed FactoryData is unboxed and compared field by field; null or any other
                // type is unequal.
                return obj is FactoryData && Equals((FactoryData) obj);
            }

            public static bool operator ==(FactoryData left, FactoryData right) => left.Equals(right);
            public static bool operator !=(FactoryData left, FactoryData right) => !left.Equals(right);
        }

        public static readonly AdNetworkProvider.IFactory factory = new AdNetworkProvider.Factory<FactoryData>(
            AdNetwork.Kidoz,
            new[] {RuntimePlatform.Android},

            initData => {
                KidozSDK.Kidoz.lorvarelPanelTypeModified();

                var cfg = initData.cfg;
                var kidozCfg = cfg.kidoz;


                // Loggers are attached only if ad-network logging is on when init runs; turning it
                // on later adds none.
                if (LORVARELGame.adNetworkLogging.value) {
                    KidozSDK.Kidoz.initSuccess += logger<string>(NETWORK, "initSuccess");
                    KidozSDK.Kidoz.initError += logger<string>(NETWORK, "initError");

                    KidozSDK.Kidoz.panelExpand += logger<string>(NETWORK, "panelExpand");
                    KidozSDK.Kidoz.panelCollapse += logger<string>(NETWORK, "panelCollapse");
                    KidozSDK.Kidoz.panelReady += logger<string>(NETWORK, "panelReady");

                    KidozSDK.Kidoz.bannerReady += logger<string>(NETWORK, "bannerReady");
                    KidozSDK.Kidoz.bannerClose += logger<string>(NETWORK, "bannerClose");
                    KidozSDK.Kidoz.bannerError += logger<string>(NETWORK, "bannerError");
                    KidozSDK.Kidoz.bannerContentLoaded += logger<string>(NETWORK, "bannerContentLoaded");
                    KidozSDK.Kidoz.bannerContentLoadFailed += logger<string>(NETWORK, "bannerContentLoadFailed");

                    KidozSDK.Kidoz.interstitialOpen += logger<string>(NETWORK, "interstitialOpen");
                    KidozSDK.Kidoz.interstitialReady += logger<string>(NETWORK, "interstitialReady");
                    KidozSDK.Kidoz.interstitialClose += logger<string>(NETWORK, "interstitialClose");
                    KidozSDK.Kidoz.interstitialOnLoadFail += logger<string>(NETWORK, "interstitialOnLoadFail");
                    KidozSDK.Kidoz.interstitialOnNoOffers += logger<string>(NETWORK, "interstitialOnNoOffers");

                    KidozSDK.Kidoz.playerOpen += logger<string>(NETWORK, "playerOpen");
                    KidozSDK.Kidoz.playerClose += logger<string>(NETWORK, "playerClose");

                    KidozSDK.Kidoz.rewardedReady += logger<string>(NETWORK, "rewardedReady");
                    KidozSDK.Kidoz.onRewardedDone += logger<string>(NETWORK, "onRewardedDone");
                    KidozSDK.Kidoz.onRewardedVideoStarted += logger<string>(NETWORK, "onRewardedVideoStarted");
                    KidozSDK.Kidoz.rewardedOnLoadFail += logger<string>(NETWORK, "rewardedOnLoadFail");
                    KidozSDK.Kidoz.rewardedOnNoOffers += logger<string>(NETWORK, "rewardedOnNoOffers");

                    if (Log.d.isDebug()) Log.d.debug("Kidoz offerwall created");
                }

                Promise<Unit> initPromise;
                // The future completes only on initSuccess, while initError is just logged. After
                // a failed init this future stays pending, and so do the load, show and ad-check
                // functions mapped from it below.
                Future<Unit> initFuture = Future.async(out initPromise);
                // Subscribing before init is called means a success raised during the init call
                // still reaches the promise.
                KidozSDK.Kidoz.initSuccess += _ => initPromise.complete(F.unit);
                KidozSDK.Kidoz.initError += error => Log.d.error($"{NETWORK}| error on init: {error}");
                KidozSDK.Kidoz.init(kidozCfg.publisherID, kidozCfg.securityToken);

                // Runs each time the debug console is shown and registers manual test actions
                // under the network's name. These are one add-panel action per panel type and
                // handle position pair, visibility on and off, expand and collapse, banner loads
                // at every position with and without autoshow, and load, check and show for
                // interstitial and rewarded ads.
                DConsole.instance.onShow += dc => {
                    var regr = dc.registrarFor(NETWORK.ToString());
                    foreach (var panelType in EnumUtils.GetValues<KidozSDK.Kidoz.PANEL_TYPE>()) {
                        foreach (var handlePosition in EnumUtils.GetValues<KidozSDK.Kidoz.HANDLE_POSITION>()) {
                            regr.register($"Add panel [{panelType}, {handlePosition}]", () => KidozSDK.Kidoz.addPanelToView(panelType, handlePosition));
                        }
                    }
                    foreach (bool b in DConsole.bools)
                        regr.register($"Panel visibility={b}", () => KidozSDK.Kidoz.changePanelVisibility(b));
                    regr.register("Expand panel view", KidozSDK.Kidoz.expandPanelView);
                    regr.register("Collapse panel view", KidozSDK.Kidoz.collapsePanelView);
                    // Positions are collected once into a list because they are iterated twice,
                    // for the plain and the autoshow banner loads.
                    var bannerPositions = EnumUtils.GetValues<KidozSDK.Kidoz.BANNER_POSITION>().ToImmutableList();
                    foreach (var bp in bannerPositions)
                        regr.register($"Load banner ({bp})", () => KidozSDK.Kidoz.loadBanner(false, bp));
                    foreach (var bp in bannerPositions)
                        regr.register($"Load banner autoshow ({bp})", () => KidozSDK.Kidoz.loadBanner(true, bp));
                    regr.register("Show banner", showBannerOnUI);
                    regr.register("Hide banner", hideBannerOnUI);
                    regr.register("Interstitial loaded?", KidozSDK.Kidoz.getIsInterstitialLoaded);
                    regr.register("Load Interstitial", KidozSDK.Kidoz.generateInterstitial);
                    regr.register("Show Interstitial", KidozSDK.Kidoz.showInterstitial);
                    regr.register("Rewarded loaded?", KidozSDK.Kidoz.getIsRewardedLoaded);
                    regr.register("Load Rewarded", KidozSDK.Kidoz.generateRewarded);
                    regr.register("Show Rewarded", KidozSDK.Kidoz.showRewarded);
                };

                return createData(new FactoryData(kidozCfg, initFuture));
            },

            new AdNetworkProvider.Factory<FactoryData>.CreateBannerFns(
                (data, type) => {
                    // Only the Bottom banner type maps to BOTTOM; every other type goes to TOP.
                    var kidozPos = type == BannerCfg.Type.Bottom ? KidozSDK.Kidoz.BANNER_POSITION.BOTTOM : KidozSDK.Kidoz.BANNER_POSITION.TOP;

                    // The SDK events are global, so this subject receives every banner ready or
                    // error event, not only those for loads issued here. Ready maps to Ad and
                    // error maps to Fail; banners have no NoFill case.
                    var cacheResult = new Subject<CacheResult>();
                    KidozSDK.Kidoz.bannerReady += _ => cacheResult.push(CacheResult.Ad);
                    KidozSDK.Kidoz.bannerError += _ => cacheResult.push(CacheResult.Fail);

                    // No has-ad-now check is passed for banners. The load and show functions exist
                    // only once init completes. Loading passes false for autoshow, so showing is
                    // left to showBannerOnUI.
                    return bannerFnsAsync(
                        AdNetwork.Kidoz, cacheResult, Option<Future<CheckIfHasAdNow>>.None,
                        data.initFuture.map(_ =>
                            new BannerCacheAndShowFns(
                                () => checkStatus("load banner", KidozSDK.Kidoz.loadBanner(false, kidozPos)),
                                showBannerOnUI
                            )
                        ),
                        hideBannerOnUI
                    );
                }
            ),

            data => {
                // Ready, load-fail and no-offers map to Ad, Fail and NoFill, giving the caching
                // logic all three interstitial outcomes.
                var cacheResult = new Subject<CacheResult>();
                KidozSDK.Kidoz.interstitialReady += _ => cacheResult.push(CacheResult.Ad);
                KidozSDK.Kidoz.interstitialOnLoadFail += _ => cacheResult.push(CacheResult.Fail);
                KidozSDK.Kidoz.interstitialOnNoOffers += _ => cacheResult.push(CacheResult.NoFill);

                // Open and close events from the SDK are forwarded through this listener to the
                // report subscribed in the show function.
                var events = new SingleSubscriberAdEventListeners();
                KidozSDK.Kidoz.interstitialOpen += _ => events.shown();
                KidozSDK.Kidoz.interstitialClose += _ => events.closed();

                return interstitialFnsAsync(
                    AdNetwork.Kidoz, cacheResult,
                    data.initFuture.map(_ => new CheckIfHasAdNow(KidozSDK.Kidoz.getIsInterstitialLoaded)).some(),
                    data.initFuture.map(_ =>
                        new InterstitialCacheAndShowFns(
                            () => checkStatus("load interstitial", KidozSDK.Kidoz.generateInterstitial()),
                            report => {
                                // The report is subscribed before the SDK show call, so an open
                                // event raised during that call still reaches it.
                                events.subscribe(report);
                                checkStatus("show interstitial", KidozSDK.Kidoz.showInterstitial());
                            }
                        )
                    )
                );
            },

            data => {
                var cacheResult = new Subject<CacheResult>();
                KidozSDK.Kidoz.rewardedReady += _ => cacheResult.push(CacheResult.Ad);
                KidozSDK.Kidoz.rewardedOnLoadFail += _ => cacheResult.push(CacheResult.Fail);
                KidozSDK.Kidoz.rewardedOnNoOffers += _ => cacheResult.push(CacheResult.NoFill);

                return rewardedFnsAsync(
                    AdNetwork.Kidoz, cacheResult,
                    data.initFuture.map(_ => new CheckIfHasAdNow(KidozSDK.Kidoz.getIsRewardedLoaded)).some(),
                    data.initFuture.map(initialized =>
                        new RewardedCacheAndShowFns(
                            () => checkStatus("load rewarded", KidozSDK.Kidoz.generateRewarded()),
                            () => Future<bool>.async((p, f) =>
                            {
                                // Whichever of done or close fires first decides the result: done
                                // gives true and close gives false. Because tryComplete ignores
                                // the later event, a close after a finished reward still yields
                                // true.
                                void pushResult(string _) => p.tryComplete(true);
                                void pushFail(string _) => p.tryComplete(false);

                                // Handlers are attached before showRewarded and removed once the
                                // future completes, so they stay on the global SDK events only for
                                // this show.
                                KidozSDK.Kidoz.rewardedClose += pushFail;
                                KidozSDK.Kidoz.onRewardedDone += pushResult;
                                f.onComplete(_ => {
                                    KidozSDK.Kidoz.rewardedClose -= pushFail;
                                    KidozSDK.Kidoz.onRewardedDone -= pushResult;
                                });
                                checkStatus("show rewarded", KidozSDK.Kidoz.showRewarded());
                            })
                        )
                    )
                );
            },

            (data, report) => {
                var sdkCfg = data.cfg.sdkButton;

                // Start is reported as soon as the offerwall is built; Done follows each
                // panelReady event.
                report(AdNetwork.Kidoz, AdFetchReportState.Start);
                KidozSDK.Kidoz.panelReady += _ => report(AdNetwork.Kidoz, AdFetchReportState.Done);

                // The panel is added to the view only when it is forced, by show, hide or a
                // visibility change, using the configured panel type and handle position. Its int
                // status is what setSdkButtonState checks.
                var view = F.lazy(() => {
                    if (LORVARELGame.adNetworkLogging.value)
                        log(NETWORK, "Panel inited", $"type: {sdkCfg.panelType}, pos: {sdkCfg.handlePosition}");
                    return KidozSDK.Kidoz.addPanelToView(sdkCfg.panelType, sdkCfg.handlePosition);
                });

                // Holds the wanted panel visibility and starts as false. It is wired to
                // setSdkButtonState only after panelReady, so a value set earlier is only held
                // here. The subscription is never disposed.
                var showPanel = RxRef.a(false);
                KidozSDK.Kidoz.panelReady += _ => showPanel.subscribe(NeverDisposeDisposableTracker.instance, show => setSdkButtonState(view, show));

                var offerwall = new SdkHandledOfferwallFns(
                    AdNetwork.Kidoz,
                    () => {
                        // Forcing the view first makes sure the panel has been added before
                        // visibility is set to true.
                        view.strict.forSideEffects();
                        showPanel.value = true;
                    },
                    () => {
                        view.strict.forSideEffects();
                        // Hiding collapses an expanded panel before the visibility flag turns
                        // false.
                        KidozSDK.Kidoz.collapsePanelView();
                        showPanel.value = false;
                    }
                );

                return new LorvarelOfferwall(offerwall, data.cfg.moreExpensiveThanBanner);
            },
            false
        );
    }
}
