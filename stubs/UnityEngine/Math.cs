// Stand-in for Unity's math value types (Vector2, Vector3, Quaternion, Color, Mathf, Random): plain C# versions.
using System;

namespace UnityEngine {
  public struct Vector2 : IEquatable<Vector2> {
    public float x, y;

    public Vector2(float x, float y) { this.x = x; this.y = y; }

    public static Vector2 zero => new Vector2(0, 0);
    public static Vector2 one => new Vector2(1, 1);
    public float sqrMagnitude => x * x + y * y;
    public float magnitude => (float) Math.Sqrt(sqrMagnitude);
    public Vector2 normalized { get { var m = magnitude; return m > 1e-5f ? this / m : zero; } }


    public static Vector2 operator +(Vector2 a, Vector2 b) => new Vector2(a.x + b.x, a.y + b.y);
    public static Vector2 operator -(Vector2 a, Vector2 b) => new Vector2(a.x - b.x, a.y - b.y);
    public static Vector2 operator -(Vector2 a) => new Vector2(-a.x, -a.y);
    public static Vector2 operator *(Vector2 a, float d) => new Vector2(a.x * d, a.y * d);
    public static Vector2 operator *(float d, Vector2 a) => a * d;
    public static Vector2 operator /(Vector2 a, float d) => new Vector2(a.x / d, a.y / d);
    public static bool operator ==(Vector2 a, Vector2 b) => (a - b).sqrMagnitude < 1e-10f;
    public static bool operator !=(Vector2 a, Vector2 b) => !(a == b);
    public static implicit operator Vector3(Vector2 v) => new Vector3(v.x, v.y, 0);
    public static implicit operator Vector2(Vector3 v) => new Vector2(v.x, v.y);

    public bool Equals(Vector2 other) => x.Equals(other.x) && y.Equals(other.y);
    public override bool Equals(object obj) => obj is Vector2 && Equals((Vector2) obj);
    public override int GetHashCode() => x.GetHashCode() ^ y.GetHashCode() << 2;
    public override string ToString() => $"({x:F1}, {y:F1})";
  }

  public struct Vector3 : IEquatable<Vector3> {
    public float x, y, z;

    public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
    public Vector3(float x, float y) : this(x, y, 0) {}

    public static Vector3 zero => new Vector3(0, 0, 0);
    public static Vector3 one => new Vector3(1, 1, 1);
    public float sqrMagnitude => x * x + y * y + z * z;
    public float magnitude => (float) Math.Sqrt(sqrMagnitude);
    public Vector3 normalized { get { var m = magnitude; return m > 1e-5f ? this / m : zero; } }

    public static float Dot(Vector3 a, Vector3 b) => a.x * b.x + a.y * b.y + a.z * b.z;
    public static Vector3 Lerp(Vector3 a, Vector3 b, float t) { t = Mathf.Clamp01(t); return a + (b - a) * t; }
    public static Vector3 MoveTowards(Vector3 current, Vector3 target, float maxDistanceDelta) {
      var diff = target - current;
      var dist = diff.magnitude;
      return dist <= maxDistanceDelta || dist == 0 ? target : current + diff / dist * maxDistanceDelta;
    }

    public static Vector3 Scale(Vector3 a, Vector3 b) => new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);

    public static Vector3 ClampMagnitude(Vector3 v, float maxLength) =>
      v.sqrMagnitude > maxLength * maxLength ? v.normalized * maxLength : v;

    /// A critically damped spring towards `target` that reaches it in about `smoothTime`.
    public static Vector3 SmoothDamp(
      Vector3 current, Vector3 target, ref Vector3 currentVelocity, float smoothTime, float maxSpeed, float deltaTime
    ) {
      smoothTime = Math.Max(0.0001f, smoothTime);
      var omega = 2f / smoothTime;
      var x = omega * deltaTime;
      var exp = 1f / (1f + x + 0.48f * x * x + 0.235f * x * x * x);
      var originalTarget = target;
      var change = ClampMagnitude(current - target, maxSpeed * smoothTime);
      target = current - change;
      var temp = (currentVelocity + omega * change) * deltaTime;
      currentVelocity = (currentVelocity - omega * temp) * exp;
      var output = target + (change + temp) * exp;
      if (Dot(originalTarget - current, output - originalTarget) > 0) {
        output = originalTarget;
        currentVelocity = deltaTime > 0 ? (output - originalTarget) / deltaTime : zero;
      }
      return output;
    }

    public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
    public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
    public static Vector3 operator -(Vector3 a) => new Vector3(-a.x, -a.y, -a.z);
    public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
    public static Vector3 operator *(float d, Vector3 a) => a * d;
    public static Vector3 operator /(Vector3 a, float d) => new Vector3(a.x / d, a.y / d, a.z / d);
    public static bool operator ==(Vector3 a, Vector3 b) => (a - b).sqrMagnitude < 1e-10f;
    public static bool operator !=(Vector3 a, Vector3 b) => !(a == b);

