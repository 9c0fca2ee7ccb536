// Stands in for the ad SDKs' own side (their network requests, the ad's own screen): what it reports
// back reaches Unity on a later frame of the frame loop (EngineHost.frame), one step a frame.
using System;
using System.Collections;
using UnityEngine;

namespace AdSdks {
  sealed class SdkFrames : MonoBehaviour {
    static SdkFrames instance;

    /// Runs `steps` in order, one a frame, from the next frame on.
    internal static void later(params Action[] steps) {
      if (!instance) {
        var go = new GameObject("ad SDKs");
        DontDestroyOnLoad(go);
        instance = go.AddComponent<SdkFrames>();
      }
      instance.StartCoroutine(run(steps));
    }

    static IEnumerator run(Action[] steps) {
      foreach (var step in steps) {
        yield return null;
        step();
      }
    }
  }
}
