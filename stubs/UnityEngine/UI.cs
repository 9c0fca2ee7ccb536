// Stand-in for Unity's UI layout pieces (RectTransform, Canvas, RectTransformUtility) and UnityEngine.UI.Image.
// Canvases render as screen overlays here: a screen point in pixels is a world point.

namespace UnityEngine {
  /// A transform with a rectangle of `sizeDelta`, stretched by the share of the parent's rectangle (the screen's
  /// under no RectTransform) between its anchors, around its `pivot`. Give it to a game object by naming it in
  /// the game object's constructor, as in Unity.
  public class RectTransform : Transform {
    public Vector2 sizeDelta;
    public Vector2 pivot = new Vector2(0.5f, 0.5f);
    public Vector2 anchorMin = new Vector2(0.5f, 0.5f), anchorMax = new Vector2(0.5f, 0.5f);
    Vector2 size => sizeDelta +
      (Vector2) Vector3.Scale(anchorMax - anchorMin, parent is RectTransform r ? r.size : new Vector2(Screen.width, Screen.height));
    public Rect rect { get { var s = size; return new Rect(-pivot.x * s.x, -pivot.y * s.y, s.x, s.y); } }

    internal bool contains(Vector2 worldPoint) {
      var local = (Vector2) InverseTransformPoint(worldPoint);
      var r = rect;
      return local.x >= r.x && local.y >= r.y && local.x < r.x + r.width && local.y < r.y + r.height;
    }
  }

  public struct Rect {
    public float x, y, width, height;
    public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
  }

  public class Canvas : Behaviour {
    public int sortingLayerID;
    public Camera worldCamera;
  }

  public static class RectTransformUtility {
    /// The screen point in `rect`'s local space (the camera is not used: canvases are overlays here).
    public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint) {
      localPoint = rect.InverseTransformPoint(screenPoint);
      // Always true here; Unity gives false when the screen point's ray misses the rectangle's
      // plane.
      return true;
    }
  }
}

namespace UnityEngine.UI {
  public class Image : Behaviour {
    public Color color = Color.white;
    public float fillAmount = 1;
  }

  /// The base of the UI pieces that draw: a colour over its RectTransform.
  public class Graphic : Behaviour {
    public virtual Color color { get; set; } = Color.white;
    public RectTransform rectTransform => transform as RectTransform;
  }

  public class RawImage : Graphic {
    public Texture texture;
  }

  /// A label: holds its text.
  public class Text : Graphic {
    public string text = "";
  }
}
