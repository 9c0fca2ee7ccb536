using System;
using com.beltelor.LORVARELLib.Android.Bindings;
using UnityEngine;

namespace com.beltelor.LORVARELLib.Android.Ads {
  public interface IStandardInterstitial {
    bool ready { get; }
    void load();
    void show();
  }

  public interface IStandardRewarded : IStandardInterstitial {
    /// After the ad closes: whether it was watched to the end.
    event Action<bool> adWatched;
  }

  public interface IStandardBanner {
    void load();
    void show();
    void hide();
  }

  /// A Java interstitial ad object with the maker's standard `ready`, `load`, `show` methods.
  public class StandardInterstitial : Binding, IStandardInterstitial {
    public StandardInterstitial(AndroidJavaObject java) : base(java) { }

    public bool ready => java.Call<bool>(nameof(ready));
    public void load() => java.Call(nameof(load));
    public void show() => java.Call(nameof(show));
  }

  /// A Java banner ad object with the maker's standard `load`, `show`, `hide` methods.
  public class StandardBanner : Binding, IStandardBanner {
    public StandardBanner(AndroidJavaObject java) : base(java) { }

    public void load() => java.Call(nameof(load));
    public void show() => java.Call(nameof(show));
    public void hide() => java.Call(nameof(hide));
  }

  /// A Java ad listener interface implemented in C#: Java calls the C# method of the same name, and the
  /// listener raises its events on the main thread through `invoke`.
  public abstract class BaseAdListener : AndroidJavaProxy {
    protected BaseAdListener(string javaInterface) : base(javaInterface) {
      JavaCallbacks.ensureStarted();
    }

    protected void invoke(Fn<Action> evt) => JavaCallbacks.onMain(() => evt()?.Invoke());
    protected void invoke<A>(Fn<Act<A>> evt, A a) => JavaCallbacks.onMain(() => evt()?.Invoke(a));
  }
}
