using System;

namespace com.beltelor.LORVARELLib.validations {
  /// The field (a collection or string) must not be empty: checked by the object validator in the editor.
  [AttributeUsage(AttributeTargets.Field)]
  public class NonEmptyAttribute : Attribute {}
}
