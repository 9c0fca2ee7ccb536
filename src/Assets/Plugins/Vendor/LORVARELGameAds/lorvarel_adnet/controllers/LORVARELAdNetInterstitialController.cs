/*
 * Shows an interstitial ad on a view, either as a static image or as a video followed by an image,
 * and reports Shown, Closed or Clicked events. Both public entry points end in startDisplay. It
 * resets the view, plays a randomly chosen appear animation, and enables the exit and download
 * buttons once that animation ends. A button press then plays the matching disappear animation,
 * runs the caller's cleanup and completes the returned future. For video, startDisplayVideo builds
 * a VideoPlayer on a new GameObject and calls startDisplay once preparation completes, or after an
 * error that happens before preparation. A reactive close-button state decides whether clicks are
 * accepted and whether the countdown timer is shown.
 */
using System;
using System.Collections.Immutable;
using com.beltelor.LORVARELGame.AdNetworks;
using com.beltelor.LORVARELGame.lorvarel_adnet.views;
using com.beltelor.LORVARELLib.Collection;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Data.typeclasses;
using com.beltelor.LORVARELLib.dispose;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Logger;
using com.beltelor.LORVARELLib.Reactive;
using com.beltelor.LORVARELLib.Tween.fun_tween;
using com.beltelor.LORVARELLib.Tween.sequence;
using UnityEngine;
using UnityEngine.Video;
using ColorExts = com.beltelor.LORVARELLib.Extensions.ColorExts;
using Log = com.beltelor.LORVARELLib.Logger.Log;
using Object = UnityEngine.Object;

namespace com.beltelor.LORVARELGame.LORVARELGameAds.lorvarel_adnet.controllers {
  /// <summary>
  /// Holds no state between displays apart from the shared view and the random generator, so a new
  /// display begins by resetting the view.
  /// </summary>
  public class LORVARELAdNetInterstitialController {
    private readonly LORVARELAdNetInterstitialAdView view;
    private LORVARELLib.Reactive.IObservable<Unit> onExitClick => view.exitButton.onClick;
    /// <summary>
    /// Returns one of the three appear/disappear pairs each time it is called.
    /// </summary>
    private readonly Fn<StartToEndAnimation> getRandomAnimation; 

    public LORVARELAdNetInterstitialController(LORVARELAdNetInterstitialAdView view) {
      this.view = view;

      {
        // The array has three elements, so the non-empty conversion cannot fail here.
        var animations = ImmutableArray.Create(
          new StartToEndAnimation(
            new TimedSequence(time => fadeTween(0f, 1f, time, Eases.linear)),
            new TimedSequence(time => fadeTween(1f, 0f, time, Eases.linear))
          ),
          new StartToEndAnimation(
            scaleUpAndSpinInterstitial, scaleDownAndSpinInterstitial
          ),
          new StartToEndAnimation(
            dropInInterstitial, dropOutInterstitial
          )
        ).toNonEmpty().__unsafeGetValue;
          
        // The lambda captures r and passes it by ref, so every call advances the same generator
        // state instead of reusing the seed.
        var r = Rng.now;
        getRandomAnimation = () => animations.random(ref r);
      }
    }

    /// <summary>
    /// Builds a tween for the given duration in seconds; the durations come from the view's appear
    /// and close settings.
    /// </summary>
    private delegate TweenTimelineElement TimedSequence(float time);

