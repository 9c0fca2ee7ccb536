/*
 * One block of a bar: setting value fills the bar image to that fraction in the active color, and
 * calls the activate or deactivate hook when the value becomes exactly 1 or 0.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.modules.legacy_block_bar {
  public class BlockBarElement : MonoBehaviour {
    /// <summary>
    /// Starts at -1 so the first set to 0 or 1 always runs a hook.
    /// </summary>
    private float _value = -1;

    public Image bar;

    [Header("Optional")]
    public Image background;

    [NonSerialized]
    public Color inactiveColor = new Color();

    [NonSerialized]
    public Color activeColor = new Color();

    public float value {
      set {
        // Without a background, an empty block is drawn full in the inactive color instead of
        // disappearing.
        if (value == 0 && background == null) {
          bar.fillAmount = 1;
          bar.color = inactiveColor;
        } else {
          bar.fillAmount = value;
          bar.color = activeColor;
        }
        if (value == 1 && _value != 1) activate();
        else if (value == 0 && _value != 0) deactivate();
        _value = value;
      }
    }

    public Color backgroundColor {
      get {
        return background == null ? Color.white : background.color;
      }
      set {
        if (background != null) {
          background.color = value;
        }
      }
    }

    protected virtual void activate() { }

    protected virtual void deactivate() { }
  }
}
