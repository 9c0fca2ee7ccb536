/*
 * Describes one fallback ad: a link, the identifier of the app it promotes and a Resources path to
 * its texture, serialized so assets can list them. Controllers filter ads by app identifier, call
 * load to fetch the texture on demand and use link to build the click-through URL; equality and
 * hashing cover all three fields.
 */
using System;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Filesystem;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Logger;
using com.beltelor.LORVARELLib.ResourceReference;
using JetBrains.Annotations;
using UnityEngine;

namespace com.beltelor.LORVARELGame.FallbackAds {
  /// <summary>
  /// Used to display a given banner when an interesting game is not yet installed.
  /// </summary>
  [Serializable]
  public class FallbackAd : IEquatable<FallbackAd> {
    [SerializeField] Url _link;
    [SerializeField] string _appIdentifier;
    /// <summary>
    /// Runtime Resources path, handed to loadAsync only when load is called, so the texture is not
    /// held in memory before then.
    /// </summary>
    [SerializeField] PathStr pathInResources;

    // load texture2d only when we need it.
    public Future<Either<ErrorMsg, Texture2D>> load() {
      return 
        ResourceReference.loadAsync<Texture2D>(pathInResources).
          _2.
          map(errorOrSprite => {
            if (errorOrSprite.isLeft)
              Log.d.error(
                errorOrSprite
                .__unsafeGetLeft
                .withMessage(s => $"Error while loading {this}: {s}")
              );
            return errorOrSprite;
          });
    }

    public Url link => _link;
    public string appIdentifier => _appIdentifier;

    public FallbackAd(Url _link, string _appIdentifier, PathStr pathInResources) {
      this._link = _link;
      this._appIdentifier = _appIdentifier;
      this.pathInResources = pathInResources;
    }

    public override string ToString() => $"FallbackAd(_link: {(string) _link}, _appIdentifier: {_appIdentifier}, pathInResources: {(string) pathInResources})";

    public override int GetHashCode() {
      unchecked {
        // Combines the same three fields that Equals compares, so equal ads hash alike; starting
        // from 0, the first step leaves just the link hash.
        int hashCode = 0;
        hashCode = (hashCode*397) ^ _link.GetHashCode();
        hashCode = (hashCode*397) ^ (_appIdentifier != null ? _appIdentifier.GetHashCode() : 0);
        hashCode = (hashCode*397) ^ pathInResources.GetHashCode();
        return hashCode;
      }
    }
    public bool Equals(FallbackAd other) => _link.Equals(other._link) && string.Equals(_appIdentifier, other._appIdentifier) && pathInResources.Equals(other.pathInResources);
    public override bool Equals(object obj) {
      if (ReferenceEquals(null, obj)) return false;
      if (ReferenceEquals(this, obj)) return true;
      return obj is FallbackAd && Equals((FallbackAd) obj);
    }
    public static bool operator ==(FallbackAd left, FallbackAd right) => Equals(left, right);
    public static bool operator !=(FallbackAd left, FallbackAd right) => !Equals(left, right);
  }
}