    /// <summary>
    /// Pairs an appear tween with the disappear tween that reverses it on the same objects, so both
    /// halves of one display must come from the same pair.
    /// </summary>
    private struct StartToEndAnimation : IEquatable<StartToEndAnimation> {
      public readonly TimedSequence start;
      public readonly TimedSequence end;
      public StartToEndAnimation(TimedSequence start, TimedSequence end) {
        this.start = start;
        this.end = end;
      }
      public override string ToString() =>
        $"StartToEndAnimation(start: {start}, end: {end})";
      /// <summary>
      /// Mixes the two delegate hashes with the multiplier 397; a null delegate adds 0.
      /// </summary>
      public override int GetHashCode() {
        unchecked {
          var hashCode = 0;
          hashCode = (hashCode * 397) ^ (!ReferenceEquals(start, null) ? start.GetHashCode() : 0);
          hashCode = (hashCode * 397) ^ (!ReferenceEquals(end, null) ? end.GetHashCode() : 0);
          return hashCode;
        } 
      }
      public bool Equals(StartToEndAnimation other) =>
        start.Equals(other.start) && end.Equals(other.end);
      public override bool Equals(object obj) =>
        !ReferenceEquals(null, obj) &&
        obj is StartToEndAnimation && Equals((StartToEndAnimation) obj);
      public static bool operator ==(StartToEndAnimation left, StartToEndAnimation right) =>
        left.Equals(right);
      public static bool operator !=(StartToEndAnimation left, StartToEndAnimation right) =>
        !left.Equals(right);
    }

    /// <param name="allowSkipping">Whether skip button and after timer should be displayed.</param>
    public Future<VideoDisplayResult> startDisplayVideo(ReportAdEvents report, Uri videoPath, Texture2D afterVideo, Url urlForClick, bool allowSkipping) {
      // p gets a single result. It comes from videoEndedAction (videoWatched true), or from the
      // close handler (false) when the ad is dismissed before the video ends.
      return Future<VideoDisplayResult>.async((p, f) => {
        // The view is activated now and the player is built on the next frame.
        resetStateBeforeDisplay();
        ASync.NextFrame(() => {
          // With skipping, the close button is usable at once; otherwise it stays in Timer state
          // until videoEndedAction sets it to Visible.
          var exitAllowed = RxRef.a(allowSkipping ? CloseButtonState.Visible : CloseButtonState.Timer);
          // Completed when the ad is dismissed and handed out in the result, so a caller can wait
          // for closing separately from watching.
          var adClosed = Future.async<Unit>(out var adClosedPromise);
          
          // Starts as a no-op disposable so the Dispose calls below are harmless when no timer
          // routine was started.
          var timerUpdateRoutine = F.emptyDisposable;
          {
            try {
              var go = new GameObject("Video Player");
              Object.DontDestroyOnLoad(go);
              var videoPlayer = go.AddComponent<VideoPlayer>();
              var audioSource = go.AddComponent<AudioSource>();
              // Routes audio track 0 through the player's own AudioSource.
              videoPlayer.audioOutputMode = VideoAudioOutputMode.AudioSource;
              videoPlayer.controlledAudioTrackCount = 1;
              videoPlayer.EnableAudioTrack(0, true);
              videoPlayer.SetTargetAudioSource(0, audioSource);
              // Don't let audio get changed.
              audioSource.ignoreListenerVolume = true;

              // The video renders into a texture that is attached to view.image in
              // prepareCompleted.
              videoPlayer.renderMode = VideoRenderMode.RenderTexture;
              videoPlayer.source = VideoSource.Url;
              videoPlayer.url = videoPath.ToString();
              if (!allowSkipping) {
                timerUpdateRoutine = ASync.EveryFrame(() => {
                  // Remaining fraction for the timer circle, e.g. frame 150 of 300 gives 1 - 0.5 =
                  // 0.5.
                  var endTimeRatio = 1f - ((float) videoPlayer.frame / videoPlayer.frameCount);
                  view.timerCircle.fillAmount = endTimeRatio;
                  // frameCount is cast so the subtraction is signed; e.g. (300 - 150) / 30 fps = 5
                  // seconds, and 5.2 would round up to 6.
                  var seconds = Mathf.CeilToInt(((long) videoPlayer.frameCount - videoPlayer.frame) / videoPlayer.frameRate);
                  view.timerText.text = Str.s(seconds);
                  // In debug builds, holding S plays the video ten times faster.
                  if (Debug.isDebugBuild)
                    videoPlayer.playbackSpeed = Input.GetKey(KeyCode.S) ? 10 : 1;
                  return true;
                });
              }
              // Reaching the last frame counts as the video being watched.
              videoPlayer.loopPointReached += _ => videoEndedAction();
              videoPlayer.errorReceived += (_, message) => {
                Log.d.error("Video playback error received", F.t("message", message));
                videoEndedAction();
                // Failed before it was prepared: show what follows the video, so that it can be closed.
                if (!videoPlayer.isPrepared) display();
              };

              // Playback, texture and display start only after preparation, so the ad is not shown
              // with an empty image.
              videoPlayer.prepareCompleted += _ => {
                videoPlayer.Play();
                audioSource.Play();
                view.image.texture = videoPlayer.texture;
                display();
              };

              // The cleanup passed here stops the player, clears the image and destroys the
              // player's GameObject after the disappear animation.
              void display() =>
                startDisplay(report, urlForClick, () => {
                    videoPlayer.Stop();
                    view.image.texture = null;
                    Object.Destroy(go);
                  }, exitAllowed)
                  .onComplete(__ => {
                    // Runs once the ad has been dismissed; if the video had not ended yet, the
                    // caller receives videoWatched false.
                    timerUpdateRoutine.Dispose();
                    adClosedPromise.complete(F.unit);
                    if (!f.isCompleted) {
                      p.complete(new VideoDisplayResult(false, adClosed));
                    }
                  });

              // Preparation is asynchronous, so every handler above is attached before it starts.
              videoPlayer.Prepare();
            } catch (Exception e) {
              Log.d.error($"Error while playing video ad from '{videoPath}'!", e);
              videoEndedAction();
            }
          }

          // Shows the after-video image and makes the close button usable; tryComplete fails when
          // the close path already completed p, and that case is logged.
          void videoEndedAction() {
            view.image.texture = afterVideo;
            exitAllowed.value = CloseButtonState.Visible;
            timerUpdateRoutine.Dispose();
            
            if (!p.tryComplete(new VideoDisplayResult(true, adClosed))) {
              Log.d.error("Video ended after being closed");
            }
          }
        });
      });
    }
    
