/*
 * Makes a tile shake and then sink. Fall sets fallen and ramps intensity from 0 toward 15 through
 * Animate, while Update turns intensity into Perlin-noise rotation each frame. The chain after
 * Wait(5) runs the caller's action, lowers the tile and its poles by 10 units, then deactivates
 * the tile.
 */
using System;
using UnityEngine;
using Mivoza;
using static Mivoza.Co;

[Serializable]
public class Hexagon : MonoBehaviour
{
    public Vector3 centre;
    public bool fallen;
    public GameObject[] poles;
    void Start()
    {
        centre = transform.position;
        originalRotation = transform.rotation.eulerAngles;
    }

    private Vector3 originalRotation;
    private int intensity;

    public void Fall(Action afterFallAction)
    {
        fallen = true;
        Animate(4f, f => intensity = Mathf.RoundToInt(f.Lerp(0, 15)), Ease.In);

        // The starting height is captured once, so the tile's lerp always runs from this height to
        // 10 below it.
        float currentYPos = transform.position.y;
        Mivoza.Co.Wait(5).Then(afterFallAction)
            .Animate(1f, f =>
            {
                transform.SetPosY(f.Lerp(currentYPos, currentYPos - 10));
                foreach (var pole in poles)
                {
                    var poleYPos = pole.transform.position.y;
                    pole.transform.SetPosY(f.Lerp(poleYPos, poleYPos - 10f));
                }
            })
            .Then(() =>
            {
                gameObject.SetActive(false);
            });
    }
    
    void Update()
    {
        if (fallen)
        {
            var frequencyMultiplier = 10;
            var timeMain = Time.time * frequencyMultiplier;
            
            // Three samples with different sign pairs give each axis its own wobble; at intensity
            // 15 each angle stays roughly within -15 to 15 degrees.
            float x = Mathf.PerlinNoise(timeMain, timeMain).Lerp(-intensity, intensity);
            float y = Mathf.PerlinNoise(timeMain, -timeMain).Lerp(-intensity, intensity);
            float z = Mathf.PerlinNoise(-timeMain, timeMain).Lerp(-intensity, intensity);
            // Absolute angles are assigned, so the tile's starting rotation is not kept while it
            // shakes.
            transform.eulerAngles = new Vector3(x, y, z);
        }
    }
}
