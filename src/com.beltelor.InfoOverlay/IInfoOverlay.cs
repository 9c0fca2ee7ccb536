/*
 * Contract to show a text overlay and later hide it.
 */
namespace com.beltelor.InfoOverlay {
  public interface IInfoOverlay {
    void showInfo(string text);
    void hideInfo();
  }
}
