// Stands in for one ad unit of an ad SDK (what the stand-in SDKs below hand out): a load reports loaded, or
// failed with no fill when its SDK does not fill, on a later frame; a loaded ad shown opens, is watched to the
// end (rewarded) and closes on the frames after; a banner shows and hides at once.
using System;

namespace AdSdks {
  public abstract class SdkAd {
    readonly Func<bool> fills;
    public readonly string placementId;

    protected SdkAd(string placementId, Func<bool> fills) {
      this.placementId = placementId;
      this.fills = fills;
    }

    public bool isLoaded { get; private set; }
    public bool visible { get; private set; }
    public event Action loaded, opened, closed;
    /// With whether it failed for lack of an ad (no fill).
    public event Action<bool> failedToLoad;
    /// With whether it was watched to the end.
    public event Action<bool> finished;

    public void load() => SdkFrames.later(() => {
      isLoaded = fills();
      if (isLoaded) loaded?.Invoke(); else failedToLoad?.Invoke(true);
    });

    public void show() {
      if (!isLoaded) return;
      isLoaded = false;
      SdkFrames.later(() => opened?.Invoke(), () => finished?.Invoke(true), () => closed?.Invoke());
    }

    /// Banners: shown until hidden.
    public void showBanner() => visible = isLoaded;
    public void hideBanner() => visible = false;
  }
}
