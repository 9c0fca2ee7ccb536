/*
 * Stores byte blobs as files in a directory: a cache is built for a root folder, creating it, and
 * hands out one blob per file name that checks, reads, writes and deletes that file. File errors
 * come back as Try values instead of being thrown. Typed blobs wrap a byte blob with a serializer
 * and fall back to a default value when the stored bytes do not deserialize. The persistent and
 * temporary caches are built on first access under Unity's data folders and keep the outcome as an
 * Option.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using com.beltelor.LORVARELLib.caching;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Functional;
using UnityEngine;

namespace com.beltelor.LORVARELLib.Filesystem {
  /// A folder of cached files.
  public class FilesystemDataCache : ICache<byte[]> {
    public readonly PathStr root;

    FilesystemDataCache(PathStr root) { this.root = root; }

    /// <summary>
    /// Directory.CreateDirectory creates missing parent folders and does nothing when the folder
    /// exists, so building a cache for an existing root succeeds; exceptions land in the Try.
    /// </summary>
    static Try<FilesystemDataCache> at(PathStr root) => Try.a(() => {
      Directory.CreateDirectory((string) root);
      return new FilesystemDataCache(root);
    });

    /// Under Application.persistentDataPath: kept between runs.
    public static readonly LazyVal<Option<FilesystemDataCache>> persistent =
      F.lazy(() => at(PathStr.a(Application.persistentDataPath) / "cache").value);
    /// Under Application.temporaryCachePath: the system may clear it.
    public static readonly LazyVal<Option<FilesystemDataCache>> temporary =
      F.lazy(() => at(PathStr.a(Application.temporaryCachePath) / "cache").value);

    /// <summary>
    /// A cache in a sub-folder of this root; creating that folder can fail on its own, giving a
    /// failed Try.
    /// </summary>
    public Try<FilesystemDataCache> scoped(string name) => at(root / name);
    /// <summary>
    /// Full paths of the files directly in root; files in scoped sub-folders are not listed.
    /// </summary>
    public Try<IEnumerable<string>> files => Try.a(() => (IEnumerable<string>) Directory.GetFiles((string) root).ToList());
    public FileCachedBlob fileBlobFor(string name) => new FileCachedBlob(root / name);
    public ICachedBlob<byte[]> blobFor(string name) => fileBlobFor(name);
    public ICache<byte[]> asCache() => this;
    public override string ToString() => $"{nameof(FilesystemDataCache)}({root})";
  }

  public class FileCachedBlob : ICachedBlob<byte[]> {
    public readonly PathStr path;

    public FileCachedBlob(PathStr path) { this.path = path; }

    public bool cached => File.Exists((string) path);
    /// <summary>
    /// None when no file exists; Some holding a failed Try when the file exists but reading throws,
    /// for example if it is deleted between the check and the read.
    /// </summary>
    public Option<Try<byte[]>> read() => cached ? Try.a(() => File.ReadAllBytes((string) path)).some() : Option<Try<byte[]>>.None;
    public Try<Unit> store(byte[] data) => Try.a(() => { File.WriteAllBytes((string) path, data); return F.unit; });
    /// <summary>
    /// File.Delete does not throw for a missing file, so clearing an uncached blob succeeds.
    /// </summary>
    public Try<Unit> clear() => Try.a(() => { File.Delete((string) path); return F.unit; });

    /// A blob of A, serialized with `rw`; `defaultValue` when the file holds nothing readable.
    public static ICachedBlob<A> a<A>(ISerializedRW<A> rw, PathStr path, A defaultValue) =>
      new Serialized<A>(new FileCachedBlob(path), rw, defaultValue);

    public override string ToString() => $"{nameof(FileCachedBlob)}({path})";

    /// <summary>
    /// Adds typing on top of a FileCachedBlob: bytes go through rw on the way in and out, and
    /// existence checks and deletes pass straight through.
    /// </summary>
    class Serialized<A> : ICachedBlob<A> {
      readonly FileCachedBlob backing;
      readonly ISerializedRW<A> rw;
      readonly A defaultValue;

      public Serialized(FileCachedBlob backing, ISerializedRW<A> rw, A defaultValue) {
        this.backing = backing;
        this.rw = rw;
        this.defaultValue = defaultValue;
      }

      public bool cached => backing.cached;
      /// <summary>
      /// Keeps three outcomes apart: None when there is no file, a failed Try when reading fails,
      /// and defaultValue when bytes were read but deserializing from offset 0 gives nothing.
      /// </summary>
      public Option<Try<A>> read() => backing.read().map(t => t.map(bytes =>
        rw.deserialize(bytes, 0).fold(defaultValue, info => info.value)
      ));
      /// <summary>
      /// Serializing runs before store is called, outside its Try, so a serializer exception
      /// propagates instead of becoming a failed Try.
      /// </summary>
      public Try<Unit> store(A data) => backing.store(rw.serialize(data).toArray());
      public Try<Unit> clear() => backing.clear();
      public override string ToString() => $"{backing}[{typeof(A)}]";
    }
  }
}
