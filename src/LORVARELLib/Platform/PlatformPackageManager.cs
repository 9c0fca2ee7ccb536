/*
 * Lists the apps installed on the device behind one interface. On Android a manager reads all
 * package names through the Java PackageManager once, when it is made, and answers lookups from
 * that list; on other platforms a shared instance reports none.
 */
using System;
using System.Collections.Immutable;
using com.beltelor.LORVARELLib.Android;
using UnityEngine;

namespace com.beltelor.LORVARELLib.Platform {
  /// The apps installed on the device.
  public interface IPlatformPackageManager {
    ImmutableArray<string> packageNames { get; }
    bool hasAppInstalled(string bundleIdentifier);
  }

  public static class PlatformPackageManager {
    /// <summary>
    /// On Android each read makes a new manager and so queries the installed packages again; keep
    /// the result to avoid repeating the query.
    /// </summary>
    public static IPlatformPackageManager packageManager =>
      Application.platform == RuntimePlatform.Android
        ? (IPlatformPackageManager) new AndroidPackageManager()
        : NoPackageManager.instance;

    /// Off Android no other app can be seen.
    class NoPackageManager : IPlatformPackageManager {
      public static readonly NoPackageManager instance = new NoPackageManager();
      public ImmutableArray<string> packageNames => ImmutableArray<string>.Empty;
      public bool hasAppInstalled(string bundleIdentifier) => false;
    }

    class AndroidPackageManager : IPlatformPackageManager {
      public ImmutableArray<string> packageNames { get; }

      public AndroidPackageManager() {
        // getInstalledPackages with flags 0 returns a Java List of PackageInfo; only the
        // packageName of each is copied.
        var packages = AndroidActivity.current.java
          .Call<AndroidJavaObject>("getPackageManager")
          .Call<AndroidJavaObject>("getInstalledPackages", 0);
        var builder = ImmutableArray.CreateBuilder<string>();
        for (int i = 0, size = packages.Call<int>("size"); i < size; i++)
          builder.Add(packages.Call<AndroidJavaObject>("get", i).Get<string>("packageName"));
        packageNames = builder.ToImmutable();
      }

      public bool hasAppInstalled(string bundleIdentifier) => packageNames.Contains(bundleIdentifier);
    }
  }

  public static class RuntimePlatforms {
    /// <summary>
    /// Every value of Unity's RuntimePlatform enum, read once by reflection.
    /// </summary>
    public static readonly RuntimePlatform[] all = (RuntimePlatform[]) Enum.GetValues(typeof(RuntimePlatform));
  }
}