    /// <summary>
    /// adClosed completes when the ad is dismissed, which can be later than when videoWatched is
    /// reported.
    /// </summary>
    public struct VideoDisplayResult : IEquatable<VideoDisplayResult> {
      public readonly bool videoWatched;
      public readonly Future<Unit> adClosed;
      public VideoDisplayResult(bool videoWatched, Future<Unit> adClosed) {
        this.videoWatched = videoWatched;
        this.adClosed = adClosed;
      }
      public override string ToString() =>
        $"VideoDisplayResult(videoWatched: {videoWatched}, adClosed: {adClosed})";
      /// <summary>
      /// Same 397-based combination as StartToEndAnimation.
      /// </summary>
      public override int GetHashCode() {
        unchecked {
          var hashCode = 0;
          hashCode = (hashCode * 397) ^ videoWatched.GetHashCode();
          hashCode = (hashCode * 397) ^ adClosed.GetHashCode();
          return hashCode;
        } 
      }
      public bool Equals(VideoDisplayResult other) =>
        videoWatched.Equals(other.videoWatched) && adClosed.Equals(other.adClosed);
      public override bool Equals(object obj) =>
        !ReferenceEquals(null, obj) &&
        obj is VideoDisplayResult && Equals((VideoDisplayResult) obj);
      public static bool operator ==(VideoDisplayResult left, VideoDisplayResult right) =>
        left.Equals(right);
      public static bool operator !=(VideoDisplayResult left, VideoDisplayResult right) =>
        !left.Equals(right);
    }       

