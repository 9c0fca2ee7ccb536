using UnityEngine;

namespace com.beltelor.LORVARELLib.Extensions {
  public static class Texture2DExts {
    /// Whether the device can use textures of this format.
    public static bool isSupported(TextureFormat format) => SystemInfo.SupportsTextureFormat(format);
  }
}
