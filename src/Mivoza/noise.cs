/*
 * Produces smooth, time-driven offsets from Perlin noise. It samples along
 * Time.timeSinceLevelLoad, which restarts at each scene load, scaled by speed, and passes each
 * sample through the Lerp extension with -maxDistance and maxDistance. Offset ignores seed, while
 * the 2D and 3D forms add it before scaling.
 */
using UnityEngine;

namespace Mivoza {
  public class Noise {
    public static float seed;
    
    public static float Offset(float speed, float maxDistance = 1f) =>
      Mathf.PerlinNoise(speed * Time.timeSinceLevelLoad, 0f)
      .Lerp(-maxDistance, maxDistance);
    
    public static Vector2 Offset2D(float speed, float maxDistance = 1f) {
      float time = speed * (Time.timeSinceLevelLoad + seed);
      // Sampling at (t,0), (0,t) and (t,t) gives each axis its own noise path, so the components
      // do not move in lockstep.
      float x = Mathf.PerlinNoise(time, 0f)
        .Lerp(-maxDistance, maxDistance);
      float y = Mathf.PerlinNoise(0f, time)
        .Lerp(-maxDistance, maxDistance);
      return new Vector2(x, y);
    }
    
    public static Vector3 Offset3D(float speed, float maxDistance = 1f) {
      float time = speed * (Time.timeSinceLevelLoad + seed);
      float x = Mathf.PerlinNoise(time, 0f)
        .Lerp(-maxDistance, maxDistance);
      float y = Mathf.PerlinNoise(0f, time)
        .Lerp(-maxDistance, maxDistance);
      float z = Mathf.PerlinNoise(time, time)
        .Lerp(-maxDistance, maxDistance);
      return new Vector3(x, y, z);
    }
  }
}
