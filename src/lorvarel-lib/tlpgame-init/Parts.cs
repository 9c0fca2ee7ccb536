namespace com.beltelor.LORVARELGame.Init {
  /// The parts of the framework that this build includes.
  public static class Parts {
    public const bool tlpgame_config = true, tlpgame_ads = true;
  }
}
