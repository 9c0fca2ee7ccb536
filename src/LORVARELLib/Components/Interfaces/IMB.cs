/*
 * Declares fourteen interfaces, one per MonoBehaviour message, each with the signature Unity looks
 * the method up by. Unity still calls the method by name, not through the interface. An
 * implementing class must declare the method public, since interface members it implements
 * implicitly have to be.
 */
using UnityEngine;

namespace com.beltelor.LORVARELLib.Components.Interfaces {
  // MonoBehaviour messages, so that their implementations are checked by the compiler.
  public interface IMB_Awake { void Awake(); }
  public interface IMB_Start { void Start(); }
  public interface IMB_Update { void Update(); }
  public interface IMB_LateUpdate { void LateUpdate(); }
  public interface IMB_FixedUpdate { void FixedUpdate(); }
  public interface IMB_OnEnable { void OnEnable(); }
  public interface IMB_OnDisable { void OnDisable(); }
  public interface IMB_OnDestroy { void OnDestroy(); }
  public interface IMB_OnValidate { void OnValidate(); }
  public interface IMB_OnDrawGizmosSelected { void OnDrawGizmosSelected(); }
  /// <summary>
  /// These 2D physics messages carry the Collision2D or Collider2D that Unity hands in, so an
  /// implementer must take that parameter.
  /// </summary>
  public interface IMB_OnCollisionEnter2D { void OnCollisionEnter2D(Collision2D collision); }
  public interface IMB_OnCollisionExit2D { void OnCollisionExit2D(Collision2D collision); }
  public interface IMB_OnTriggerEnter2D { void OnTriggerEnter2D(Collider2D other); }
  public interface IMB_OnTriggerExit2D { void OnTriggerExit2D(Collider2D other); }
}
