// Stand-in for Unity's textures (Texture, Texture2D, RenderTexture): LoadImage reads the size from PNG or JPEG
// bytes and keeps them; nothing is decoded or drawn.
using System;

namespace UnityEngine {
  public class Texture : Object {
    public int width { get; protected set; }
    public int height { get; protected set; }
  }

  public class RenderTexture : Texture {
    public RenderTexture(int width, int height) { this.width = width; this.height = height; }
  }

  public class Texture2D : Texture {
    public byte[] bytes { get; private set; } = new byte[0];

    public Texture2D(int width, int height) { this.width = width; this.height = height; }

    /// False (the texture left as it was) unless the bytes are a PNG or JPEG image.
    public bool LoadImage(byte[] data, bool markNonReadable = false) {
      int w, h;
      if (!pngSize(data, out w, out h) && !jpegSize(data, out w, out h)) return false;
      width = w; height = h; bytes = data;
      return true;
    }

    static int bigEndian(byte[] d, int at, int count) {
      var v = 0;
      for (var i = 0; i < count; i++) v = v << 8 | d[at + i];
      return v;
    }

    static bool pngSize(byte[] d, out int w, out int h) {
      w = h = 0;
      byte[] sig = { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A };
      if (d.Length < 24 || !new ArraySegment<byte>(d, 0, 8).AsSpan().SequenceEqual(sig)) return false;
      w = bigEndian(d, 16, 4); h = bigEndian(d, 20, 4);
      return w > 0 && h > 0;
    }

    static bool jpegSize(byte[] d, out int w, out int h) {
      w = h = 0;
      if (d.Length < 4 || d[0] != 0xFF || d[1] != 0xD8) return false;
      for (var i = 2; i + 9 < d.Length && d[i] == 0xFF; i += 2 + bigEndian(d, i + 2, 2)) {
        var marker = d[i + 1];
        if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC) {
          h = bigEndian(d, i + 5, 2); w = bigEndian(d, i + 7, 2);
          return w > 0 && h > 0;
        }
      }
      return false;
    }
  }
}
