/*
 * Drives a row of BlockBarElement blocks that shows a fractional count of active actions. The
 * first block comes from the scene, and more are cloned from it when maxActions grows. Setting
 * activeActions or the colors rewrites each block's fill and colors, and clicking block n pushes
 * n, counted from 1, to the click stream. maxActions never drops below one, so the first block is
 * never destroyed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using com.beltelor.LORVARELLib.Components.Interfaces;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Logger;
using com.beltelor.LORVARELLib.Reactive;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Serialization;
using static com.beltelor.LORVARELLib.Extensions.AnyExts;
using static com.beltelor.LORVARELLib.Extensions.UIExts;
using Log = com.beltelor.LORVARELLib.Logger.Log;
using Object = UnityEngine.Object;

namespace Assets.modules.legacy_block_bar {
  public class BlockBar : MonoBehaviour, IMB_Start, IMB_Awake {
    [SerializeField, NotNull, FormerlySerializedAs("firstBlock")] BlockBarElement _firstBlock;
    BlockBarElement firstBlock => firstBlockL.strict;
    [SerializeField] bool activeOnlyLast;
    [SerializeField] Color inactiveColor = new Color(1,1,1, 0.3f);

    readonly LazyVal<BlockBarElement> firstBlockL;
    readonly List<BlockBarElement> blockList = new List<BlockBarElement>();

    Color activeColor;
    Color backgroundColor;

    BlockBar() {
      // Registers the first block, takes the active and background colors from it, and hooks its
      // click to push 1; the lambda reads serialized fields only when it is first forced.
      firstBlockL = F.lazy(() => {
        blockList.Add(_firstBlock);
        activeColor = _firstBlock.bar.color;
        backgroundColor = _firstBlock.backgroundColor;
        _firstBlock.gameObject.uiClick().subscribe(gameObject, _ =>_click.push(1));
        refreshColors();
        return _firstBlock;
      });
    }

    float _activeActions = 1;
    readonly Subject<int> _click = new Subject<int>();

    /// <summary>Push int of a bar that was clicked.</summary>
    public com.beltelor.LORVARELLib.Reactive.IObservable<int> click => _click;

    public float activeActions {
      get { return _activeActions; }
      set {
        if (_activeActions == value) return;
        _activeActions = value;
        refreshValues();
      }
    }

    public void Awake() => firstBlockL.strict.forSideEffects();
    public void Start() => refreshValues();

    void refreshValues() {
      // Example with 4 blocks and activeActions 2.5: the ceiling is 3, blocks 0 and 1 get 1, block
      // 2 gets 2.5 minus 2, which is 0.5, and block 3 gets 0; with activeOnlyLast, blocks 0 and 1
      // get 0 as well.
      uint _activeActionsCeiled = (uint) Mathf.CeilToInt(activeActions);
      if (maxActions < _activeActionsCeiled) {
        if (Log.d.isWarn()) Log.d.warn(string.Format("{0}({1}) active={2} when max={3}!", "BlockBar", name, activeActions, maxActions));
        _activeActionsCeiled = maxActions;
      }

      for (int i = 0; i < blockList.Count; i++) {
        blockList[i].value = 
          i == _activeActionsCeiled - 1
            ? (activeActions - Mathf.Floor(activeActions - 0.00001f))
            : activeOnlyLast ? 0 : i < _activeActionsCeiled ? 1 : 0;
      }
    }

    void refreshColors() {
      for (int i = 0; i < blockList.Count; i++) {
        var block = blockList[i];
        block.activeColor = activeColor;
        block.inactiveColor = inactiveColor;
        block.backgroundColor = backgroundColor;
      }
    }

    public void setColors(Color active, Color inactive, Color background) {
      activeColor = active; inactiveColor = inactive; backgroundColor = background;
      refreshColors();
      // refreshColors only stores colors on the blocks; refreshValues then sets each value, and
      // that setter is what paints the bar colors.
      refreshValues();
    }

    public void setColors(Color active) {
      setColors(active, active.withAlpha(inactiveColor.a), active.withAlpha(backgroundColor.a));
    }

    public uint maxActions {
      get { return (uint) blockList.Count; }
      set {
        value = Math.Max(value, 1);
        while (blockList.Count < value) {
          // A clone copies the colors and starts empty; its fill is only updated by a later
          // refreshValues, through activeActions or setColors.
          var b = Instantiate(firstBlock);
          b.transform.SetParent(transform, false);
          b.activeColor = activeColor;
          b.inactiveColor = inactiveColor;
          b.backgroundColor = backgroundColor;
          b.value = 0;

          blockList.Add(b);
          var number = blockList.Count; // last block will receive highest ID
          // number is a fresh local on each loop pass, so each click handler pushes its own
          // block's 1-based position.
          b.gameObject.uiClick().subscribe(gameObject, _ =>_click.push(number));
        }
        while (blockList.Count > value) {
          Destroy(blockList.Last().gameObject);
          blockList.RemoveAt(blockList.Count - 1);
        }
      }
    }

    public void withEachElement<T>([NotNull] Act<T> f) where T : BlockBarElement {
      foreach (var barObj in blockList) foreach (var e in F.opt(barObj as T)) f(e);
    }

    public void withIndElement<T>(int ind, [NotNull] Act<T> f) where T : BlockBarElement {
      foreach (var e in F.opt(blockList[ind] as T)) f(e);
    }

    public void withEachIndAndElement<T>([NotNull] Act<int, T> f) where T : BlockBarElement {
      for (var i = 0; i < blockList.Count; i++) {
        var barObj = blockList[i];
        foreach (var e in F.opt(barObj as T)) f(i, e);
      }
    }
  }  
}
