using com.beltelor.LORVARELLib.Logger;
using UnityEngine;

namespace com.beltelor.LORVARELGame.tesonet {
  public interface ITesonet {
    void init(string clientId);
  }

  /// The Tesonet SDK: started through its Android plugin; it does not run elsewhere.
  public class Tesonet : ITesonet {
    public static readonly ITesonet instance = new Tesonet();
    Tesonet() {}

    public void init(string clientId) {
      if (Application.platform != RuntimePlatform.Android) {
        if (Log.d.isDebug()) Log.d.debug($"{nameof(Tesonet)}: not on Android, not started.");
        return;
      }
      using (var sdk = new AndroidJavaClass("com.tesonet.sdk.Tesonet")) sdk.CallStatic("init", clientId);
    }
  }
}
