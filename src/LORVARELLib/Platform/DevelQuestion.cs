using System;
using com.beltelor.LORVARELLib.Logger;

namespace com.beltelor.LORVARELLib.Platform {
  /// Asks the developer a yes/no question while testing (a dialog in the editor).
  public static class DevelQuestion {
    /// Who answers: by default nobody, so the default answer is taken. Gets the title and the question.
    public static Fn<string, string, Functional.Option<bool>> answerer = (title, question) => Functional.F.none<bool>();

    public static bool askDeveloper(string title, bool defaultAnswer, string question, string yes, string no) {
      var answer = answerer(title, question).getOrElse(defaultAnswer);
      Log.d.info($"{title}: {question} [{yes}/{no}] -> {(answer ? yes : no)}");
      return answer;
    }
  }
}
