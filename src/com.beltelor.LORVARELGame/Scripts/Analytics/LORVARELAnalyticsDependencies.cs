/*
 * Bundles the analytics clients and settings that LORVARELAnalyticsStack reads when it builds its
 * pipeline, and gives the bundle value equality over all five fields. The Firebase and Flurry
 * clients are optional, while the GA client, Crunchy parameters and settings are always passed in.
 */
using System;
using com.beltelor.GoogleAnalytics;
using com.beltelor.LORVARELGame.FlurryAnalytics.com.flurry.android;
using com.beltelor.LORVARELLib.Functional;

namespace com.beltelor.LORVARELGame.Analytics {
  public class LORVARELAnalyticsDependencies : IEquatable<LORVARELAnalyticsDependencies> {
    public readonly IGAClient gaClient;
    public readonly Option<LORVARELLib.Android.Bindings.com.google.firebase.analytics.IFirebaseAnalytics> firebaseAnalytics;
    public readonly Option<IFlurryAgent> flurry;
    public readonly CrunchyParams crunchy;
    public readonly LORVARELAnalyticsSettings settings;

    public LORVARELAnalyticsDependencies(
      IGAClient gaClient, Option<LORVARELLib.Android.Bindings.com.google.firebase.analytics.IFirebaseAnalytics> firebaseAnalytics, 
      Option<IFlurryAgent> flurry, 
      CrunchyParams crunchy, LORVARELAnalyticsSettings settings
    ) {
      this.gaClient = gaClient;
      this.firebaseAnalytics = firebaseAnalytics;
      this.flurry = flurry;
      this.crunchy = crunchy;
      this.settings = settings;
    }


    public override string ToString() => $"LORVARELAnalyticsDependencies(gaClient: {gaClient}, firebaseAnalytics: {firebaseAnalytics}, flurry: {flurry}, crunchy: {crunchy}, settings: {settings})";
    /// <summary>
    /// Combines the field hashes in declaration order by multiplying by 397 and XORing. unchecked
    /// lets the multiplication wrap on overflow instead of throwing. Only gaClient and settings are
    /// null-guarded, and they map to 0 when null.
    /// </summary>
    public override int GetHashCode() {
      unchecked {
        var hashCode = 0;
        hashCode = (hashCode * 397) ^ (gaClient != null ? gaClient.GetHashCode() : 0);
        hashCode = (hashCode * 397) ^ firebaseAnalytics.GetHashCode();
        hashCode = (hashCode * 397) ^ flurry.GetHashCode();
        hashCode = (hashCode * 397) ^ crunchy.GetHashCode();
        hashCode = (hashCode * 397) ^ (settings != null ? settings.GetHashCode() : 0);
        return hashCode;
      }
    }
    /// <summary>
    /// Compares the same five fields that GetHashCode combines, one by one, with each field's own
    /// Equals.
    /// </summary>
    public bool Equals(LORVARELAnalyticsDependencies other) => 
      gaClient.Equals(other.gaClient) && 
      firebaseAnalytics.Equals(other.firebaseAnalytics) && 
      flurry.Equals(other.flurry) && 
      crunchy.Equals(other.crunchy) && 
      settings.Equals(other.settings);

    /// <summary>
    /// Returns false for null or another type and true for the same reference; otherwise it defers
    /// to the typed Equals.
    /// </summary>
    public override bool Equals(object obj) {
      if (ReferenceEquals(null, obj)) return false;
      if (ReferenceEquals(this, obj)) return true;
      return obj is LORVARELAnalyticsDependencies && Equals((LORVARELAnalyticsDependencies) obj);
    }
    /// <summary>
    /// object.Equals checks for null on either side before it calls the Equals(object) override, so
    /// == with a null operand gives a result instead of calling a method on null.
    /// </summary>
    public static bool operator ==(LORVARELAnalyticsDependencies left, LORVARELAnalyticsDependencies right) => object.Equals(left, right);
    public static bool operator !=(LORVARELAnalyticsDependencies left, LORVARELAnalyticsDependencies right) => !object.Equals(left, right);
  }
}
