/*
 * A path tile that picks its visual from a table of connection graphics. In Auto mode it checks
 * which of its four sides touch matching path tiles or objects that include a path, packs them
 * into a 4-bit mask and uses that as an index into pathGraphics. In Random mode it picks once and
 * keeps that pick. After placement it waits one frame, refreshes its own graphic, clears the
 * shared neighbour cache and refreshes every similar path so adjacent tiles redraw their joins.
 * Finished paths send ducks to the nearest grid cell instead of offering an interaction.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using Mivoza;
using static UpgradeManager;
using Random = UnityEngine.Random;

public class FlockPath : InteractiveFlockObject
{
    public enum PathType
    {
        Random, Auto
    }
    public PathType pathType;

    /// <summary>
    /// None to Right map to fixed angles through rotationMap; Random and Chessboard have no map
    /// entry and are computed in GetRotation instead.
    /// </summary>
    public enum Rotation
    {
        None,
        Left,
        UpsideDown,
        Right,
        Random,
        Chessboard
    }

    [Serializable]
    public class PathGraphic
    {
        public int id;
        public GameObject prefab;
        public Rotation rotation;

        string GetLabel()
        {
            if (!prefab)
            {
                return "Prefab";
            }
            return prefab.name;
        }

        /// <summary>
        /// Builds an arrow string from the low four bits of id, in the same bit order
        /// GetPathGraphic uses: bit 0 ↑, bit 1 ←, bit 2 ↓, bit 3 →. For example, id 5 (bits 0 and
        /// 2) gives "↑↓".
        /// </summary>
        string GetTitle()
        {
            string[] arrows = new string[] { "↑", "←", "↓", "→" };
            string output = "";
            for (int i = 0; i < 4; i++)
            {
                if ((id & (1 << i)) != 0)
                {
                    output += arrows[i];
                }
            }
            return output;
        }
    }
    public PathGraphic[] pathGraphics;

    /// <summary>
    /// Angles in degrees, applied negated about the Y axis in UpdatePathGraphic.
    /// </summary>
    static readonly Dictionary<Rotation, float> rotationMap = new()
    {
        { Rotation.None, 0 },
        { Rotation.Left, 90 },
        { Rotation.UpsideDown, 181}, //181 fixes a Z fighting bug.
        { Rotation.Right, 270 }
    };

    /// <summary>
    /// Null until the first UpdatePathGraphic; in Random mode it is kept once set.
    /// </summary>
    PathGraphic pathGraphic;

    /// <summary>
    /// Instance of the current graphic's prefab, parented to mainGraphic; destroyed and replaced
    /// whenever the chosen graphic changes.
    /// </summary>
    GameObject insideGraphic;

    public override bool canInteract => false;

    /// <summary>
    /// While the building site is active the base behaviour applies; otherwise the duck walks to
    /// the grid cell closest to this tile and then calls DuckInteract.
    /// </summary>
    protected override void DuckInteractionSetup(DuckAI duckAI, bool directed, int extraData = -1)
    {
        if (isBuildingSiteActive)
        {
            base.DuckInteractionSetup(duckAI, directed, extraData);
        }else
        {
            duckAI.movement.StartMoving(new GridPosition[] { currentGrid.FindClosestGridPosition(transform.position) } , directed, () =>
            {
                DuckInteract(duckAI, directed, extraData);
            }, this, extraData: extraData);
        }
    }

    /// <summary>
    /// Creates a graphic whose id is one past the current array length; it is returned but not
    /// added to pathGraphics.
    /// </summary>
    PathGraphic AddPath()
    {
        PathGraphic pathGraphic = new();
        pathGraphic.id = pathGraphics.Length + 1;
        return pathGraphic;
    }

    /// <summary>
    /// Builds 16 entries with id equal to index, one per 4-bit mask, so pathGraphics[mask] lines up
    /// with GetPathGraphic; prefabs and rotations stay at their defaults.
    /// </summary>
    public void AutoFill()
    {
        pathGraphics = new PathGraphic[16];
        for(int i = 0; i < pathGraphics.Length; i++)
        {
            pathGraphics[i] = new PathGraphic();
            pathGraphics[i].id = i;
        }
    }

    public override void ObjectPlaced(Vector3Int expectedPosition, bool forced = false, bool shake = true, bool showBuildPhase = false){
        // Shaking is always turned off for paths, whatever the caller passed.
        base.ObjectPlaced(expectedPosition, forced, false, showBuildPhase);

        RumbleManager.QuietFast();

        // Only unforced placements pay: each first-level price is shown as a gain effect and
        // removed from the inventory.
        if (!forced)
        {
            foreach(ItemPrice itemPrice in flockObjectScriptable.itemLevels[0].itemPrices)
            {
                ItemGained.Create(itemPrice, transform.position);
                Inventory.RemoveItems(itemPrice.item, itemPrice.GetQuantity(1));
            }
        }
        // This tile updates first, then the cache is cleared so the rebuilt list includes this
        // tile. The loop then refreshes every similar path, this one included, and the cast holds
        // because the list contains only same-id FlockPaths or objects with includePath.
        Mivoza.Co.WaitOneFrame().Then(() =>
        {
            UpdatePathGraphic();
            ClearSimilarPathCache();
            //Update all similar, new cache
            foreach (FlockObject flockObject in similarPathFlockObjects)
            {
                if (flockObject.includePath)
                {
                    flockObject.includedPath.UpdatePathGraphic();
                }else
                {
                    ((FlockPath)flockObject).UpdatePathGraphic();
                }
            }
        });
    }

    public void UpdatePathGraphic()
    {
        // A Random tile keeps its first pick, so it does not reshuffle when neighbours change.
        if (pathType == PathType.Random && pathGraphic != null)
        {
            return;
        }
        PathGraphic newPathGraphic = GetPathGraphic();
        // Reference comparison: if the mask still maps to the same entry, the existing instance is
        // kept.
        if(newPathGraphic == pathGraphic)
        {
            return;
        }
        pathGraphic = newPathGraphic;
        if (insideGraphic)
        {
            Destroy(insideGraphic);
        }
        insideGraphic = Instantiate(pathGraphic.prefab, mainGraphic.transform, false);
        insideGraphic.transform.localPosition = Vector3.zero;
        // Rotation is negated about Y; for example, Left gives -90 degrees.
        insideGraphic.transform.localEulerAngles = Vector3.up * -GetRotation(pathGraphic);
    }

    /// <summary>
    /// Random picks a value in 0 to 360 and rounds it with the Round(90) extension. Chessboard
    /// gives 0 where x+z is even and 90 otherwise; for example, (2,0,3) gives 5, so 90. A negative
    /// odd sum gives -1 in C#, which also yields 90.
    /// </summary>
    float GetRotation(PathGraphic pathGraphic)
    {
        if(pathGraphic.rotation == Rotation.Random)
        {
            return Random.Range(0f, 360f).Round(90);
        }else if(pathGraphic.rotation == Rotation.Chessboard)
        {
            return (position.x + position.z) % 2 == 0 ? 0 : 90;
        }else
        {
            return rotationMap[pathGraphic.rotation];
        }
    }

    /// <summary>
    /// Served from the static cache when an entry exists for this id.
    /// </summary>
    public List<FlockObject> similarPathFlockObjects => GetSimilarPathFlockObjects();

    public void ClearSimilarPathCache()
    {
        // Clears entries for all ids, because the cache is static and shared by every path.
        similarPathFlockObjectsCache = new Dictionary<int, List<FlockObject>>();
    }

    /// <summary>
    /// Keyed by path id; an entry stays until ClearSimilarPathCache, so objects added or removed in
    /// the meantime are not reflected.
    /// </summary>
    static Dictionary<int, List<FlockObject>> similarPathFlockObjectsCache = new();
    List<FlockObject> GetSimilarPathFlockObjects()
    {
        if(similarPathFlockObjectsCache.TryGetValue(id, out List<FlockObject> cache))
        {
            return cache;
        }

        // && binds tighter than ||, so the list holds FlockPaths with this id plus any object with
        // includePath regardless of id; the recursive call then returns the entry just added.
        similarPathFlockObjectsCache.Add(id, ConstructionManager.instance.spawnedFlockObjects.Where(s => s is FlockPath && s.id == id || s.includePath).ToList());
        return GetSimilarPathFlockObjects();
    }

    PathGraphic GetPathGraphic()
    {
        if(pathGraphics.Length == 0)
        {
            return null;
        }
        if(pathType == PathType.Random)
        {
            return pathGraphics.Random();
        }else if(pathType == PathType.Auto)
        {
            // An object that includes a path contributes its included path's position rather than
            // its own.
            IEnumerable<Vector3Int> positions = similarPathFlockObjects.Select(p => p.includePath ? p.includedPath.position : p.position);
            bool forwardFound = false;
            bool rightFound = false;
            bool backFound = false;
            bool leftFound = false;
            foreach (Vector3Int position in positions)
            {
                if (position == this.position + Vector3Int.forward){
                    forwardFound = true;
                }
                if (position == this.position + Vector3Int.right){
                    rightFound = true;
                }
                if (position == this.position + Vector3Int.back){
                    backFound = true;
                }
                if (position == this.position + Vector3Int.left)
                {
                    leftFound = true;
                }
            }
            // Example: neighbours forward and right give 1 | 8 = 9, so pathGraphics[9] is used;
            // the array therefore needs 16 entries, as AutoFill creates.
            int value = 0;
            if (rightFound)
            {
                value |= 1 << 3;
            }
            if (backFound)
            {
                value |= 1 << 2;
            }
            if (leftFound)
            {
                value |= 1 << 1;
            }
            if (forwardFound)
            {
                value |= 1 << 0;
            }
            return pathGraphics[value];
        }
        // Reached only for a PathType value other than Random or Auto.
        return pathGraphics[0];
    }

    /// <summary>
    /// Arriving on a path just sends the assigned duck moving again with StartMoving(true).
    /// </summary>
    protected override void DuckInteract(DuckAI duckAI, bool directed, int extraData = -1)
    {
        assignedDuck.movement.StartMoving(true);
    }

    protected override void Start()
    {
        base.Start();
        GetComponentInChildren<DrawHighlight>()?.RemoveWhiteHighlight();
    }

    /// <summary>
    /// Clicks are ignored outside ActiveGame, and building sites keep the base click behaviour;
    /// otherwise a context menu offers Edit.
    /// </summary>
    public override void Click()
    {
        if(TheFlockManager.instance.state != TheFlockManager.FlockManagerState.ActiveGame)
        {
            return;
        }
        if (isBuildingSiteActive)
        {
            base.Click();
            return;
        }
        ContextMenu.Show(transform.position + Vector3.up, name, ("Edit", EditPath));
    }

    void EditPath()
    {
        // Looks up this id in the Paths category and starts path building with its first-level
        // prefab and this object's first-level prices.
        GameObject prefab = TheFlockManager.GetFlockObjectScriptable(UpgradeUICategory.Paths, id).itemLevels[0].flockObjectPrefab;
        TheFlockManager.instance.constructionManager.AttemptToBuildPath(prefab, flockObjectScriptable.itemLevels[0].itemPrices);
    }

    public override FlockNeed GetFlockNeed()
    {
        if (isBuildingSiteActive)
        {
           return base.GetFlockNeed();
        }
        return FlockNeed.Other;
    }

    protected override FlockObjectInfo GetInfo()
    {
        return GetInfo("PathThoughts");
    }

    public override Vector2Int[] GetMarginTiles()
    {
        // A path's margin is only its own tile, and it has no highlighter back tiles.
        return new Vector2Int[] { transform.position.ConvertToVector2Int() };
    }

    public override Vector2Int[] GetHighlighterBackTiles()
    {
        return new Vector2Int[] { };
    }
}
