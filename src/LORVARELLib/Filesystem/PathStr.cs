/*
 * Wraps a path string in a value type that Unity can serialize through its private field, joins
 * parts with Path.Combine through the / operator, and converts implicitly to string. BuildPaths
 * holds a fixed editor path for generated resources.
 */
using System;
using System.IO;
using com.beltelor.LORVARELLib.Data.typeclasses;
using UnityEngine;

namespace com.beltelor.LORVARELLib.Filesystem {
  /// A filesystem path.
  [Serializable]
  public struct PathStr : IEquatable<PathStr>, IStr {
    [SerializeField] string _path;

    public PathStr(string path) { _path = path; }
    public static PathStr a(string path) => new PathStr(path);

    public string path => _path;
    public string asString() => _path;
    /// With forward slashes, as Unity's asset paths are.
    public string unityPath => _path.Replace('\\', '/');

    /// <summary>
    /// Path.Combine uses the platform separator and drops the left side when part is rooted: "a" /
    /// "/b" gives "/b".
    /// </summary>
    public static PathStr operator /(PathStr p, string part) => new PathStr(Path.Combine(p._path, part));
    public static PathStr operator /(PathStr p, PathStr part) => p / part._path;
    public static implicit operator string(PathStr p) => p._path;
    public Functional.Either<A, PathStr> toRight<A>() => Functional.Either<A, PathStr>.Right(this);

    public bool Equals(PathStr other) => string.Equals(_path, other._path);
    public override bool Equals(object obj) => obj is PathStr && Equals((PathStr) obj);
    /// <summary>
    /// A default PathStr holds null and hashes to 0.
    /// </summary>
    public override int GetHashCode() => _path != null ? _path.GetHashCode() : 0;
    /// <summary>
    /// Gives the raw path, so a PathStr interpolates into text as the bare path.
    /// </summary>
    public override string ToString() => _path;
  }

  public static class BuildPaths {
    /// Where the editor writes generated assets that are loaded with Resources.Load.
    public static readonly PathStr GENERATED_RESOURCES_DIR = PathStr.a("Assets/Generated/Resources");
  }
}
