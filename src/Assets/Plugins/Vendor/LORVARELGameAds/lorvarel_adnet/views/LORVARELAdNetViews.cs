using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Reactive;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace com.beltelor.LORVARELGame.lorvarel_adnet.views {
  /// The UI of the own ad net's bottom banner, driven by LORVARELAdNetBannerController.
  public class LORVARELAdNetBannerAdView : MonoBehaviour {
    public Canvas canvas;
    /// Shows the banner; its parent pops up when a banner appears.
    public RawImage image;
    public LORVARELAdNetButton downloadGameButton;
    public float showNextBannerAfterXSec = 30;
  }

  /// The UI of the own ad net's interstitial, driven by LORVARELAdNetInterstitialController.
  public class LORVARELAdNetInterstitialAdView : MonoBehaviour {
    public Canvas canvas;
    public RawImage interstitialBackground, image;
    public LORVARELAdNetButton exitButton, downloadGameButton;
    /// Shown while a video that can't be skipped plays.
    public GameObject timerParent;
    public Image timerCircle;
    public Text timerText;
    public Duration
      interstitialAppearIn = Duration.fromSeconds(0.5f),
      interstitialCloseIn = Duration.fromSeconds(0.5f),
      /// How long the ad shows before its close button appears.
      interstitialShowFor = Duration.fromSeconds(1);
  }

  /// A button of the ad views: its clicks as events.
  public class LORVARELAdNetButton : MonoBehaviour, IPointerClickHandler {
    readonly Subject<Unit> _onClick = new Subject<Unit>();
    public LORVARELLib.Reactive.IObservable<Unit> onClick => _onClick;

    public void OnPointerClick(PointerEventData eventData) => _onClick.push(F.unit);
  }
}
