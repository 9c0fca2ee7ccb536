/*
 * Downloads ad assets over HTTP and keeps them in per-ad-kind filesystem caches, each keyed by a
 * hash of the URL. The caches are created lazily and prefer persistent storage, falling back to
 * temporary storage. A cache hit skips the network. A download is written to its blob after it
 * succeeds, and image bytes are written only once they decode to a texture. Results are futures of
 * Either with a LogEntry on failure, and textures come back as Disposable values whose disposal
 * action is UnityEngine.Object.Destroy. cleanupCache deletes files by how long ago they were last
 * accessed.
 */
using System;
using System.IO;
using com.beltelor.Cryptography;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Concurrent.unity_web_request;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Filesystem;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Logger;
using Smooth.Dispose;
using UnityEngine;
using UnityEngine.Networking;
using unity_web_request = com.beltelor.LORVARELLib.Concurrent.unity_web_request;

namespace com.beltelor.LORVARELGame.AdNetworks.lorvarel_ad_net {
  public static class FileManagement {
    // Persistent where it is possible and temporary if it can't be persistent.
    public static readonly LazyVal<Option<FilesystemDataCache>> bannersCache = F.lazy(() => 
      scope("banners")
    );

    // Persistent where it is possible and temporary if it can't be persistent.
    public static readonly LazyVal<Option<FilesystemDataCache>> interstitialsCache = F.lazy(() =>
      scope("interstitials")
    );
    
    /// <summary>
    /// Same persistent-then-temporary choice as the two caches above, under its own "rewarded"
    /// scope.
    /// </summary>
    public static readonly LazyVal<Option<FilesystemDataCache>> rewardedCache = F.lazy(() =>
      scope("rewarded")
    );

    /// <summary>
    /// Nests "tlpadnet" and then the given scope, so "banners" yields a cache at tlpadnet/banners;
    /// the result is None when the base cache is None or either scoping step yields no value.
    /// </summary>
    internal static Option<FilesystemDataCache> scopeFrom(Option<FilesystemDataCache> current, string scope) =>
      current
      .flatMap(a => a.scoped("tlpadnet").value)
      .flatMap(a => a.scoped(scope).value);

    internal static Option<FilesystemDataCache> scope(string scope) {
      var persistent = scopeFrom(FilesystemDataCache.persistent.strict, scope);
      // The temporary cache is the result only when the persistent chain yields None.
      return persistent || scopeFrom(FilesystemDataCache.temporary.strict, scope);
    }

    /// <summary>
    /// Lists the cache's files and deletes each one whose last access is older than allowedAge; for
    /// example, with 7 days allowed, a file last accessed 10 days ago is deleted and one accessed 2
    /// days ago is kept. If listing fails, one warning is logged and nothing is deleted.
    /// </summary>
    public static void cleanupCache(FilesystemDataCache cache, Duration allowedAge) {
      cache.files.voidFold(
        files => {
          // Taken once, so every file is measured against the same instant; GetLastAccessTime also
          // returns local time, so the subtraction compares like with like.
          var now = DateTime.Now;
          foreach (var file in files) {
            try {
              var lastAccessed = File.GetLastAccessTime(file);
              var age = (now - lastAccessed).toDuration();
              if (age > allowedAge) File.Delete(file);
            }
            catch (Exception e) {
              if (Log.d.isWarn()) Log.d.warn(
                LogEntry.fromException($"Can't process from {file}", e, true)
              );
            }
          }
        },
        err => {
          if (Log.d.isWarn()) Log.d.warn(
            LogEntry.fromException($"Can't list files from {cache.root}", err, true)
          );
        }
      );
    }

    /// <summary>
    /// The same URL string always maps to the same blob name, so any difference in the string, such
    /// as a query parameter, gives a separate cache entry.
    /// </summary>
    static CryptoHash hashFor(Url url) => CryptoHash.calculate(url.url);

    // Returns whether the bytes were stored; leaves no partial file to be taken for a cached one.
    static bool storeBytesToBlob(
      FileCachedBlob blob, Url url, byte[] bytes
    ) {
      // The exception is optional, so this body runs at most once, and only when the store failed.
      foreach (var e in blob.store(bytes).exception) {
        if (Log.d.isWarn()) Log.d.warn(
          LogEntry.fromException($"Can't store {url} to disk", e, true)
        );
        blob.clear();
        return false;
      }
      return true;
    }

    static Future<Either<LogEntry, PathStr>> checkFromCacheOrDownload(
      FileCachedBlob blob, Url url, ILog log
    ) {
      // A hit returns the stored path without reading the bytes; the video is handed to callers as
      // a file path rather than as data.
      if (blob.cached) {
        if (log.isDebug()) log.debug($"{nameof(FileManagement)}: '{url}' contents " +
          $"exist at {blob.path}"
        );
        return Future.successful(blob.path.toRight<LogEntry>());
      }
      else {
        if (log.isDebug()) log.debug($"{nameof(FileManagement)}: " +
          $"downloading '{url}' to {blob.path}"
        );
        // Only 2xx responses count as success; the whole body is held in memory before it is
        // written to disk.
        var downloadF =
          UnityWebRequest.Get(url)
          .downloadToRamSimpleError(unity_web_request.AcceptedResponseCodes._20X);
        return downloadF.flatMapT(bytes => {
          if (storeBytesToBlob(blob, url, bytes)) return blob.path.toRight<LogEntry>();
          // A failed store turns a successful download into a Left, so callers never get the path
          // of a file that is not on disk.
          return (Either<LogEntry, PathStr>) LogEntry.simple($"Can't store {url} to disk");
        });
      }
    }

