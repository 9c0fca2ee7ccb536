// Stand-in for Unity's Screen: a fixed resolution, in pixels, that the host may set.
namespace UnityEngine {
  public static class Screen {
    public static int width { get; set; } = 1920;
    public static int height { get; set; } = 1080;
    public static float dpi { get; set; } = 96;
    public static bool autorotateToLandscapeLeft { get; set; } = true;
    public static bool autorotateToLandscapeRight { get; set; } = true;
    public static bool autorotateToPortrait { get; set; } = true;
    public static bool autorotateToPortraitUpsideDown { get; set; } = true;
    public static int sleepTimeout { get; set; } = -1;
  }
}
