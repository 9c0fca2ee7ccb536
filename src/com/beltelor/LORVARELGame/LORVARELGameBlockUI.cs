using UnityEngine;
using UnityEngine.UI;

namespace com.beltelor.LORVARELGame {
  /// The overlay that blocks UI input while an ad is shown (the "LORVARELGame BlockUI" resource), with its spinner.
  public class LORVARELGameBlockUI : MonoBehaviour {
    /// Covers the screen and takes the taps, so that none reaches the game beneath.
    public Image blocker;
    public GameObject spinner;
  }
}
