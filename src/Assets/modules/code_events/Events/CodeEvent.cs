/*
 * Base types for code events. One kind takes no argument and one receives a GameObject. Their
 * shared base fills component fields automatically on reset.
 */
using AdvancedInspector;
using com.beltelor.LORVARELLib.Extensions;
using UnityEngine;

namespace Assets.modules.code_events.Events {
  public abstract class CodeEventBase : ComponentMonoBehaviour {
    protected override void Reset() {
      base.Reset();
      this.setDefaultValuesForReferences();
    }

    /// <summary>
    /// For each serializable field whose type can be a Unity component, this sets the field to a
    /// matching component on the same GameObject if one exists. Fields with no match are left
    /// unchanged.
    /// </summary>
    private void setDefaultValuesForReferences() {
      foreach (var fieldInfo in this.GetType().getAllFields()) {
        if (fieldInfo.isSerializable()) {
          var fieldType = fieldInfo.FieldType;
          if (fieldType.canBeUnityComponent()) {
            var component = GetComponent(fieldType);
            if (component) {
              fieldInfo.SetValue(this, component);
            }
          }
        }
      }
    }
  }

  public abstract class CodeEvent : CodeEventBase {
    [HideInInspector]
    public static readonly CodeEvent[] empty = new CodeEvent[0];

    public abstract void onEvent();
  }

  public abstract class CodeEventGameObject : CodeEventBase {
    public static CodeEventGameObject[] empty = new CodeEventGameObject[0];
    public abstract void onEvent(GameObject go);
  }
}
