// Stand-in for Unity's SystemInfo and TextureFormat: the texture formats the device's GPU takes. A desktop GPU by
// default (DXT5 only); the host may set others.
using System.Collections.Generic;

namespace UnityEngine {
  public enum TextureFormat { DXT5, PVRTC_RGBA4, ETC2_RGBA8, ATC_RGBA8, ASTC_RGBA_8x8 }

  public static class SystemInfo {
    public static readonly HashSet<TextureFormat> supportedTextureFormats = new HashSet<TextureFormat> { TextureFormat.DXT5 };

    /// <summary>
    /// Unity asks the device's GPU, not a set.
    /// </summary>
    public static bool SupportsTextureFormat(TextureFormat format) => supportedTextureFormats.Contains(format);
  }
}
