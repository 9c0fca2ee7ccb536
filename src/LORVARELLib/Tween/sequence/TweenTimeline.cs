/*
 * Lays elements out on a shared clock: each sits at a start offset, and setting a time on the
 * timeline gives each element that time minus its offset, held within its own length.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace com.beltelor.LORVARELLib.Tween.sequence {
  /// A part of an animation that can be put at any point of its time, from 0 to `duration`.
  public interface TweenTimelineElement {
    float duration { get; }
    void setRelativeTimePassed(float t, bool playingForwards);
  }

  /// Elements placed at start times; later ones win where they animate the same thing.
  public sealed class TweenTimeline : TweenTimelineElement {
    readonly Tpl<float, TweenTimelineElement>[] elements;
    public float duration { get; }

    TweenTimeline(Tpl<float, TweenTimelineElement>[] elements) {
      this.elements = elements;
      // Latest end: elements at 0 lasting 1 and at 1 lasting 2 give 3; no elements give 0.
      duration = elements.Length == 0 ? 0 : elements.Max(e => e._1 + e._2.duration);
    }

    public void setRelativeTimePassed(float t, bool playingForwards) {
      foreach (var e in elements)
        e._2.setRelativeTimePassed(Math.Min(Math.Max(t - e._1, 0), e._2.duration), playingForwards);
    }

    public static Builder builder() => new Builder();

    public static Builder parallel(params TweenTimelineElement[] elements) {
      var b = builder();
      foreach (var e in elements) b.insert(0, e);
      return b;
    }

    public sealed class Builder {
      readonly List<Tpl<float, TweenTimelineElement>> elements = new List<Tpl<float, TweenTimelineElement>>();
      float end;

      public Builder insert(float at, TweenTimelineElement element) {
        elements.Add(new Tpl<float, TweenTimelineElement>(at, element));
        end = Math.Max(end, at + element.duration);
        return this;
      }

      /// <summary>
      /// end is the furthest end so far, so append starts after everything inserted.
      /// </summary>
      public Builder append(TweenTimelineElement element) => insert(end, element);
      public TweenTimeline build() => new TweenTimeline(elements.ToArray());
    }
  }
}
