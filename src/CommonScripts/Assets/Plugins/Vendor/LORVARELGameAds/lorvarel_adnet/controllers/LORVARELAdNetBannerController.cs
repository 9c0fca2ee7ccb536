/*
 * Rotates banner ads from a configured loader, showing each ad's texture on a view canvas with a
 * pop-up scale animation and loading the next ad after the view's delay. setAds must be called
 * before the show function in bannerShowHideFn runs; otherwise show logs an error and nothing
 * appears. show and hide share the shows counter: each show captures its value, and a later show
 * or hide increments it, so loads from an earlier cycle throw their texture away. At most one Ad
 * is held, and its texture is disposed when it is replaced or on hide.
 */
using System;
using com.beltelor.LORVARELGame.AdNetworks;
using com.beltelor.LORVARELGame.lorvarel_adnet.views;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.dispose;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Logger;
using com.beltelor.LORVARELLib.Tween.fun_tween;
using UnityEngine;
using com.beltelor.LORVARELLib.Data;
using Smooth.Dispose;

namespace com.beltelor.LORVARELGame.LORVARELGameAds.lorvarel_adnet.controllers {
    public class LORVARELAdNetBannerController  {
        private readonly LORVARELAdNetBannerAdView view;
        private readonly TweenManager popUpAnim;
        private readonly DisposableTracker tracker = new DisposableTracker();
        /// <summary>
        /// None until setAds is called; clearAds resets it to None without hiding an ad that is
        /// already on screen.
        /// </summary>
        private Option<Config> currentConfig = Option<Config>.None;
        private Option<Ad> currentAd = Option<Ad>.None;
        /// <summary>
        /// Starts as an empty disposable so hide can dispose it before any show has happened.
        /// </summary>
        private IDisposable currentlyShownAdDisposable = F.emptyDisposable;
        /// <summary>
        /// Generation counter. Example: show sets it to 1 and hide raises it to 2, so a load
        /// started under 1 that completes later disposes its texture instead of displaying it.
        /// </summary>
        private int shows;
        public readonly BannerShowHideFns bannerShowHideFn;

        public LORVARELAdNetBannerController(LORVARELAdNetBannerAdView view) {
            this.view = view;
            // Scales the image's parent from zero to one over 0.9 with an elastic ease; it plays
            // on the first ad of a show and is rewound on hide.
            popUpAnim = Tweener.tweenScale(view.image.transform.parent, Vector3.zero, Vector3.one, Eases.elasticOut, .9f)
                .managed();
            view.downloadGameButton.onClick.subscribe(tracker, _ => {
                // Does nothing when no ad is currently held.
                foreach (var ad in currentAd) Application.OpenURL(ad.clickUrl);
            });

            bannerShowHideFn = new BannerShowHideFns(() => {
                show();
                // Success is reported once loading starts, before any ad has actually loaded.
                return AdShowResult.success;
            }, hide);
        }
        
        public void setAds(Ad.Loader loader) {
            var cfg = new Config(loader);
            currentConfig = cfg.some();
        }

        public void clearAds() => currentConfig = Option<Config>.None;

        bool isActive => view.canvas.gameObject.activeSelf;
        void setActive(bool b) => view.canvas.gameObject.SetActive(b);

