// Stand-in for Unity's object model (Object, GameObject, Component, Behaviour, MonoBehaviour, Transform,
// ScriptableObject): a plain scene graph whose lifecycle messages are called by name, as Unity does.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine {
  public class Object {
    [NonSerialized] internal bool destroyed;
    [SerializeField] string _name = "";
    /// A component's name is its game object's.
    public string name {
      get => this is Component c && c.gameObject != null ? c.gameObject.name : _name;
      set { if (this is Component c && c.gameObject != null) c.gameObject.name = value; else _name = value; }
    }
    static int lastInstanceId;
    [NonSerialized] readonly int instanceId = ++lastInstanceId;
    public int GetInstanceID() => instanceId;

    public static implicit operator bool(Object o) => !ReferenceEquals(o, null) && !o.destroyed;
    public static bool operator ==(Object a, Object b) {
      var aNull = !a; var bNull = !b;
      return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
    }
    public static bool operator !=(Object a, Object b) => !(a == b);
    public override bool Equals(object other) => other is Object o ? this == o : other == null && !this;
    public override int GetHashCode() => base.GetHashCode();
    public override string ToString() => $"{name} ({GetType().Name})";

    /// <summary>
    /// Destroy acts at once in this stub, the same as DestroyImmediate, while Unity waits until the
    /// end of the current frame before it destroys the object.
    /// </summary>
    public static void Destroy(Object obj) => DestroyImmediate(obj);

    public static void DestroyImmediate(Object obj) {
      if (!obj) return;
      if (obj is GameObject go) go.destroy();
      else if (obj is Component c) c.destroyComponent();
      else obj.destroyed = true;
    }

    /// <summary>
    /// Does nothing in this stub. In Unity it keeps the object alive through a later scene load.
    /// </summary>
    public static void DontDestroyOnLoad(Object target) {}

    public static T Instantiate<T>(T original) where T : Object => Cloning.instantiate(original, null);

    public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object =>
      Cloning.instantiate(original, null, t => { t.position = position; t.rotation = rotation; });
  }

  public class GameObject : Object {
    [NonSerialized] internal readonly List<Component> components = new List<Component>();
    [NonSerialized] internal bool _activeSelf = true;
    /// A prefab loaded from Resources: kept inactive itself, its copies start active.
    [NonSerialized] internal bool prefabAsset;

    public GameObject(string name, params Type[] components) {
      this.name = name;
      EngineHost.sceneObjects.Add(this);
      // A RectTransform named here takes the place of the Transform.
      var tType = components.FirstOrDefault(typeof(Transform).IsAssignableFrom) ?? typeof(Transform);
      var t = (Transform) Activator.CreateInstance(tType);
      t.gameObject = this;
      this.components.Add(t);
      foreach (var c in components) if (c != tType) AddComponent(c);
    }

    public Transform transform => (Transform) components[0];
    public GameObject gameObject => this;
    public bool activeSelf => _activeSelf;
    public bool activeInHierarchy => _activeSelf && (!transform.parent || transform.parent.gameObject.activeInHierarchy);
    public string tag = "Untagged";
    public int layer;

    public void SetActive(bool value) {
      if (_activeSelf == value) return;
      var affected = transform.selfAndDescendants().SelectMany(t => t.gameObject.components).OfType<Behaviour>()
        .Where(b => b.isActiveAndEnabled != value).ToList();
      _activeSelf = value;
      foreach (var b in affected) b.activeChanged();
    }

    public Component AddComponent(Type type) {
      var c = (Component) Activator.CreateInstance(type, true);
      c.gameObject = this;
      components.Add(c);
      Cloning.initSerialized(c);
      c.afterCreated();
      return c;
    }

    public T AddComponent<T>() where T : Component => (T) AddComponent(typeof(T));
    public Component GetComponent(Type type) => components.FirstOrDefault(c => !c.destroyed && type.IsInstanceOfType(c));
    public T GetComponent<T>() => (T) (object) GetComponent(typeof(T));
    public T[] GetComponents<T>() => components.Where(c => !c.destroyed).OfType<T>().ToArray();
    public T[] GetComponentsInChildren<T>(bool includeInactive = false) => transform.GetComponentsInChildren<T>(includeInactive);
    /// <summary>
    /// Compares against any string here, while Unity reports an error when the tag is not defined
    /// in the project.
    /// </summary>
    public bool CompareTag(string t) => tag == t;

    internal void destroy() {
      if (destroyed) return;
      foreach (var child in transform.children.ToList()) child.gameObject.destroy();
      foreach (var c in components.Skip(1).Reverse().ToList()) c.destroyComponent();
      destroyed = true;
      EngineHost.sceneObjects.Remove(this);
      transform.destroyed = true;
      transform.SetParent(null);
    }
  }

  public class Component : Object {
    [NonSerialized] internal GameObject _gameObject;
    public GameObject gameObject { get => _gameObject; internal set => _gameObject = value; }
    public Transform transform => gameObject.transform;

    public Component GetComponent(Type type) => gameObject.GetComponent(type);
    public T GetComponent<T>() => gameObject.GetComponent<T>();
    public T[] GetComponents<T>() => gameObject.GetComponents<T>();
    public T[] GetComponentsInChildren<T>(bool includeInactive = false) =>
      transform.selfAndDescendants().Where(t => includeInactive || t.gameObject.activeInHierarchy)
        .SelectMany(t => t.gameObject.GetComponents<T>()).ToArray();
    public void GetComponentsInChildren<T>(bool includeInactive, List<T> result) {
      result.Clear();
      result.AddRange(GetComponentsInChildren<T>(includeInactive));
    }
    public bool CompareTag(string t) => gameObject.CompareTag(t);

    internal virtual void afterCreated() {}

    internal virtual void destroyComponent() {
      destroyed = true;
      gameObject.components.Remove(this);
    }

    /// Calls a lifecycle message by name, public or private, as Unity does.
    internal void message(string method, params object[] args) {
      var m = Messages.find(GetType(), method, args.Length);
      if (m == null) return;
      try { m.Invoke(this, args.Length == m.GetParameters().Length ? args : new object[0]); }
      catch (TargetInvocationException e) { Debug.LogException(e.InnerException, this); }
    }
  }

  static class Messages {
    static readonly Dictionary<Tuple<Type, string, int>, MethodInfo> cache = new Dictionary<Tuple<Type, string, int>, MethodInfo>();

    /// A method with the given name taking the given arguments, or none; found through the base classes too.
    public static MethodInfo find(Type type, string name, int argCount) {
      var key = Tuple.Create(type, name, argCount);
      if (cache.TryGetValue(key, out var found)) return found;
      const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
      MethodInfo result = null;
      for (var t = type; t != null && result == null; t = t.BaseType)
        result = t.GetMethods(flags).FirstOrDefault(m => m.Name == name && m.GetParameters().Length == argCount)
          ?? (argCount > 0 ? t.GetMethods(flags).FirstOrDefault(m => m.Name == name && m.GetParameters().Length == 0) : null);
      cache[key] = result;
      return result;
    }
  }

  public class Behaviour : Component {
    [SerializeField] bool _enabled = true;
    [NonSerialized] internal bool wasActiveAndEnabled;

    public bool enabled {
      get => _enabled;
      set {
        if (_enabled == value) return;
        _enabled = value;
        activeChanged();
      }
    }

    public bool isActiveAndEnabled => _enabled && !destroyed && gameObject.activeInHierarchy;

    internal override void afterCreated() => activeChanged();

    internal virtual void activeChanged() {
      var now = isActiveAndEnabled;
      if (now == wasActiveAndEnabled) return;
      wasActiveAndEnabled = now;
      onActiveChanged(now);
    }

    internal virtual void onActiveChanged(bool active) {}

    internal override void destroyComponent() {
      if (wasActiveAndEnabled) { wasActiveAndEnabled = false; onActiveChanged(false); }
      base.destroyComponent();
    }
  }

  public class MonoBehaviour : Behaviour {
    [NonSerialized] bool awoken;
    [NonSerialized] internal bool started;
    [NonSerialized] internal readonly List<Coroutine> coroutines = new List<Coroutine>();

    internal override void afterCreated() {
      EngineHost.behaviours.Add(this);
      if (gameObject.activeInHierarchy) awake();
      base.afterCreated();
    }

    void awake() {
      if (awoken) return;
      awoken = true;
      message("Awake");
    }

    internal override void onActiveChanged(bool active) {
      if (active) { awake(); message("OnEnable"); }
      else {
        if (!gameObject.activeInHierarchy || destroyed) StopAllCoroutines();
        message("OnDisable");
      }
    }

    internal override void destroyComponent() {
      base.destroyComponent();
      StopAllCoroutines();
      EngineHost.behaviours.Remove(this);
      if (awoken) message("OnDestroy");
    }

    internal void send(string method, params object[] args) {
      if (isActiveAndEnabled) message(method, args);
    }

    /// Runs the coroutine at once up to its first yield, then on the frame loop.
    public Coroutine StartCoroutine(System.Collections.IEnumerator routine) {
      // No check of the game object's state is made here, while Unity refuses, with an error, to
      // start a coroutine on an inactive game object.
      var c = new Coroutine(this, routine);
      coroutines.Add(c);
      c.step();
      return c;
    }

    public void StopCoroutine(Coroutine routine) {
      if (routine == null) return;
      routine.stop();
      coroutines.Remove(routine);
    }

    public void StopAllCoroutines() {
      foreach (var c in coroutines.ToList()) c.stop();
      coroutines.Clear();
    }
  }

  public class ScriptableObject : Object {
    public static T CreateInstance<T>() where T : ScriptableObject => (T) CreateInstance(typeof(T));
    /// <summary>
    /// Only constructs the object in this stub, while Unity also sends a new ScriptableObject Awake
    /// and OnEnable.
    /// </summary>
    public static ScriptableObject CreateInstance(Type type) => (ScriptableObject) Activator.CreateInstance(type, true);
  }

  public enum Space { World, Self }

  public class Transform : Component, IEnumerable<Transform> {
    [NonSerialized] internal readonly List<Transform> children = new List<Transform>();
    [NonSerialized] Transform _parent;

    public Vector3 localPosition;
    public Quaternion localRotation = Quaternion.identity;
    public Vector3 localScale = Vector3.one;

    public Vector3 localEulerAngles { get => localRotation.eulerAngles; set => localRotation = Quaternion.Euler(value); }
    public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }

    public void Rotate(Vector3 eulers, Space relativeTo = Space.Self) {
      if (relativeTo == Space.Self) localRotation = localRotation * Quaternion.Euler(eulers);
      else rotation = Quaternion.Euler(eulers) * rotation;
    }

    public Transform parent { get => _parent; set => SetParent(value); }
    public int childCount => children.Count;
    public Transform GetChild(int index) => children[index];

    public void SetParent(Transform p) => SetParent(p, true);

    public void SetParent(Transform p, bool worldPositionStays) {
      var pos = position; var rot = rotation;
      if (_parent) _parent.children.Remove(this);
      _parent = p;
      if (p) p.children.Add(this);
      // Only position and rotation are kept here, while Unity with worldPositionStays also changes
      // localScale so that the world scale stays the same.
      if (worldPositionStays) { position = pos; rotation = rot; }
    }

    public Vector3 position {
      get => _parent ? _parent.TransformPoint(localPosition) : localPosition;
      set => localPosition = _parent ? _parent.InverseTransformPoint(value) : value;
    }

    public Quaternion rotation {
      get => _parent ? _parent.rotation * localRotation : localRotation;
      set => localRotation = _parent ? Quaternion.Inverse(_parent.rotation) * value : value;
    }

    public Vector3 lossyScale => _parent ? Vector3.Scale(_parent.lossyScale, localScale) : localScale;

    public Vector3 TransformPoint(Vector3 p) => position + rotation * Vector3.Scale(lossyScale, p);

    public Vector3 InverseTransformPoint(Vector3 p) {
      var local = Quaternion.Inverse(rotation) * (p - position);
      var s = lossyScale;
      return new Vector3(local.x / s.x, local.y / s.y, local.z / s.z);
    }

    internal IEnumerable<Transform> selfAndDescendants() =>
      new[] { this }.Concat(children.ToList().SelectMany(c => c.selfAndDescendants()));

    public IEnumerator<Transform> GetEnumerator() => children.ToList().GetEnumerator();
    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
  }
}
