/*
 * Builds grid markers for a building footprint from the child transforms of two parent objects,
 * margin and occupied, and reports the grid cells they cover. Awake must be called first with the
 * owning GameObject. It creates a "GridSpawn" child, reads the tile transforms, instantiates a
 * marker prefab at each one and keeps the first marker's material so UpdateBorderData can switch
 * between placed and original looks. Global cells are local offsets plus a centre with x and z
 * rounded; UpdateGlobalTiles stores them until ResetGlobalTiles. SetGridLinesActive shows or hides
 * the markers with a short elastic scale animation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lofelt.NiceVibrations;
using Sirenix.OdinInspector;
using Sirenix.Utilities;
using UnityEngine;
using UnityEngine.UIElements;
using Mivoza;

[Serializable]
[Obsolete]
public class FlockTileHelper
{
    public FlockObjectInfoScriptable flockInfo;
    public GameObject marginTilesParent;
    public GameObject occupiedTilesParent;

    GameObject[] marginTileObjects;
    GameObject[] occupiedTileObjects;

    /// <summary>
    /// When non-null these are returned as they are by the Get...Global methods, whatever centre is
    /// passed.
    /// </summary>
    Vector2Int[] globalOccupiedTiles;
    Vector2Int[] globalMarginTiles;

    Material originalOccupied;
    Material originalMargin;

    [ReadOnly]
    Transform[] occupiedTiles;
    [ReadOnly]
    Transform[] marginTiles;

    GameObject gridSpawnObject;
    bool gridLinesActive;
    GameObject gameObject;

    public void Awake(GameObject inGameObject)
    {
        gameObject = inGameObject;
        gridSpawnObject = new GameObject("GridSpawn") { transform = { parent = gameObject.transform } };
        gridSpawnObject.transform.localPosition = new Vector3(0f, 0f, 0f);
        gridSpawnObject.transform.localRotation = Quaternion.identity;
        GenerateTilePositions();
        marginTileObjects = new GameObject[marginTiles.Length];
        occupiedTileObjects = new GameObject[occupiedTiles.Length];
        gridLinesActive = true;
        CreateTiles();
        // Needs at least one margin child and one occupied child, since First throws on an empty
        // array.
        originalMargin = marginTileObjects.First().GetComponentInChildren<Renderer>().material;
        originalOccupied = occupiedTileObjects.First().GetComponentInChildren<Renderer>().material;
    }

    public void GenerateTilePositions()
    {
        marginTiles = GenerateTilesSingle(marginTilesParent);
        occupiedTiles = GenerateTilesSingle(occupiedTilesParent);
    }
    /// <summary>
    /// Iterating a Transform yields only its direct children, so nested tiles are not picked up.
    /// </summary>
    Transform[] GenerateTilesSingle(GameObject parent)
    {
        List<Transform> transforms = new List<Transform>();
        foreach (Transform transform in parent.transform)
        {
            transforms.Add(transform);
        }
        return transforms.ToArray();
    }

    void CreateTiles()
    {
        int currentTile = 0;
        foreach(Transform tilePosition in marginTiles)
        {
            // World position is copied from the template child, and local rotation is reset to
            // identity under GridSpawn.
            marginTileObjects[currentTile] = GameObject.Instantiate(flockInfo.marginTilePrefab, gridSpawnObject.transform, false);
            marginTileObjects[currentTile].transform.position = tilePosition.position;
            marginTileObjects[currentTile].transform.localRotation = Unity.Mathematics.quaternion.identity;

            currentTile++;
        }
        currentTile = 0;
        foreach (Transform tilePosition in occupiedTiles)
        {
            occupiedTileObjects[currentTile] = GameObject.Instantiate(flockInfo.occupiedTilePrefab, gridSpawnObject.transform, false);
            occupiedTileObjects[currentTile].transform.position = tilePosition.position;
            occupiedTileObjects[currentTile].transform.localRotation = Unity.Mathematics.quaternion.identity;
            currentTile++;
        }
    }

    public Vector2Int[] GetOccupiedTilesGlobal(Vector3 centerPosition)
    {
        if(globalOccupiedTiles != null)
        {
            return globalOccupiedTiles;
        }
        List<Vector2Int> globalPositions = new List<Vector2Int>();
        occupiedTiles.ForEach(x =>
        {
            // Uses the child's localPosition relative to its tiles parent. Height is dropped:
            // world x becomes the cell's x and world z becomes the cell's y.
            var finalPosition = x.localPosition + centerPosition;
            int x2Position = finalPosition.x.RoundToInt(1);
            int y2Position = finalPosition.z.RoundToInt(1);
            globalPositions.Add(new Vector2Int(x2Position, y2Position));
            
        });
        return globalPositions.ToArray();
    }

    public Vector2Int[] GetMarginTilesGlobal(Vector3 centerPosition)
    {
        if (globalMarginTiles != null)
        {
            return globalMarginTiles;
        }
        List<Vector2Int> globalPositions = new List<Vector2Int>();
        marginTiles.ForEach(x =>
        {
            var finalPosition = x.localPosition + centerPosition;
            int x2Position = finalPosition.x.RoundToInt(1);
            int y2Position = finalPosition.z.RoundToInt(1);
            globalPositions.Add(new Vector2Int(x2Position, y2Position));

        });
        return globalPositions.ToArray();
    }

    /// <summary>
    /// force applies the state at once with no animation and updates the flag even when it already
    /// matches.
    /// </summary>
    public void SetGridLinesActive(bool value, bool force = false)
    {
        if (force)
        {
            gridSpawnObject.SetActive(value);
            gridLinesActive = value;
            return;
        }
        if(gridLinesActive == value)
        {
            return;
        }
        gridLinesActive = value;

        // Showing animates scale from 0 to 1 and activates the object first so the growth is
        // visible; hiding animates from 1 to 0.
        float oldScale = 0;
        float newScale = 0;
        if (value)
        {
            gridSpawnObject.transform.SetScaleXYZ(0);
            newScale = 1;
        }
        else
        {
            gridSpawnObject.transform.SetScaleXYZ(1);
            oldScale = 1;
            newScale = 0;
        }
        if (value)
        {
            gridSpawnObject.SetActive(true);
        }
        // When the animation ends, a hidden object is deactivated and scale goes back to 1, so the
        // next show starts from a known state.
        Co.Animate(0.2f, f => gridSpawnObject.transform.SetScaleXYZ(f.Lerp(oldScale, newScale)), Co.Ease.OutElastic).Then(() =>
        {
            if (!value)
            {
                gridSpawnObject.SetActive(false);
            }
            gridSpawnObject.transform.SetScaleXYZ(1);
        }).Unscaled();
    }

    /// <summary>
    /// Not idempotent: each forward call adds 0.1 to every renderer's Y scale and each reverse call
    /// subtracts it. For example, two forward calls followed by one reverse leave the tiles 0.1
    /// taller.
    /// </summary>
    public void UpdateBorderData(bool reverse = false)
    {
        foreach(GameObject currentTile in marginTileObjects)
        {
            foreach (Renderer spriteRenderer in currentTile.GetComponentsInChildren<Renderer>())
            {
                if (!reverse)
                {
                    spriteRenderer.material = flockInfo.placedMargin;
                    spriteRenderer.gameObject.transform.localScale += new Vector3(0, 0.1f, 0);
                }
                else
                {
                    spriteRenderer.material = originalMargin;
                    spriteRenderer.gameObject.transform.localScale -= new Vector3(0, 0.1f, 0);
                }
            }
        }

        foreach(GameObject currentTile in occupiedTileObjects)
        {
            foreach(Renderer spriteRenderer in currentTile.GetComponentsInChildren<Renderer>())
            {
                if (!reverse)
                {
                    spriteRenderer.material = flockInfo.placedOccupied;
                    spriteRenderer.gameObject.transform.localScale += new Vector3(0, 0.1f, 0);
                }
                else
                {
                    spriteRenderer.material = originalOccupied;
                    spriteRenderer.gameObject.transform.localScale -= new Vector3(0, 0.1f, 0);
                }
            }
        }
    }

    public Transform[] GetOccupiedTiles()
    {
        return occupiedTiles;
    }

    /// <summary>
    /// Because the Get methods return any stored values, calling this again with a new centre keeps
    /// the old cells unless ResetGlobalTiles runs first.
    /// </summary>
    public void UpdateGlobalTiles(Vector3 centerPosition)
    {
       globalOccupiedTiles = GetOccupiedTilesGlobal(centerPosition);
       globalMarginTiles = GetMarginTilesGlobal(centerPosition);
    }

    public void ResetGlobalTiles()
    {
        globalOccupiedTiles = null;
        globalMarginTiles = null;
    }
}
