// Stand-in for Unity's 2D physics: bodies and colliders hold their values (nothing is simulated); contacts are
// what the host delivered through EngineHost.contactEnter2D / contactExit2D.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine {
  public enum ForceMode2D { Force = 0, Impulse = 1 }
  public enum RigidbodyType2D { Dynamic = 0, Kinematic = 1, Static = 2 }

  public struct LayerMask {
    public int value;
    public static implicit operator int(LayerMask mask) => mask.value;
    public static implicit operator LayerMask(int value) => new LayerMask { value = value };
  }

  public struct Bounds {
    public Vector3 center, extents;
    public Bounds(Vector3 center, Vector3 size) { this.center = center; extents = size / 2; }
    public Vector3 min => center - extents;
    public Vector3 max => center + extents;
  }

  public static class Physics2D {
    internal static readonly List<Tuple<Collider2D, Collider2D>> contacts = new List<Tuple<Collider2D, Collider2D>>();
  }

  public class Rigidbody2D : Component {
    public Vector2 velocity;
    public float mass = 1;
    /// <summary>
    /// The body type is only held here, so a Kinematic or Static body still takes AddForce, which
    /// Unity ignores for those body types.
    /// </summary>
    public RigidbodyType2D bodyType;

    /// Force changes the velocity as one fixed step would; Impulse changes it at once.
    public void AddForce(Vector2 force, ForceMode2D mode = ForceMode2D.Force) =>
      velocity += force / mass * (mode == ForceMode2D.Impulse ? 1 : Time.fixedDeltaTime);

    public bool IsTouchingLayers(int layerMask = -1) =>
      Physics2D.contacts.Any(c =>
        c.Item1.enabled && c.Item2.enabled && (
          c.Item1.gameObject == gameObject && (1 << c.Item2.gameObject.layer & layerMask) != 0
          || c.Item2.gameObject == gameObject && (1 << c.Item1.gameObject.layer & layerMask) != 0
        ));
  }

  public class Collider2D : Behaviour {
    public bool isTrigger;
    public Vector2 size = Vector2.one;
    public Bounds bounds => new Bounds(transform.position, Vector3.Scale(size, transform.lossyScale));
  }

  public class Collider : Behaviour {}

  public class Collision2D {
    public readonly Collider2D collider;
    public Collision2D(Collider2D collider) { this.collider = collider; }
    public GameObject gameObject => collider.gameObject;
  }
}
