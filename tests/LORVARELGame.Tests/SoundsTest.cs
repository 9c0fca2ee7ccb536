using System.Reflection;
using Assets.modules.module_sounds;
using com.beltelor.LORVARELLib.Functional;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace LORVARELGame.Tests {
  public class SoundsTest {
    static AudioClip clip(float seconds) => AudioClip.Create("clip", (int) (seconds * 1000), 1, 1000, false);

    static SoundInfo sound(AudioClip clip, int maxSimultaneousSounds = 4) {
      var info = ScriptableObject.CreateInstance<SoundInfo>().set("clips", new[] { clip });
      info.maxSimultaneousSounds = maxSimultaneousSounds;
      return info;
    }

    static T get<T>(object o, string field) =>
      (T) o.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(o);

    static AudioSource source(SoundInfo.AudioOperations ops) => get<PooledSound>(ops, "pooledSound").audioSource;

    [Fact]
    public void soundPlaysAndItsPooledSourceReturnsAfterTheClip() {
      var info = sound(clip(0.5f));
      var ops = info.play(0.5f);
      var audio = source(ops);
      Assert.True(ops.isPlaying);
      Assert.Equal(0.5f, audio.volume);

      EngineHost.run(0.6f);
      Assert.False(ops.isPlaying);
      Assert.False(audio.gameObject.activeSelf);
      Assert.Null(audio.clip);

      var button = new GameObject("button");
      button.SetActive(false);
      button.add<SoundEffectPlayer>().set("soundInfo", info).set("playOnEnable", true);
      button.SetActive(true);
      Assert.True(audio.gameObject.activeSelf);
      Assert.True(audio.isPlaying);
      Assert.False(ops.isPlaying);
    }

    [Fact]
    public void limitRefusesTheExtraPlayUntilTheDelayPassesAndStopEndsASound() {
      var info = sound(clip(5), maxSimultaneousSounds: 2);
      var first = info.play();
      var second = info.play();
      Assert.True(first.isPlaying && second.isPlaying);
      Assert.False(info.play().isPlaying);

      EngineHost.run(0.25f);
      var third = info.play();
      Assert.True(third.isPlaying);
      third.stop();
      Assert.False(third.isPlaying);
      Assert.True(first.isPlaying);
    }

    [Fact]
    public void soundOfTheActiveSceneStopsWhenItUnloads() {
      var info = sound(clip(5));
      var inScene = info.play();
      var everywhere = info.play(SoundInfo.PlayIn.allScenes);
      SceneManager.LoadScene("next");
      EngineHost.frame(0.02f);
      Assert.False(inScene.isPlaying);
      Assert.True(everywhere.isPlaying);
      everywhere.stop();
    }

    [Fact]
    public void soundSwitchOffPlaysSilent() {
      var enabled = Assets.modules.module_sounds.AudioSettings.audioEnabled(AudioType.Sound);
      enabled.value = false;
      try {
        var ops = sound(clip(1)).play();
        Assert.Equal(0, source(ops).volume);
        ops.stop();
      }
      finally { enabled.value = true; }
    }

    [Fact]
    public void continuousSoundFollowsDistanceToTheCameraAndIsGoneAfterFadeOut() {
      var camera = new GameObject("camera") { tag = "MainCamera" }.add<Camera>();
      var info = ScriptableObject.CreateInstance<ContinuousSoundInfo>()
        .set("optionalPreloop", clip(0.5f)).set("loop", clip(1)).set("curve", AnimationCurve.EaseInOut(0, 1, 1, 0))
        .set("maxDistance", 10f);
      var engine = new GameObject("engine");
      engine.SetActive(false);
      engine.transform.position = new Vector3(5, 0, 3);
      var player = engine.add<ContinuousSoundPlayer>().set("soundInfo", info).set("playOnEnable", true);
      engine.SetActive(true);

      var helper = get<ContinuousSoundHelper>(player, "playingAudio");
      var sources = helper.GetComponents<AudioSource>();
      AudioSource preloop = sources[0], loop = sources[1];
      EngineHost.frame(0.02f);
      Assert.Equal(0.5f, loop.volume, 3);
      Assert.True(loop.loop && loop.isPlaying && preloop.isPlaying);

      engine.transform.position = new Vector3(8, 0, 0);
      EngineHost.run(0.6f);
      Assert.Equal(0.104f, loop.volume, 3);
      Assert.False(preloop.isPlaying);
      Assert.True(loop.isPlaying);

      player.fadeOut();
      EngineHost.run(0.3f);
      Assert.False(helper);
      Assert.True(engine);
      Object.Destroy(camera.gameObject);
    }

    [Fact]
    public void sequencePlaysItsSoundsOneAfterAnother() {
      AudioClip a = clip(0.3f), b = clip(0.3f);
      var sequence = new SoundSequence();
      sequence.play(sound(a));
      sequence.play(sound(b));
      AudioClip playing() => source(get<Option<SoundInfo.AudioOperations>>(sequence, "current").get).clip;

      Assert.Same(a, playing());
      EngineHost.run(0.2f);
      Assert.Same(a, playing());
      EngineHost.run(0.15f);
      Assert.Same(b, playing());
      EngineHost.run(0.35f);
      Assert.True(get<Option<SoundInfo.AudioOperations>>(sequence, "current").isNone);
    }
  }
}