    /// <summary>
    /// Read errors count the same as a miss and lead to a download. Downloaded bytes are stored
    /// only when f accepts them, so data that fails to decode never enters the cache. Cached bytes
    /// that f rejects produce a Left and no new download.
    /// </summary>
    static Future<Either<LogEntry, A>> readFromCacheOrDownload<A>(
      FileCachedBlob blob, Url url, ILog log, Func<byte[], Either<LogEntry, A>> f
    ) {
      return
        blob.read()
        .flatMap(a => a.toOption)
        .fold(
          () => {
            if (log.isDebug()) log.debug($"{nameof(FileManagement)}: " +
              $"downloading '{url}' to {blob.path}"
            );
            var downloadF = 
              UnityWebRequest.Get(url)
              .downloadToRamSimpleError(unity_web_request.AcceptedResponseCodes._20X);
            return downloadF.flatMapT(bytes => {
              var ret = f(bytes);
              if (ret.isRight) {
                // The store result is ignored here, so a disk failure is logged but the decoded
                // value is still returned.
                storeBytesToBlob(blob, url, bytes);
              }
              return ret;
            });
          },
          bytes => {
            if (log.isDebug())
              log.debug($"{nameof(FileManagement)}: retrieved '{url}' data from {blob.path}");
            return Future.successful(f(bytes));
          }
        );
    }

    /// <summary>
    /// Used when there is no cache; nothing is written to disk.
    /// </summary>
    static Future<Either<LogEntry, byte[]>> downloadToRAM(
      Url url, ILog log
    ) {
      if (log.isDebug()) log.debug(
        $"{nameof(FileManagement)}: downloading '{url}' to RAM"
      );
      return UnityWebRequest.Get(url)
        .downloadToRamSimpleError(unity_web_request.AcceptedResponseCodes._20X);
    }

    /// <summary>
    /// The 1x1 size is a placeholder: LoadImage replaces it with the image's own size, and true
    /// makes the texture non-readable. On failure the texture is destroyed right away, because no
    /// disposable will own it.
    /// </summary>
    static Either<LogEntry, Disposable<Texture2D>> toTexture(string name, byte[] bytes) {
      var tex = new Texture2D(1, 1);
      if (tex.LoadImage(bytes, true))
        return Disposable<Texture2D>.Borrow(tex, UnityEngine.Object.Destroy);
      UnityEngine.Object.Destroy(tex);
      return LogEntry.simple(
        $"Can't create texture '{name}' from bytes"
      );
    }

    public static DownloadStaticImageResult downloadStaticImage(
      Option<FilesystemDataCache> maybeCache, Url url, ILog log
    ) {
      // The cache value is taken only after the isSome check.
      if (maybeCache.isSome) {
        var cache = maybeCache.__unsafeGetValue;
        var blob = 
          cache
            .fileBlobFor(hashFor(url).asString());
        return new DownloadStaticImageResult(
          readFromCacheOrDownload<Disposable<Texture2D>>(
            blob, url, log, data => toTexture((string) url, data)
          )
        );
      }
      return new DownloadStaticImageResult(
        downloadToRAM(url, log).flatMapT(a => toTexture((string) url, a))
      );
    }

    /// <summary>
    /// Passed to the track callback of downloadVideo to say which asset's future finished.
    /// </summary>
    public enum DownloadedAsset : byte {
      Video, FollowUpImage
    }

    public struct VideoResult : IEquatable<VideoResult> {
      public readonly PathStr video;
      public readonly Disposable<Texture2D> followUpImage;

      public VideoResult(PathStr video, Disposable<Texture2D> followUpImage) {
        this.video = video;
        this.followUpImage = followUpImage;
      }

      public override string ToString() => $"{nameof(VideoResult)}(video: {video}, followUpImage: {followUpImage})";

      public override int GetHashCode() {
        unchecked {
          var hashCode = video.GetHashCode();
          // 397 mixes the two field hashes so that swapping values between fields tends to give a
          // different hash.
          hashCode = (hashCode * 397) ^ (followUpImage != null ? followUpImage.GetHashCode() : 0);
          return hashCode;
        }
      }

      public bool Equals(VideoResult other) => 
        video.Equals(other.video) && followUpImage.Equals(other.followUpImage);

      public override bool Equals(object obj) {
        if (ReferenceEquals(null, obj)) return false;
        return obj is VideoResult && Equals((VideoResult) obj);
      }

      public static bool operator ==(VideoResult left, VideoResult right) => left.Equals(right);

      public static bool operator !=(VideoResult left, VideoResult right) => !left.Equals(right);
    }

