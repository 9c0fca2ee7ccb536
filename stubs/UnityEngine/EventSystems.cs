// Stand-in for Unity's UnityEngine.EventSystems: the event system raycasts the enabled UI images under a point
// (the one drawn last first) and ExecuteEvents hands pointer events to the handlers on a game object.
using System.Collections.Generic;
using System.Linq;
using UnityEngine.UI;

namespace UnityEngine.EventSystems {
  public interface IEventSystemHandler {}
  public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
  public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
  public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
  public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData eventData); }
  public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }

  public class BaseEventData {
    public readonly EventSystem eventSystem;
    public BaseEventData(EventSystem eventSystem) { this.eventSystem = eventSystem; }
  }

  public class PointerEventData : BaseEventData {
    public enum InputButton { Left = 0, Right = 1, Middle = 2 }
    public Vector2 position;
    /// How far the pointer moved since the last drag event.
    public Vector2 delta;
    public InputButton button;
    public PointerEventData(EventSystem eventSystem) : base(eventSystem) {}
  }

  public struct RaycastResult {
    public GameObject gameObject;
  }

  public class EventSystem : MonoBehaviour {
    /// The last enabled event system.
    public static EventSystem current { get; set; }

    void OnEnable() => current = this;
    void OnDisable() { if (current == this) current = null; }

    /// The UI images under `eventData.position`, topmost (last in hierarchy order) first.
    public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults) {
      raycastResults.Clear();
      raycastResults.AddRange(
        EngineHost.sceneObjects.Where(go => go && !go.transform.parent)
          .SelectMany(go => go.transform.selfAndDescendants())
          .Where(t => t is RectTransform rt && rt.contains(eventData.position))
          .Where(t => t.gameObject.GetComponents<Image>().Any(i => i.isActiveAndEnabled))
          .Reverse()
          .Select(t => new RaycastResult { gameObject = t.gameObject })
      );
    }
  }

  public static class ExecuteEvents {
    public delegate void EventFunction<T1>(T1 handler, BaseEventData eventData);

    public static readonly EventFunction<IPointerDownHandler> pointerDownHandler = (h, d) => h.OnPointerDown((PointerEventData) d);
    public static readonly EventFunction<IPointerUpHandler> pointerUpHandler = (h, d) => h.OnPointerUp((PointerEventData) d);
    public static readonly EventFunction<IPointerClickHandler> pointerClickHandler = (h, d) => h.OnPointerClick((PointerEventData) d);

    /// Runs `callbackFunction` on the enabled handlers of the first object, from `root` up its parents, that has
    /// any; returns that object, or null.
    public static GameObject ExecuteHierarchy<T>(GameObject root, BaseEventData eventData, EventFunction<T> callbackFunction)
      where T : IEventSystemHandler {
      for (var t = root ? root.transform : null; t; t = t.parent) {
        var handlers = t.gameObject.GetComponents<T>().Where(h => !(h is Behaviour b) || b.isActiveAndEnabled).ToList();
        if (handlers.Count == 0) continue;
        foreach (var h in handlers) callbackFunction(h, eventData);
        return t.gameObject;
      }
      return null;
    }
  }
}
