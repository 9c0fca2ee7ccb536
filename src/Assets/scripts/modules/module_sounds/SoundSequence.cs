/*
 * Queues SoundInfo assets and plays them one after another, polling each frame until the current
 * sound finishes before starting the next.
 */
using System.Collections.Generic;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using SoundOps = Assets.modules.module_sounds.SoundInfo.AudioOperations;

namespace Assets.modules.module_sounds {
  public class SoundSequence {
    readonly Queue<SoundInfo> queue = new Queue<SoundInfo>();
    Option<SoundOps> current = Option<SoundOps>.None;

    void playSequence() {
      if (queue.Count > 0) {
        var info = queue.Dequeue();
        var audio = info.play();
        current = audio.some();
        ASync.EveryFrame(() => {
          var playing = audio.isPlaying;
          // A play refused by the asset's limit returns an inert handle, which reads as finished
          // on the first poll, so the next queued sound follows at once.
          if (!playing) {
            current = current.none;
            playSequence();
          }
          return playing;
        });
      }
    }

    public void play(SoundInfo sound) {
      queue.Enqueue(sound);
      if (current.isNone) playSequence();
    }
  }
}
