using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Logger;

namespace com.beltelor.InfoOverlay {
  /// A line of text over the game that tells testers which ads are showing.
  public class InfoOverlay : IInfoOverlay {
    public static readonly InfoOverlay instance = new InfoOverlay();

    /// The text shown now.
    public Option<string> text { get; private set; }

    public void showInfo(string text) {
      this.text = text.some();
      if (Log.d.isDebug()) Log.d.debug($"{nameof(InfoOverlay)}: {text}");
    }

    public void hideInfo() => text = Option<string>.None;
  }
}