    /// <summary>
    /// Images need no timer, so the close state is fixed at Visible and the cleanup only clears the
    /// texture.
    /// </summary>
    public Future<Unit> startDisplayImage(ReportAdEvents report, Texture2D adTexture, Url urlForClick) {
      view.image.texture = adTexture;

      return startDisplay(
        report, urlForClick, 
        () => { view.image.texture = null; },
        RxVal.a(CloseButtonState.Visible)
      );
    }

    /// <summary>
    /// The animations leave the background faded, scaled to zero, spun or moved off-screen, so
    /// alpha, scale, rotation and position are restored before each display. The background stays
    /// hidden until the appear animation starts.
    /// </summary>
    private void resetStateBeforeDisplay() {
      view.gameObject.SetActive(true);
      view.canvas.gameObject.SetActive(true);
      view.interstitialBackground.gameObject.SetActive(false);
      view.exitButton.gameObject.SetActive(false);
      view.timerParent.gameObject.SetActive(false);
      view.interstitialBackground.setAlpha(1);
      view.image.color = view.image.color.withAlpha(1);
      view.interstitialBackground.transform.localScale = Vector3.one;
      view.interstitialBackground.transform.localRotation = Quaternion.identity;
      view.interstitialBackground.transform.localPosition = Vector3.zero;
    }

    private enum CloseButtonState {
      Visible,
      Hidden,
      Timer
    }

    /// <summary>
    /// Completes once the disappear animation finishes, after cleanup has run and the view has been
    /// deactivated.
    /// </summary>
    private Future<Unit> startDisplay(ReportAdEvents report, Url urlForClick, Action cleanup, IRxVal<CloseButtonState> closeState) {
      return Future<Unit>.async(p => {
        // Shown is reported before any animation plays.
        report(AdEvent.Shown);
        resetStateBeforeDisplay();

        // A plain local captured by the click handlers; it is set only after the appear animation
        // ends.
        var downloadButtonEnabled = false;
        var tracker = new DisposableTracker();
        var closeButtonEnabled = RxRef.a(false);
        // The exit button appears only when the appear animation has ended and the state is not
        // Hidden. In Timer state it is visible but its clicks are ignored, and each time it
        // appears it scales up from zero over 0.3 seconds.
        closeButtonEnabled.zip(closeState.map(s => s != CloseButtonState.Hidden), F.and2)
                          .subscribe(tracker, active => {
                            view.exitButton.gameObject.SetActive(active);
                            if (active) {
                              view.exitButton.transform.localScale = Vector3.zero;
                              scaleUpTween(view.exitButton.transform, 0.3f)
                                .managed(TweenTime.DeltaTime, view.interstitialShowFor.seconds)
                                .play(true);
                            }
                          });
        closeState.subscribe(tracker, state => {
                    view.timerParent.SetActive(state == CloseButtonState.Timer);
                  });

        // Picked once per display so that hideAd plays the end of the same pair.
        var animation = getRandomAnimation();

        // The background is activated when the tween starts, because resetStateBeforeDisplay hid
        // it.
        animation.start(view.interstitialAppearIn.seconds)
          .managed(TweenTime.DeltaTime, 0)
          .addOnStartCallback(_ => view.interstitialBackground.gameObject.SetActive(true))
          .addOnEndCallback(a => {
            downloadButtonEnabled = true;
            closeButtonEnabled.value = true;
         })
         .play(true);

        // Kept apart from tracker so the click handlers are dropped as soon as hideAd begins,
        // preventing a second close during the disappear animation. The button and timer
        // subscriptions stay alive until that animation ends.
        var localTracker = new DisposableTracker();
        onExitClick.subscribe(localTracker, a => {
          // Clicks are ignored while the countdown runs.
          if (closeState.value != CloseButtonState.Visible) return;
          report(AdEvent.Closed);
          hideAd();
        });

        view.downloadGameButton.onClick.subscribe(localTracker, a => {
          // Download needs both the finished appear animation and a Visible close state.
          if (!downloadButtonEnabled || closeState.value != CloseButtonState.Visible) return;
          report(AdEvent.Clicked);
          Application.OpenURL(urlForClick.s());
          hideAd();
        });

        void hideAd() {
          localTracker.Dispose();
          closeButtonEnabled.value = false;
          downloadButtonEnabled = false;
          animation.end(view.interstitialCloseIn.seconds)
            .managed(TweenTime.DeltaTime, 0)
            .addOnEndCallback(_ => {
              // Subscriptions end and cleanup runs before the caller's future completes.
              tracker.Dispose();
              cleanup();
              p.complete(F.unit);
              view.gameObject.SetActive(false);
            })
            .play(true);
        }
      });
    }

