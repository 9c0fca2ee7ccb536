using System;
using AdvancedInspector;

namespace com.beltelor.LORVARELLib.Components.Validation {
  /// Help boxes that tell the designer what is wrong with a field in the inspector.
  public static class FieldValidations {
    /// An error when the string is longer than `maxLength` (or empty, unless allowed); HelpType.None when it is fine.
    public static HelpItem strHelp(Fn<string> field, int maxLength, bool allowEmpty = true) {
      var s = field() ?? "";
      if (!allowEmpty && s.Trim().Length == 0) return new HelpItem(HelpType.Error, "Can't be empty.");
      return s.Length > maxLength
        ? new HelpItem(HelpType.Error, $"Too long: {s.Length} characters, at most {maxLength}.")
        : new HelpItem(HelpType.None, $"{s.Length}/{maxLength} characters.");
    }
  }
}
