/*
 * A Unity asset that holds the texts for the permission dialog: a title, the OK button text, a
 * prefix, a suffix and a list of explanations, one per permission. dialogContent receives the
 * names of permissions that were not granted and looks up text for each through
 * findExplanationFor. That lookup first tries a directly listed explanation, then follows the
 * implied-permission table from the settings and uses the explanation of the implying permission.
 * The texts found are de-duplicated, joined with blank lines and wrapped in the trimmed prefix and
 * suffix. The result is None when no text is found, so the caller can skip the dialog.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Logger;
using JetBrains.Annotations;
using UnityEngine;
using static com.beltelor.LORVARELLib.Functional.F;

namespace com.beltelor.LORVARELGame.Android {
  [CreateAssetMenu(menuName = "Build/Android/Permission Asker Explanations")]
  public class AndroidPermissionAskerExplanations: ScriptableObject {
    [Serializable]
    public struct Explanation: IEquatable<Explanation> {
      [SerializeField, NotNull] private AndroidPermission _permission;
      [SerializeField, NotNull, TextArea(3, 10)] private string _explanation;

      public Explanation(AndroidPermission _permission, string _explanation) {
        this._permission = _permission;
        this._explanation = _explanation;
      }

      public override string ToString() => $"Explanation(_permission: {_permission}, _explanation: {_explanation})";

      public override int GetHashCode() {
        unchecked {
          var hashCode = 0;
          // Each field is folded in with the multiplier 397, and a null field counts as 0. Inside
          // unchecked, any overflow wraps instead of throwing.
          hashCode = (hashCode*397) ^ (_permission == null ? 0 : _permission.GetHashCode());
          hashCode = (hashCode*397) ^ (_explanation == null ? 0 : _explanation.GetHashCode());
          return hashCode;
        }
      }

      public bool Equals(Explanation other) =>
        _permission.Equals(other._permission) && string.Equals(_explanation, other._explanation);

      public override bool Equals(object obj) => obj is Explanation explanation && Equals(explanation);
      public static bool operator ==(Explanation left, Explanation right) => left.Equals(right);
      public static bool operator !=(Explanation left, Explanation right) => !left.Equals(right);

      public AndroidPermission permission => _permission;
      public string explanation => _explanation;
    }

#pragma warning disable 649 // Field is never assigned
#pragma warning disable 169 // Field is never used
    [SerializeField, NotNull] string _dialogTitle;
    [SerializeField, NotNull] string _dialogOkButtonText;
    [SerializeField, NotNull, TextArea(3, 10)] string _dialogContentPrefix;
    [SerializeField, NotNull, TextArea(3, 10)] string _dialogContentSuffix;

    [SerializeField, NotNull]
    Explanation[] _explanations;
#pragma warning restore 649
#pragma warning restore 169

    Option<string> findExplanationFor(AndroidPermissionAskerSettings settings, string permission) => 
      findExplanationFor(_explanations, settings.impliedPermissions.permissions, permission);

    /// <summary>
    /// Lookup order: first an explanation listed for this exact name. Failing that, an implied
    /// entry for the name, whose implying permission is then looked up the same way. Example: if A
    /// has no listed entry but the implied table says A is implied by B, and B is listed, the
    /// result is B's text. Chains of any length are followed.
    /// </summary>
    public static Option<string> findExplanationFor(
      ICollection<Explanation> explanations, ICollection<AndroidImpliedPermissions.ImpliedPermission> implied,
      string permission
    ) {
      var explicitlyListedExplanation = 
        explanations.find(a => a.permission.permissionName == permission)
                    .map(a => a.explanation);
      return
        explicitlyListedExplanation
        .orElse(() =>
          implied
           .find(a => a.permission.permissionName == permission)
           .flatMap(a => findExplanationFor(explanations, implied, a.isImpliedBy.permissionName)) 
        );
    }

    public Option<string> dialogContent(
      AndroidPermissionAskerSettings settings, IEnumerable<string> notGrantedPermissions
    ) {
      var explanation = 
        notGrantedPermissions
         .collect(permission => {
            var opt = findExplanationFor(settings, permission);
            if (opt.isNone && Log.d.isWarn()) 
              Log.d.warn($"Cannot find explanation for permission '{permission}'!");
            return opt;
          })
         .Distinct()
         .mkString("\n\n");

      // If nothing was found, returning None lets the caller show no dialog rather than one with
      // only the prefix and suffix.
      if (explanation.isEmpty()) return Option<string>.None;

      var sb = new StringBuilder();
      // The trimmed prefix ends its line, and the two extra line breaks leave two empty lines
      // before the explanations. For example, prefix "Hi " and text "X" give "Hi", two empty
      // lines, then "X".
      if (_dialogContentPrefix.nonEmpty()) {
        sb.AppendLine(_dialogContentPrefix.Trim());
        sb.AppendLine();
        sb.AppendLine();
      }
          
      sb.Append(explanation);
          
      // This mirrors the prefix. Two breaks end the explanation line and add one empty line, then
      // the trimmed suffix follows with a trailing line break.
      if (_dialogContentSuffix.nonEmpty()) {
        sb.AppendLine();
        sb.AppendLine();
        sb.AppendLine(_dialogContentSuffix.Trim());
      }

      return some(sb.ToString());
    }

    public string dialogTitle => _dialogTitle;
    public string dialogOkButtonText => _dialogOkButtonText;
    public string dialogContentPrefix => _dialogContentPrefix;
    public string dialogContentSuffix => _dialogContentSuffix;
  }
}
