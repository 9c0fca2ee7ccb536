using UnityEngine;

namespace com.beltelor.LORVARELGame {
  /// The overlay that blocks UI input while an ad is shown (the "LORVARELGame BlockUI" resource), with its spinner.
  public class LORVARELGameBlockUI : MonoBehaviour {
    public GameObject spinner;
  }
}
