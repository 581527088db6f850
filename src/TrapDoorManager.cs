/*
 * Builds a 4×4 grid of trap-door tiles, split into red and blue sets by Perlin noise, then opens
 * and closes one set at a time. SpawnTiles must run first, because it fills the lists and stores
 * the two curves. Each FlipTiles call either opens a set or closes the set just opened, and the
 * flat and flipRed flags make the opened colour switch on each cycle.
 */
using System;
using System.Collections.Generic;
using Unity.VisualScripting;
using UnityEngine;
using Mivoza;
using Quaternion = UnityEngine.Quaternion;
using Vector3 = UnityEngine.Vector3;

public class TrapDoorManager : MonoBehaviour
{
    public GameObject redTilePrefab;

    public GameObject blueTilePrefab;

    private List<GameObject> redTiles;
    private List<GameObject> blueTiles;

    public GameObject spawnedObjects;

    private AnimationCurve openDoorCurve;

    private AnimationCurve closeDoorCurve;

    private const float facingLeft = -90;

    private const float facingRight = 90;

    private const float tileSize = 1.98f;

    private const int gridSize = 4;

    private const float openTrapDoor = 70f;

    private const float closeTrapDoor = 0f;

    private bool flipRed;

    private bool flat;

    private void Awake()
    {
        flipRed = false;
        redTiles = new List<GameObject>();
        blueTiles = new List<GameObject>();
        flat = true;
    }

    public void SpawnTiles(float seed, float scale, AnimationCurve inOpenDoorCurve, AnimationCurve inCloseDoorCurve)
    {
        Vector3 spawnPosition = transform.position;
        spawnPosition = spawnPosition + new Vector3(0, -.2f);
        openDoorCurve = inOpenDoorCurve;
        closeDoorCurve = inCloseDoorCurve;
        //Middle the tiles.
        spawnPosition = spawnPosition - new Vector3(tileSize, 0, 0) * 2;
        spawnPosition = spawnPosition  + new Vector3(0, 0, tileSize) * .5f;
        for (var z = 0; z < gridSize; z++)
        for (var x = 0; x < gridSize; x++)
        {
            Vector3 newPosition = new Vector3(spawnPosition.x + tileSize * x, spawnPosition.y, spawnPosition.z + z * tileSize);
            var shouldSpawn = Mathf.PerlinNoise((x + seed) * scale, (z + seed) * scale) > .5f;
            // Every cell gets a tile: noise above 0.5 makes it red, otherwise blue.
            var spawnedTile = Instantiate(shouldSpawn ? redTilePrefab : blueTilePrefab, newPosition, Quaternion.identity, spawnedObjects.transform);
            if (shouldSpawn)
            {
                redTiles.Add(spawnedTile);
            }
            else
            {
                blueTiles.Add(spawnedTile);
            }
            Vector3 rotation = new Vector3(0, facingRight, 0);
            if (x % 2 == 1)
            {
                rotation = new Vector3(0, facingLeft, 0);
                // Odd columns face the opposite way and move one extra tile along X, so column 1
                // sits at the spawn X + 3.96.
                spawnedTile.transform.position += new Vector3(tileSize,0,0);
            }

            spawnedTile.transform.Rotate(rotation);
        }
    }


    public void FlipTiles()
    {
        if (flat)
        {
            // Starting from Awake's state the sequence is open blue, close blue, open red, close
            // red, then it repeats.
            FlipTiles(flipRed ? redTiles : blueTiles, openTrapDoor, false);
            flipRed = !flipRed;
        } else {
            FlipTiles(flipRed ? blueTiles : redTiles, closeTrapDoor, true);
        }

        flat = !flat;
    }

    private void FlipTiles(List<GameObject> tiles, float rotation, bool enable)
    {
        // An empty set does nothing, but the caller still toggles flat.
        if (tiles.Count == 0 || tiles.IsUnityNull()) return;

        // Colliders are switched on before a closing swing starts, and switched off only after an
        // opening swing ends.
        if (enable)
        {
            foreach (var tile in tiles)
            {
                tile.GetComponent<BoxCollider>().enabled = true;
            }
        }

        float animationSpeed = .2f;
        // Every tile starts from the first tile's X angle and keeps its own Y and Z, so the whole
        // set swings together over 0.2 s.
        Vector3 oldRot =  tiles[0].transform.rotation.eulerAngles;
        // The open curve is used when the target matches the 70° open angle; any other target uses
        // the close curve.
        AnimationCurve curve = Math.Abs(rotation - openTrapDoor) < .001f ? openDoorCurve : closeDoorCurve;
        Co.Animate(animationSpeed, f =>
        {
            foreach (var tile in tiles)
            {
                Vector3 newRot = tile.transform.eulerAngles;
                newRot.x = oldRot.x;
                tile.transform.eulerAngles = f.Lerp(newRot, new Vector3(rotation, newRot.y, newRot.z));
            }
        }, curve).Then(()=>
        {
            if (!enable)
            {
                foreach (var tile in tiles)
                {
                    tile.GetComponent<BoxCollider>().enabled = enable;
                }
            }
        });
    }
}
