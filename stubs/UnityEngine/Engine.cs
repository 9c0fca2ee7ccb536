// Stand-in for Unity's Debug, Application and Time.
using System;
using System.IO;

namespace UnityEngine {
  public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }

  public static class Debug {
    /// The stand-in runs as a development build.
    public static bool isDebugBuild => true;
    public static void Log(object message, Object context = null) => write("", message);
    public static void LogWarning(object message, Object context = null) => write("Warning: ", message);
    public static void LogError(object message, Object context = null) => write("Error: ", message);
    public static void LogException(Exception exception, Object context = null) => write("Exception: ", exception);

    static void write(string prefix, object message) => Console.WriteLine(prefix + message);
  }

  public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13, LinuxEditor = 16 }

  public static class Application {
    /// A desktop value by default; a test may set Android.
    public static RuntimePlatform platform { get; set; } = RuntimePlatform.LinuxPlayer;
    public static bool isEditor => platform == RuntimePlatform.LinuxEditor || platform == RuntimePlatform.WindowsEditor || platform == RuntimePlatform.OSXEditor;
    /// <summary>
    /// This is always true here, while Unity gives false in the editor outside play mode.
    /// </summary>
    public static bool isPlaying => true;
    public static string unityVersion => "stand-in";
    public static string version { get; set; } = "1.0";
    /// The bundle identifier (package name): a test may set it.
    public static string identifier { get; set; } = "com.example.game";
    /// The URLs opened (in the browser on a device), in order.
    public static readonly System.Collections.Generic.List<string> openedURLs = new System.Collections.Generic.List<string>();
    public static void OpenURL(string url) => openedURLs.Add(url);

    /// A temp folder that a test can set.
    public static string persistentDataPath { get; set; } = Path.Combine(Path.GetTempPath(), "LORVARELGame");
    public static string temporaryCachePath => Path.Combine(persistentDataPath, "temp");
  }

  public static class Time {
    public static float time { get; internal set; }
    public static float deltaTime { get; internal set; }
    public static float unscaledTime { get; internal set; }
    public static float unscaledDeltaTime { get; internal set; }
    public static float realtimeSinceStartup { get; internal set; }
    public static float fixedDeltaTime { get; set; } = 0.02f;
    public static float fixedTime { get; internal set; }
    public static float timeScale { get; set; } = 1;
    public static int frameCount { get; internal set; }
  }

  public static class AudioListener {
    /// The volume of all sound, 0 to 1.
    public static float volume { get; set; } = 1;
  }

  /// Shaders are not rendered: every one asked for is found.
  public class Shader : Object {
    public static Shader Find(string name) => new Shader { name = name };
  }
}
