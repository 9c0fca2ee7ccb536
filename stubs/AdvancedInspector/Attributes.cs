// Stand-in for the AdvancedInspector Unity asset: its inspector attributes (markers only) and ComponentMonoBehaviour.
using System;
using UnityEngine;

namespace AdvancedInspector {
  public enum HelpType { None, Info, Warning, Error }

  /// <summary>
  /// These attributes drop their arguments, while the asset's own attributes keep them for its
  /// inspector to read.
  /// </summary>
  public class AdvancedInspectorAttribute : Attribute { public AdvancedInspectorAttribute(bool inspectDefaultItems = false) {} }
  public class CreateDerivedAttribute : Attribute {}
  public class ReadOnlyAttribute : Attribute {}
  public class HelpAttribute : Attribute {
    public HelpAttribute(HelpType type, string message) {}
    public HelpAttribute(string method) {}
  }
  public class InspectAttribute : Attribute { public InspectAttribute(string condition = null) {} }
  public enum TextFieldType { Standard, Tag }
  public class TextFieldAttribute : Attribute { public TextFieldAttribute(TextFieldType type) {} }
  public class RestrictAttribute : Attribute { public RestrictAttribute(string method) {} }
  public class ExpandableAttribute : Attribute {
    public ExpandableAttribute(bool expandable = true) {}
    public ExpandableAttribute(bool expandable, bool alwaysExpanded) { AlwaysExpanded = alwaysExpanded; }
    public bool AlwaysExpanded { get; set; }
  }
  public class GroupAttribute : Attribute { public GroupAttribute(string name) {} }

  /// A MonoBehaviour that lives as a sub-component edited inline in its owner's inspector.
  public class ComponentMonoBehaviour : MonoBehaviour {
    protected virtual void Reset() {}
  }
}

namespace AdvancedInspector {
  /// A help box the inspector shows beside a field.
  public class HelpItem {
    public readonly HelpType Type;
    public readonly string Message;
    public HelpItem(HelpType type, string message) { Type = type; Message = message; }
    public override string ToString() => $"{nameof(HelpItem)}({Type}: {Message})";
  }
}