    public bool Equals(Vector3 other) => x.Equals(other.x) && y.Equals(other.y) && z.Equals(other.z);
    public override bool Equals(object obj) => obj is Vector3 && Equals((Vector3) obj);
    public override int GetHashCode() => x.GetHashCode() ^ y.GetHashCode() << 2 ^ z.GetHashCode() >> 2;
    public override string ToString() => $"({x:F1}, {y:F1}, {z:F1})";
  }

  public struct Quaternion : IEquatable<Quaternion> {
    public float x, y, z, w;

    public Quaternion(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }

    public static Quaternion identity => new Quaternion(0, 0, 0, 1);

    public static Quaternion operator *(Quaternion a, Quaternion b) => new Quaternion(
      a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
      a.w * b.y + a.y * b.w + a.z * b.x - a.x * b.z,
      a.w * b.z + a.z * b.w + a.x * b.y - a.y * b.x,
      a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z
    );

    public static Vector3 operator *(Quaternion q, Vector3 v) {
      var r = q * new Quaternion(v.x, v.y, v.z, 0) * Inverse(q);
      return new Vector3(r.x, r.y, r.z);
    }

    public static Quaternion Inverse(Quaternion q) => new Quaternion(-q.x, -q.y, -q.z, q.w);

    static Quaternion axis(float degrees, int i) {
      var half = degrees * Mathf.Deg2Rad / 2;
      var s = (float) Math.Sin(half);
      return new Quaternion(i == 0 ? s : 0, i == 1 ? s : 0, i == 2 ? s : 0, (float) Math.Cos(half));
    }

    /// Rotates z degrees around z, then x around x, then y around y, as Unity does.
    public static Quaternion Euler(float x, float y, float z) => axis(y, 1) * axis(x, 0) * axis(z, 2);
    public static Quaternion Euler(Vector3 e) => Euler(e.x, e.y, e.z);

    public Vector3 eulerAngles { get {
      var sinX = Mathf.Clamp(-2 * (y * z - w * x), -1, 1);
      float deg(double rad) { var d = (float) (rad * Mathf.Rad2Deg) % 360; return d < 0 ? d + 360 : d; }
      return new Vector3(
        deg(Math.Asin(sinX)),
        deg(Math.Atan2(2 * (x * z + w * y), 1 - 2 * (x * x + y * y))),
        deg(Math.Atan2(2 * (x * y + w * z), 1 - 2 * (x * x + z * z)))
      );
    } }

    public bool Equals(Quaternion o) => x.Equals(o.x) && y.Equals(o.y) && z.Equals(o.z) && w.Equals(o.w);
    public override bool Equals(object obj) => obj is Quaternion && Equals((Quaternion) obj);
    public override int GetHashCode() => x.GetHashCode() ^ y.GetHashCode() << 2 ^ z.GetHashCode() >> 2 ^ w.GetHashCode();
    public override string ToString() => $"({x:F1}, {y:F1}, {z:F1}, {w:F1})";
  }

  public struct Color : IEquatable<Color> {
    public float r, g, b, a;

    public Color(float r, float g, float b, float a = 1) { this.r = r; this.g = g; this.b = b; this.a = a; }

    public static Color white => new Color(1, 1, 1);

    public bool Equals(Color o) => r.Equals(o.r) && g.Equals(o.g) && b.Equals(o.b) && a.Equals(o.a);
    public override bool Equals(object obj) => obj is Color && Equals((Color) obj);
    public override int GetHashCode() => r.GetHashCode() ^ g.GetHashCode() << 2 ^ b.GetHashCode() >> 2 ^ a.GetHashCode();
    /// <summary>
    /// This compares channels exactly here, unlike Unity, whose Color == counts colors within a
    /// small tolerance of each other as equal.
    /// </summary>
    public static bool operator ==(Color x, Color y) => x.Equals(y);
    public static bool operator !=(Color x, Color y) => !x.Equals(y);
    public override string ToString() => $"RGBA({r:F3}, {g:F3}, {b:F3}, {a:F3})";
  }

  public static class Mathf {
    public const float PI = (float) Math.PI;
    public const float Deg2Rad = PI / 180;
    public const float Rad2Deg = 180 / PI;
    public static float Sin(float f) => (float) Math.Sin(f);
    public static float Cos(float f) => (float) Math.Cos(f);
    public static float Clamp01(float v) => v < 0 ? 0 : v > 1 ? 1 : v;
    public static float Clamp(float v, float min, float max) => v < min ? min : v > max ? max : v;
    public static int Clamp(int v, int min, int max) => v < min ? min : v > max ? max : v;
    public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp01(t);
    public static float MoveTowards(float current, float target, float maxDelta) =>
      Math.Abs(target - current) <= maxDelta ? target : current + Math.Sign(target - current) * maxDelta;
    public static float SmoothStep(float from, float to, float t) { t = Clamp01(t); t = t * t * (3 - 2 * t); return from + (to - from) * t; }
    public static float Floor(float v) => (float) Math.Floor(v);
    public static int CeilToInt(float v) => (int) Math.Ceiling(v);
    /// <summary>
    /// Here the tolerance never drops below 1e-6: for a = 0 and b = 1e-7 this returns true. Unity's
    /// tolerance shrinks with the larger magnitude, down to eight times Mathf.Epsilon, so for those
    /// values it returns false.
    /// </summary>
    public static bool Approximately(float a, float b) => Math.Abs(a - b) < 1e-6f * Math.Max(1f, Math.Max(Math.Abs(a), Math.Abs(b)));
  }

  public static class Random {
    static System.Random rng = new System.Random();
    /// <summary>
    /// This never gives 1 here, unlike Unity, whose Random.value can be 0 or 1.
    /// </summary>
    public static float value => (float) rng.NextDouble();
    /// <summary>
    /// The result is never exactly `max` here, because `value` stays below 1. Unity's float Range
    /// can return both ends.
    /// </summary>
    public static float Range(float min, float max) => min + (max - min) * value;
    /// `max` is exclusive, as in Unity.
    public static int Range(int min, int max) => max <= min ? min : rng.Next(min, max);
  }

  public struct Vector2Int : IEquatable<Vector2Int> {
    public int x, y;
    public Vector2Int(int x, int y) { this.x = x; this.y = y; }

    public bool Equals(Vector2Int other) => x == other.x && y == other.y;
    public override bool Equals(object obj) => obj is Vector2Int && Equals((Vector2Int) obj);
    public override int GetHashCode() => x ^ y << 2;
    public override string ToString() => $"({x}, {y})";
  }
}
