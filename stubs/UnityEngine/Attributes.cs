// Stand-in for Unity's serialization and inspector attributes: markers only.
using System;

namespace UnityEngine {
  [AttributeUsage(AttributeTargets.Field)] public class SerializeField : Attribute {}
  [AttributeUsage(AttributeTargets.Field)] public class HideInInspector : Attribute {}
  /// <summary>
  /// The header text is dropped here; Unity's HeaderAttribute keeps it in a readonly header field
  /// for the inspector to draw.
  /// </summary>
  [AttributeUsage(AttributeTargets.Field)] public class HeaderAttribute : Attribute { public HeaderAttribute(string header) {} }
  [AttributeUsage(AttributeTargets.Field)] public class TextAreaAttribute : Attribute { public TextAreaAttribute(int minLines, int maxLines) {} }
  [AttributeUsage(AttributeTargets.Class)] public class AddComponentMenu : Attribute { public AddComponentMenu(string menuName) {} }
  [AttributeUsage(AttributeTargets.Class)] public class CreateAssetMenuAttribute : Attribute { public string menuName { get; set; } }
  [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)] public class RequireComponent : Attribute { public RequireComponent(Type type) {} }
}

namespace UnityEngine.Serialization {
  [AttributeUsage(AttributeTargets.Field)] public class FormerlySerializedAsAttribute : Attribute { public FormerlySerializedAsAttribute(string oldName) {} }
}
