/*
 * Builds a BlockBar around a template block and checks that maxActions clones or removes blocks,
 * that activeActions sets each block's fill and colour, and that clicks report 1-based block
 * numbers.
 */
using System.Collections.Generic;
using Assets.modules.legacy_block_bar;
using com.beltelor.LORVARELLib.Reactive;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace LORVARELGame.Tests {
  public class BlockBarTest {
    [Fact]
    public void barGrowsFillsShrinksAndReportsClickedBlock() {
      var barGo = new GameObject("bar");
      // The bar stays inactive until its `_firstBlock` field is set, so the component does not
      // start without its template.
      barGo.SetActive(false);
      var block = new GameObject("block", typeof(Image)).add<BlockBarElement>();
      block.bar = block.GetComponent<Image>();
      block.bar.color = new Color(1, 0, 0);
      block.transform.SetParent(barGo.transform, false);
      var bar = barGo.add<BlockBar>().set("_firstBlock", block);
      barGo.SetActive(true);
      var clicked = new List<int>();
      bar.click.subscribe(barGo, clicked.Add);

      bar.maxActions = 3;
      // With 1.5 of 3, block one is full, block two is half filled in the template's red and block
      // three is full but white at 0.3 alpha.
      bar.activeActions = 1.5f;
      Assert.Equal(3, barGo.transform.childCount);
      var images = barGo.GetComponentsInChildren<Image>();
      Assert.Equal(new[] { 1f, 0.5f, 1f }, new[] { images[0].fillAmount, images[1].fillAmount, images[2].fillAmount });
      Assert.Equal(new Color(1, 0, 0), images[1].color);
      Assert.Equal(new Color(1, 1, 1, 0.3f), images[2].color);

      ExecuteEvents.ExecuteHierarchy(images[1].gameObject, new PointerEventData(null), ExecuteEvents.pointerClickHandler);
      ExecuteEvents.ExecuteHierarchy(images[0].gameObject, new PointerEventData(null), ExecuteEvents.pointerClickHandler);
      // Clicking the second block and then the first reports 2 and 1, so numbering starts at 1.
      Assert.Equal(new[] { 2, 1 }, clicked);

      // Lowering maxActions removes the extra blocks, leaving one child.
      bar.maxActions = 1;
      Assert.Equal(1, barGo.transform.childCount);
      Object.Destroy(barGo);
    }
  }
}