    public struct DownloadVideoResult : IEquatable<DownloadVideoResult> {
      public readonly Future<Either<LogEntry, VideoResult>> result;

      public DownloadVideoResult(Future<Either<LogEntry, VideoResult>> result) {
        this.result = result;
      }

      public override string ToString() => $"{nameof(DownloadVideoResult)}(result: {result})";

      public override int GetHashCode() {
        unchecked {
          return result.GetHashCode();
        }
      }

      public bool Equals(DownloadVideoResult other) => result.Equals(other.result);

      public override bool Equals(object obj) {
        if (ReferenceEquals(null, obj)) return false;
        return obj is DownloadVideoResult && Equals((DownloadVideoResult) obj);
      }

      public static bool operator ==(DownloadVideoResult left, DownloadVideoResult right) => left.Equals(right);

      public static bool operator !=(DownloadVideoResult left, DownloadVideoResult right) => !left.Equals(right);
    }
    
    /// <summary>
    /// Both blobs live in the same cache. The video blob name adds the extension of the URL to the
    /// hash, while the image blob name is the hash alone.
    /// </summary>
    public static DownloadVideoResult downloadVideo(
      FilesystemDataCache cache, Url videoUrl, Url followUpImageUrl, Action<DownloadedAsset> track, ILog log
    ) {
      var videoBlob = 
        cache
          .fileBlobFor(hashFor(videoUrl).asString() + Path.GetExtension(videoUrl.url));
      var followUpImageBlob = 
        cache
          .fileBlobFor(hashFor(followUpImageUrl).asString());
      // Both downloads start before either is awaited, so they run at the same time.
      var videoF =
        checkFromCacheOrDownload(videoBlob, videoUrl, log);
      // track fires once for each asset when its future completes, whether it succeeded or failed.
      videoF.onComplete(_ => track(DownloadedAsset.Video));
      var followUpImageF =
        readFromCacheOrDownload(followUpImageBlob, followUpImageUrl, log,
          data => toTexture((string) followUpImageUrl, data)
        );
      followUpImageF.onComplete(_ => track(DownloadedAsset.FollowUpImage));
      // zip waits for both futures. An image error wins over any video result. If the image loaded
      // but the video failed, the texture is disposed and the video error is returned with a
      // prefix. A video that succeeded while the image failed stays cached on disk.
      return new DownloadVideoResult(
        videoF.zip(followUpImageF, (videoE, followUpE) => followUpE.fold(
          error => (Either<LogEntry, VideoResult>) error,
          followUp => videoE.fold(
            error => {
              followUp.Dispose();
              return (Either<LogEntry, VideoResult>) error.withMessage(
                s => $"Follow up image downloaded, but video failed with {s}"
              );
            },
            videoPath => (Either<LogEntry, VideoResult>) new VideoResult(
              videoPath, followUp
            )
          )
        ))
      );
    }

    /// <summary>
    /// Wraps the future from downloadStaticImage; a successful value holds a texture that must be
    /// disposed.
    /// </summary>
    public struct DownloadStaticImageResult : IEquatable<DownloadStaticImageResult> {
      public readonly Future<Either<LogEntry, Disposable<Texture2D>>> future;

      public DownloadStaticImageResult(Future<Either<LogEntry, Disposable<Texture2D>>> future) {
        this.future = future;
      }

      public override string ToString() => $"{nameof(DownloadStaticImageResult)}(future: {future})";

      public override int GetHashCode() {
        unchecked {
          return future.GetHashCode();
        }
      }

      public bool Equals(DownloadStaticImageResult other) => future.Equals(other.future);

      public override bool Equals(object obj) {
        if (ReferenceEquals(null, obj)) return false;
        return obj is DownloadStaticImageResult && Equals((DownloadStaticImageResult) obj);
      }

      public static bool operator ==(DownloadStaticImageResult left, DownloadStaticImageResult right) => left.Equals(right);

      public static bool operator !=(DownloadStaticImageResult left, DownloadStaticImageResult right) => !left.Equals(right);
    }
  }

  /// <summary>
  /// Wraps a future of either an error or an optional value; equality and the hash come from the
  /// wrapped future alone.
  /// </summary>
  public struct FetchResult<A> : IEquatable<FetchResult<A>> {
    public readonly Future<Either<LogEntry, Option<A>>> result;

    public FetchResult(Future<Either<LogEntry, Option<A>>> result) {
      this.result = result;
    }

    public override string ToString() => $"{nameof(FetchResult<A>)}(result: {result})";

    public override int GetHashCode() {
      unchecked {
        return result.GetHashCode();
      }
    }

    public bool Equals(FetchResult<A> other) => result.Equals(other.result);

    public override bool Equals(object obj) {
      if (ReferenceEquals(null, obj)) return false;
      return obj is FetchResult<A> && Equals((FetchResult<A>) obj);
    }

    public static bool operator ==(FetchResult<A> left, FetchResult<A> right) => left.Equals(right);

    public static bool operator !=(FetchResult<A> left, FetchResult<A> right) => !left.Equals(right);
  }
}
