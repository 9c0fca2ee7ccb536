// Stand-in for Unity's UI layout pieces (RectTransform, Canvas, RectTransformUtility) and UnityEngine.UI.Image.
// Canvases render as screen overlays here: a screen point in pixels is a world point.

namespace UnityEngine {
  /// A transform with a rectangle of `sizeDelta` around its `pivot`. Give it to a game object by naming it in
  /// the game object's constructor, as in Unity.
  public class RectTransform : Transform {
    public Vector2 sizeDelta;
    public Vector2 pivot = new Vector2(0.5f, 0.5f);

    internal bool contains(Vector2 worldPoint) {
      var local = (Vector2) InverseTransformPoint(worldPoint);
      var min = new Vector2(-pivot.x * sizeDelta.x, -pivot.y * sizeDelta.y);
      return local.x >= min.x && local.y >= min.y && local.x < min.x + sizeDelta.x && local.y < min.y + sizeDelta.y;
    }
  }

  public class Canvas : Behaviour {
    public int sortingLayerID;
    public Camera worldCamera;
  }

  public static class RectTransformUtility {
    /// The screen point in `rect`'s local space (the camera is not used: canvases are overlays here).
    public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint) {
      localPoint = rect.InverseTransformPoint(screenPoint);
      return true;
    }
  }
}

namespace UnityEngine.UI {
  public class Image : Behaviour {
    public Color color = Color.white;
    public float fillAmount = 1;
  }
}

namespace UnityEngine.UI {
  /// A label: holds its text.
  public class Text : Behaviour {
    public string text = "";
  }
}
