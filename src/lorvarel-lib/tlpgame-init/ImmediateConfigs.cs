using System;
using System.Collections;
using System.Collections.Generic;
using com.beltelor.LORVARELGame.Configuration;
using com.beltelor.LORVARELLib.Functional;

namespace com.beltelor.LORVARELGame.Init {
  /// The game's own configs that are fetched at once, before the game starts: the one common to all its versions and
  /// the one of this version; each is optional.
  public class ImmediateConfigsData<A> : IEnumerable<A> {
    public readonly Option<A> gameCommon, game;

    public ImmediateConfigsData(Option<A> gameCommon, Option<A> game) {
      this.gameCommon = gameCommon;
      this.game = game;
    }

    public ImmediateConfigsData<B> map<B>(Fn<A, B> f) => new ImmediateConfigsData<B>(gameCommon.map(f), game.map(f));

    public IEnumerator<A> GetEnumerator() {
      foreach (var a in gameCommon) yield return a;
      foreach (var a in game) yield return a;
    }

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    public override string ToString() => $"{nameof(ImmediateConfigsData<A>)}({gameCommon}, {game})";
  }

  public struct ImmediateConfigData {
    public readonly string name;
    public readonly CfgVer cfgVer;
    public readonly CfgSubVer cfgSubVer;
    public readonly LORVARELConfigFetcherUrls urls;

    public ImmediateConfigData(string name, CfgVer cfgVer, CfgSubVer cfgSubVer, LORVARELConfigFetcherUrls urls) {
      this.name = name;
      this.cfgVer = cfgVer;
      this.cfgSubVer = cfgSubVer;
      this.urls = urls;
    }

    public override string ToString() => $"{nameof(ImmediateConfigData)}({name}, {cfgVer}, {cfgSubVer})";
  }

  /// The parsed immediate configs (the defaults where none could be had).
  public class ImmediateConfigs<GameCommonCfg, GameCfg> {
    public readonly GameCommonCfg gameCommon;
    public readonly GameCfg game;

    public ImmediateConfigs(GameCommonCfg gameCommon, GameCfg game) {
      this.gameCommon = gameCommon;
      this.game = game;
    }

    public override string ToString() => $"ImmediateConfigs({gameCommon}, {game})";
  }
}