        void show() {
            if (currentConfig.isNone) {
                Log.d.error($"Trying to show {nameof(LORVARELAdNetBannerController)}, but configuration was not set for it!");
                return;
            }

            var cfg = currentConfig.__unsafeGetValue;
            var thisShow = ++shows;

            Action loadNext = null;
            // Each successful load schedules another run of this same delegate, so ads keep
            // rotating until shows changes. A failed load only logs, so no next load is scheduled
            // and rotation stops on the current ad.
            loadNext = () => cfg.loader().onComplete(
                error => Log.d.error(
                    error
                        .withMessage($"Loading texture for {nameof(LORVARELAdNetBannerController)} failed")
                        .withExtras(current =>
                            current.Add(F.t("message", error.message))
                        )
                ), ad => {
                    // Hidden (or shown again) while it was loading.
                    if (thisShow != shows) {
                        ad.texture.Dispose();
                        return;
                    }
                    // Releases the texture of the ad being replaced before storing the new one.
                    foreach (Ad a in currentAd) {
                        a.texture.Dispose();
                    }

                    currentAd = ad.some();
                    view.image.texture = ad.texture.value;
                    // The animation plays only when the canvas goes from inactive to active, not
                    // when rotating between ads.
                    if (isActive == false) {
                        setActive(true);
                        popUpAnim.play();
                    }

                    // Replaces the handle of the delay that triggered this load, so hide only
                    // needs to dispose the latest one.
                    currentlyShownAdDisposable = ASync.WithDelay(view.showNextBannerAfterXSec, loadNext);
                }
            );
            loadNext();
        }

        void hide() {
            // Invalidates any load still in flight, whose completion will then dispose its own
            // texture.
            shows++;
            setActive(false);
            popUpAnim.rewind(false);

            foreach (Ad ad in currentAd) {
                ad.texture.Dispose();
                currentAd = currentAd.none;
            }
            // Disposes the handle of the scheduled next load.
            currentlyShownAdDisposable.Dispose();
        }

        /// <summary>
        /// Equality and hashing depend only on the loader delegate.
        /// </summary>
        struct Config : IEquatable<Config> {
            public readonly Ad.Loader loader;

            public Config(Ad.Loader loader) {
                this.loader = loader;
            }

            public override string ToString() {
                return "Config(" +
                       "loader: " + loader + 
                       ")";
            }
            public override int GetHashCode() {
                unchecked {
                    var hashCode = 0;
                    hashCode = (hashCode * 397) ^ (loader != null ? loader.GetHashCode() : 0);
                    return hashCode;
                }
            }

            public bool Equals(Config other) {
                return loader.Equals(other.loader);
            }
            public override bool Equals(object obj) {
                if (ReferenceEquals(null, obj)) return false;
                return obj is Config && Equals((Config) obj);
            }
            
            public static bool operator ==(Config left, Config right) {
                return left.Equals(right);
            }

            public static bool operator !=(Config left, Config right) {
                return !left.Equals(right);
            }
        }

        /// <summary>
        /// The controller disposes texture once the ad is replaced or hidden; clickUrl is opened by
        /// the download button.
        /// </summary>
        public struct Ad : IEquatable<Ad> {
            public readonly IDisposable<Texture2D> texture;
            public readonly Url clickUrl;

            public Ad(IDisposable<Texture2D> texture, Url clickUrl) {
                this.texture = texture;
                this.clickUrl = clickUrl;
            }

            public override string ToString() {
                return "Ad(" +
                       "texture: " + texture + ", " +
                       "clickUrl: " + (string) clickUrl + 
                       ")";
            }
            public override int GetHashCode() {
                unchecked {
                    int hashCode = 0;
                    hashCode = (hashCode * 397) ^ (texture != null ? texture.GetHashCode() : 0);
                    hashCode = (hashCode * 397) ^ clickUrl.GetHashCode();
                    return hashCode;
                }
            }

            public bool Equals(Ad other) {
                return texture.Equals(other.texture) && clickUrl.Equals(other.clickUrl);
            }
            public override bool Equals(object obj) {
                if (ReferenceEquals(null, obj)) return false;
                return obj is Ad && Equals((Ad) obj);
            }

            public static bool operator ==(Ad left, Ad right) {
                return left.Equals(right);
            }

            public static bool operator !=(Ad left, Ad right) {
                return !left.Equals(right);
            }

            /// <summary>
            /// The future completes with a LogEntry on failure, which show logs, or with an Ad to
            /// display.
            /// </summary>
            public delegate Future<Either<LogEntry, Ad>> Loader();
        }
    }
}
