// Stand-in for the Unity player loop: the host (a test or the example) advances frames with `frame`, and
// delivers what the physics engine and the renderer would (collisions, triggers, render callbacks).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine {
  public static class EngineHost {
    internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
    static float fixedAccumulator;

    /// Advances one frame of `deltaTime` real seconds: FixedUpdate steps, Start, Update, coroutines, LateUpdate.
    public static void frame(float deltaTime) {
      Time.frameCount++;
      Time.unscaledDeltaTime = deltaTime;
      Time.unscaledTime += deltaTime;
      Time.realtimeSinceStartup += deltaTime;
      var scaled = deltaTime * Time.timeScale;

      fixedAccumulator += scaled;
      while (fixedAccumulator >= Time.fixedDeltaTime) {
        fixedAccumulator -= Time.fixedDeltaTime;
        Time.deltaTime = Time.fixedDeltaTime;
        Time.fixedTime += Time.fixedDeltaTime;
        each(b => b.send("FixedUpdate"));
      }

      Time.deltaTime = scaled;
      Time.time += scaled;
      each(b => {
        if (!b.started) { b.started = true; b.send("Start"); }
      });
      each(b => b.send("Update"));
      each(b => { foreach (var c in b.coroutines.ToList()) c.step(); });
      each(b => b.send("LateUpdate"));
    }

    /// Runs frames of `deltaTime` until `seconds` have passed.
    public static void run(float seconds, float deltaTime = 1 / 60f) {
      for (int i = 0, n = (int) Math.Round(seconds / deltaTime); i < n; i++) frame(deltaTime);
    }

    /// Every live component of type T in the scene.
    internal static IEnumerable<T> objects<T>() where T : Component =>
      sceneObjects.Where(go => go).SelectMany(go => go.GetComponents<T>());
    internal static readonly List<GameObject> sceneObjects = new List<GameObject>();

    static void each(Action<MonoBehaviour> act) {
      foreach (var b in behaviours.ToList()) if (b.isActiveAndEnabled) act(b);
    }

    static void send(GameObject go, string method, object arg) {
      foreach (var b in go.GetComponents<MonoBehaviour>()) b.send(method, arg);
    }

    /// Two colliders start touching: both sides get OnCollisionEnter2D (or OnTriggerEnter2D if either is a trigger).
    public static void contactEnter2D(Collider2D a, Collider2D b) {
      Physics2D.contacts.Add(Tuple.Create(a, b));
      contact2D(a, b, "Enter");
    }

    /// Two colliders stop touching.
    public static void contactExit2D(Collider2D a, Collider2D b) {
      Physics2D.contacts.RemoveAll(t => t.Item1 == a && t.Item2 == b || t.Item1 == b && t.Item2 == a);
      contact2D(a, b, "Exit");
    }

    static void contact2D(Collider2D a, Collider2D b, string phase) {
      if (a.isTrigger || b.isTrigger) {
        send(a.gameObject, "OnTrigger" + phase + "2D", b);
        send(b.gameObject, "OnTrigger" + phase + "2D", a);
      } else {
        send(a.gameObject, "OnCollision" + phase + "2D", new Collision2D(b));
        send(b.gameObject, "OnCollision" + phase + "2D", new Collision2D(a));
      }
    }

    /// `camera` is about to render `renderer`: its game object gets OnWillRenderObject, with `Camera.current` set.
    public static void render(Camera camera, Renderer renderer) {
      Camera.current = camera;
      foreach (var b in renderer.gameObject.GetComponents<MonoBehaviour>()) b.send("OnWillRenderObject");
      Camera.current = null;
    }
  }
}
