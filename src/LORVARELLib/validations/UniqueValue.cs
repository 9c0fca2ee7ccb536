using System;

namespace com.beltelor.LORVARELLib.validations {
  /// The field's value must be unique among all fields marked with the same category: checked by the object validator in the editor.
  [AttributeUsage(AttributeTargets.Field)]
  public class UniqueValueAttribute : Attribute {
    public readonly string category;
    public UniqueValueAttribute(string category) { this.category = category; }
  }
}
