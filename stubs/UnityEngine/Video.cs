// Stand-in for Unity's VideoPlayer (UnityEngine.Video): nothing is decoded; Prepare reads the length from the
// file's MP4 movie header ('mvhd') on a later frame, and a playing video counts frames at `frameRate` on the
// frame loop until it reaches its end.
using System;
using System.IO;
using System.Text;

namespace UnityEngine.Video {
  public enum VideoAudioOutputMode { None, AudioSource, Direct, APIOnly }
  public enum VideoRenderMode { CameraFarPlane, CameraNearPlane, RenderTexture, MaterialOverride, APIOnly }
  public enum VideoSource { VideoClip, Url }

  public class VideoPlayer : MonoBehaviour {
    public delegate void EventHandler(VideoPlayer source);
    public delegate void ErrorEventHandler(VideoPlayer source, string message);

    public event EventHandler prepareCompleted, loopPointReached;
    public event ErrorEventHandler errorReceived;

    public VideoAudioOutputMode audioOutputMode;
    public ushort controlledAudioTrackCount;
    public VideoRenderMode renderMode;
    public VideoSource source;
    public string url;
    public float playbackSpeed = 1;
    /// Frames are counted at this rate here.
    public float frameRate => 30;
    public long frame { get; private set; }
    public ulong frameCount { get; private set; }
    public bool isPrepared { get; private set; }
    public bool isPlaying { get; private set; }
    public Texture texture { get; private set; }

    bool preparing;
    float playedSeconds;

    /// <summary>
    /// Both audio calls do nothing in this stub, while in Unity they choose which audio tracks play
    /// and where their sound goes.
    /// </summary>
    public void EnableAudioTrack(ushort trackIndex, bool enabled) {}
    public void SetTargetAudioSource(ushort trackIndex, AudioSource source) {}
    public void Prepare() => preparing = true;
    /// <summary>
    /// Calling Play before preparation only starts preparing here, and playback waits for another
    /// Play call, while Unity starts playing by itself once preparation finishes.
    /// </summary>
    public void Play() { if (isPrepared) isPlaying = true; else preparing = true; }
    public void Stop() { isPlaying = false; playedSeconds = 0; frame = 0; }

    void Update() {
      if (preparing) {
        preparing = false;
        double seconds;
        string error;
        if (!lengthOf(url, out seconds, out error)) { if (errorReceived != null) errorReceived(this, error); return; }
        frameCount = (ulong) Math.Round(seconds * frameRate);
        texture = new RenderTexture(1, 1);
        isPrepared = true;
        if (prepareCompleted != null) prepareCompleted(this);
      }
      else if (isPlaying) {
        playedSeconds += Time.deltaTime * playbackSpeed;
        frame = Math.Min((long) (playedSeconds * frameRate), (long) frameCount);
        if (frame < (long) frameCount) return;
        isPlaying = false;
        if (loopPointReached != null) loopPointReached(this);
      }
    }

    static bool lengthOf(string url, out double seconds, out string error) {
      seconds = 0;
      try {
        var bytes = File.ReadAllBytes(new Uri(url).LocalPath);
        var i = Encoding.ASCII.GetString(bytes).IndexOf("mvhd", StringComparison.Ordinal);
        if (i < 0 || i + 32 > bytes.Length) { error = $"No movie header in {url}"; return false; }
        var v1 = bytes[i + 4] == 1;
        var timescale = bigEndian(bytes, i + (v1 ? 24 : 16), 4);
        var duration = bigEndian(bytes, i + (v1 ? 28 : 20), v1 ? 8 : 4);
        if (timescale == 0) { error = $"Bad movie header in {url}"; return false; }
        seconds = (double) duration / timescale;
        error = null;
        return true;
      }
      catch (Exception e) { error = e.Message; return false; }
    }

    static ulong bigEndian(byte[] d, int at, int count) {
      ulong v = 0;
      for (var i = 0; i < count; i++) v = v << 8 | d[at + i];
      return v;
    }
  }
}
