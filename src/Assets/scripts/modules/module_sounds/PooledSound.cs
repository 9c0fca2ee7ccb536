/*
 * Reusable AudioSource holder handed out by SoundInfo's pool; while borrowed, it returns itself to
 * the pool once playback ends or its bound scene unloads.
 */
using com.beltelor.LORVARELLib.Components.Interfaces;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Pools;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Assets.modules.module_sounds {
  public class PooledSound : MonoBehaviour, IMB_Awake, IMB_Update {
    AudioSource _audioSource;
    int _id;
    GameObjectPool<PooledSound> _pool;
    Option<Scene> _playInScene;
    
    public void Awake() => _audioSource = gameObject.AddComponent<AudioSource>();

    public void wakeUp(GameObjectPool<PooledSound> pool, Option<Scene> playInScene) {
      // Each borrow bumps the id, so AudioOperations handles from an earlier borrow stop matching.
      _id++;
      _pool = pool;
      _playInScene = playInScene;
    }

    public void Update() {
      if (_pool == null) return;
      if (!_audioSource.isPlaying) stop();
      foreach (var scene in _playInScene)
        if (!scene.isLoaded) stop();
    }

    public void stop() {
      // A null pool marks the sound as already released, so repeated stop calls in one frame
      // release it only once.
      if (_pool == null) return;
      _audioSource.Stop();
      _audioSource.clip = null;
      _pool.release(this);
      _pool = null;
      _playInScene = F.none_;
    }

    public AudioSource audioSource => _audioSource;
    public int id => _id;
  }
}
