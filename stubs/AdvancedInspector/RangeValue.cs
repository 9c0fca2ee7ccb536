// Stand-in for the AdvancedInspector Unity asset: its RangeValue attribute (a marker) and the RangeFloat value.
using System;

namespace AdvancedInspector {
  public class RangeValueAttribute : Attribute { public RangeValueAttribute(float min, float max) {} }

  [Serializable]
  public struct RangeFloat {
    public float min, max;
    public RangeFloat(float min, float max) { this.min = min; this.max = max; }
  }
}
