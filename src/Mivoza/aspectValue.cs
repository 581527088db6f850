/*
 * Maps the screen aspect ratio to a float through a table of preset ratios and values. Between
 * presets it interpolates the two nearest entries, and outside the table's range it clamps to the
 * end values.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

namespace Mivoza {
  [Serializable]
  public class AspectValue {
    public List<Entry> entries;

    /// <summary>
    /// Enum values not listed here map to 1.
    /// </summary>
    float GetAspect(Aspect aspect) =>
      aspect == Aspect.sixteenNine ? (16f / 9f) :
      aspect == Aspect.fourThree ? (4f / 3f) :
      aspect == Aspect.sixteenTen ? (16f / 10f) :
      aspect == Aspect.nineteenPointFiveNine ? (19.5f / 9f) :
      aspect == Aspect.threeTwo ? (3f / 2f) :
      1f;
    
    public float Evaluate() => Evaluate(Screen.width / (float) Screen.height);

    public float Evaluate(float aspect) {
      // An empty list makes Min throw. Clamping with <= here also guarantees that both lookups
      // below find an entry.
      if (aspect <= entries.Min(entry => GetAspect(entry.aspect))) {
        return entries.OrderBy(entry => GetAspect(entry.aspect)).First().value;
      }
      if (aspect > entries.Max(entry => GetAspect(entry.aspect))) {
        return entries.OrderByDescending(entry => GetAspect(entry.aspect)).First().value;
      }

      // Example: with entries 4:3 and 16:9 and aspect 1.5, min is 4:3 and max is 16:9. InverseLerp
      // gives (1.5-1.333)/(1.778-1.333) = 0.375, which the Lerp extension applies to the two
      // values.
      Entry min = entries.Where(entry => GetAspect(entry.aspect) < aspect).OrderByDescending(entry => GetAspect(entry.aspect)).First();
      Entry max = entries.Where(entry => GetAspect(entry.aspect) >= aspect).OrderBy(entry => GetAspect(entry.aspect)).First();

      return
        Mathf.InverseLerp(GetAspect(min.aspect), GetAspect(max.aspect), aspect)
        .Lerp(min.value, max.value);
    }
    
    [Serializable]
    public class Entry {
      public Aspect aspect;
      public float value;
    }
    
    public enum Aspect {
      sixteenNine,
      fourThree,
      sixteenTen,
      nineteenPointFiveNine,
      threeTwo,
    }
  }
}