    private static TweenTimelineElement scaleUpTween(Transform transform, float duration) =>
      Tweener.tweenScale(transform, Vector3.zero, Vector3.one, Eases.quadOut, duration);

    private static TweenTimelineElement scaleDownTween(Transform transform, float duration) =>
      Tweener.tweenScale(transform, Vector3.one, Vector3.zero, Eases.quadOut, duration);

    /// <summary>
    /// Turns the transform the given number of full turns around z; the appear animation uses -2
    /// and the disappear animation uses 2.
    /// </summary>
    private static TweenTimelineElement spinTween(Transform transform, int times, float duration) =>
      Tweener.tweenLocalRotation(transform, Vector3.zero, new Vector3(0, 0, times) * 360, Eases.quadOut, duration);

    /// <summary>
    /// Scale-up and spin run together for time, then a punch toward 1.125 scale runs for another
    /// time, so the whole tween lasts 2 × time. The punch count is time × 7 truncated, e.g. 0.5 s
    /// gives 3.
    /// </summary>
    private TimedSequence scaleUpAndSpinInterstitial
      => time => TweenTimeline.builder()
        .insert(0, scaleUpTween(view.interstitialBackground.transform, time))
        .insert(0, spinTween(view.interstitialBackground.transform, -2, time))
        .append(Tweener.tweenScale(view.interstitialBackground.transform, Vector3.one, Vector3.one * 1.125f, Eases.punch((int) (time * 7), 0.7f), time))
        .build();
    
    /// <summary>
    /// Scales to zero while spinning two turns, mirroring the appear tween.
    /// </summary>
    private TimedSequence scaleDownAndSpinInterstitial
      => time => TweenTimeline.parallel(
            scaleDownTween(view.interstitialBackground.transform, time),
            spinTween(view.interstitialBackground.transform, 2, time)
          )
          .build();
    
    /// <summary>
    /// Fades the background and the ad image alpha together so the ad fades as a whole.
    /// </summary>
    private TweenTimelineElement fadeTween(float from, float to, float duration, Ease ease) =>
      TweenTimeline.parallel(
        Tweener.tweenFloat(from, to, ease, duration, view.interstitialBackground.setAlpha),
        Tweener.tweenColorAlpha(view.image, from, to, ease, duration)
      ).build();

    private TimedSequence dropInInterstitial
      => time => dropFromAboveScreen(view.interstitialBackground.rectTransform, time);

    /// <summary>
    /// Starts 1.5 rect heights above the centre, which is off-screen for a centred panel, and
    /// bounces into place.
    /// </summary>
    private static TweenTimelineElement dropFromAboveScreen(RectTransform transform, float duration) =>
      Tweener.tweenLocalPosition(
        transform, Vector3.zero.addY(transform.rect.height * 1.5f),Vector3.zero, Eases.bounceOut,duration
      );

    private TimedSequence dropOutInterstitial
      => time => dropBelowScreen(view.interstitialBackground.rectTransform, time);

    /// <summary>
    /// Leaves 1.5 rect heights below the centre with a back-in ease.
    /// </summary>
    private static TweenTimelineElement dropBelowScreen(RectTransform transform, float duration) =>
      Tweener.tweenLocalPosition(
        transform, Vector3.zero, Vector3.zero.addY(-transform.rect.height * 1.5f), Eases.backIn, duration
      );
  }
}
