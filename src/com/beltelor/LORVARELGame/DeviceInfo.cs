/*
 * Reads the device maker and model from android.os.Build's static fields, giving None on any other
 * platform.
 */
using com.beltelor.LORVARELLib.Functional;
using UnityEngine;

namespace com.beltelor.LORVARELGame {
  /// The device's maker and model, as Android's Build reports them.
  public struct DeviceInfo {
    public readonly string manufacturer, modelCode;

    public DeviceInfo(string manufacturer, string modelCode) {
      this.manufacturer = manufacturer;
      this.modelCode = modelCode;
    }

    /// None off Android.
    public static Option<DeviceInfo> create() {
      // Returns before any Java class is touched, so nothing here calls the Android bridge off
      // Android.
      if (Application.platform != RuntimePlatform.Android) return Option<DeviceInfo>.None;
      // MANUFACTURER and MODEL are read as static string fields of android.os.Build.
      using (var build = new AndroidJavaClass("android.os.Build"))
        return new DeviceInfo(build.GetStatic<string>("MANUFACTURER"), build.GetStatic<string>("MODEL")).some();
    }

    public override string ToString() => $"{nameof(DeviceInfo)}({manufacturer}, {modelCode})";
  }
}
