/*
 * Builds a walkable grid of whole-unit cells from collider bounds, links each cell to its
 * neighbours, and keeps each cell's validity in step with buildings and ducks. AddGrid must run,
 * once or several times, before CreateEverything. CreateEverything stores the fetch callbacks and
 * links neighbours a single time, so cells added afterwards stay unlinked. UpdateBuildingGrid and
 * UpdateDuckGrid only set flags. LateUpdate applies those flags once per frame, buildings first
 * and then ducks, and then asks every DuckAI to recompute its path. Lookups by position are linear
 * scans over the cell list.
 */
using System;
using System.Collections.Generic;
using Mivoza;
using UnityEngine;
using Sirenix.OdinInspector;
using Sirenix.Utilities;

public class AIGrid : MonoBehaviour
{
    /// <summary>
    /// In play mode, draws each cell as a sphere: blue for water, grey otherwise, and red when the
    /// cell is invalid.
    /// </summary>
    public bool showGrid;

    /// <summary>
    /// All cells in creation order. The list stays null until the first AddGrid call, so everything
    /// else on this component needs AddGrid to have run first.
    /// </summary>
    private List<GridPosition> gridPositions;

    /// <summary>
    /// These dirty flags are set by the public update methods and cleared in LateUpdate, so several
    /// requests within one frame collapse into a single pass.
    /// </summary>
    private bool updateDuckAIPath;
    private bool updateBuildingGrid;
    private bool updateDuckGrid;

    private Func<List<FlockObject>> fetchInvalidPositions;
    private Func<List<DuckAI>> fetchDuckAIs;

    /// <summary>
    /// Integer coordinates that already have a cell, across every AddGrid call. Where colliders
    /// overlap, only one cell is made per coordinate, and the first collider decides its cost and
    /// terrain type.
    /// </summary>
    private HashSet<Vector2Int> gridHashSet;
    private List<(GridPosition, Material)> spawnedGrid;

    /// <summary>
    /// Turns every collider under the given objects into cells with this cost and terrain type,
    /// then destroys the source objects. When no parent is given, a new "DebugGrid" object is
    /// created for it.
    /// </summary>
    public void AddGrid(GameObject[] grids, int cost, GridPosition.TerrainType terrainType, Transform parent = null)
    {
        if (!parent)
        {
            parent = new GameObject("DebugGrid").transform;
        }

        CreateGrid(grids, cost, terrainType, parent);
        // Runs only after CreateGrid has read each collider's bounds and disabled it, so the
        // source objects are no longer needed.
        grids.ForEach(x => Destroy(x));
    }

    /// <summary>
    /// Must come after every AddGrid call. The callbacks stored here are read on each LateUpdate
    /// pass.
    /// </summary>
    public void CreateEverything(Func<List<FlockObject>> inFetchInvalidPositions, Func<List<DuckAI>> inFetchDuckAIs)
    {
        fetchInvalidPositions = inFetchInvalidPositions;
        fetchDuckAIs = inFetchDuckAIs;

        UpdateNeighbourPositions();
    }

    private void UpdateDuckAIPaths()
    {
        updateDuckAIPath = true;
    }

    /// <summary>
    /// The building pass resets isValid for every cell from buildings alone, so the duck pass must
    /// come after it to re-mark occupied cells. When only the building flag is set, cells under
    /// ducks stay valid until the next duck update.
    /// </summary>
    private void LateUpdate()
    {
        if (updateBuildingGrid)
        {
            InternalUpdateBuildingGrid();
            updateBuildingGrid = false;
        }

        if (updateDuckGrid)
        {
            InternalUpdateDuckGrid();
            updateDuckGrid = false;
        }

        if (updateDuckAIPath)
        {
            var duckAIs = fetchDuckAIs();
            // If the callback returns null, the path flag stays set, so the path refresh is
            // retried on the next frame.
            if (duckAIs == null)
            {
                return;
            }

            // Each duck re-plans against the grid as it was updated earlier in this same
            // LateUpdate.
            duckAIs.ForEach(x => x.pathFinding.UpdatePath());
            updateDuckAIPath = false;
        }
    }

    private void OnDrawGizmos()
    {
        if (!showGrid || !Application.isPlaying)
        {
            return;
        }

        foreach (var grid in gridPositions)
        {
            var color = grid.terrainType == GridPosition.TerrainType.Water ? Color.blue : Color.grey;
            color = grid.isValid ? color : Color.red;

            Gizmos.color = color;
            Gizmos.DrawSphere(grid.worldPosition, 0.1f);
        }
    }

    public void UpdateDuckGrid()
    {
        updateDuckGrid = true;
        UpdateDuckAIPaths();
    }

    public void UpdateBuildingGrid()
    {
        updateBuildingGrid = true;
        UpdateDuckAIPaths();
    }

    /// <summary>
    /// Makes one cell for each integer x and z inside each collider's footprint: the lower edge is
    /// included when it falls on an integer and the upper edge is excluded. For example, centre x 2
    /// with extents 1.2 spans 0.8 to 3.2, giving x = 1, 2, 3.
    /// </summary>
    private void CreateGrid(GameObject[] grids, int cost, GridPosition.TerrainType terrainType, Transform parent)
    {
        gridHashSet ??= new HashSet<Vector2Int>();
        gridPositions ??= new List<GridPosition>();
        spawnedGrid ??= new List<(GridPosition, Material)>();

        var colliders = new List<Collider>();
        foreach (var grid in grids)
        {
            if (grid)
            {
                colliders.AddRange(grid.GetComponentsInChildren<Collider>());
            }
        }

        foreach (var boundsBox in colliders)
        {
            var center = boundsBox.bounds.center;
            var extends = boundsBox.bounds.extents;
            // Disabled once its bounds are read, so the collider takes no part in the raycasts
            // below or in later physics.
            boundsBox.enabled = false;

            // The y extent is scaled by 1, so these points sit at the top of the bounds. Only
            // their x and z values are used, as the loop limits.
            var leftPosition = center + Vector3.Scale(extends, new Vector3(-1f, 1f, 0f));
            var rightPosition = center + Vector3.Scale(extends, new Vector3(1f, 1f, 0f));
            var backPosition = center + Vector3.Scale(extends, new Vector3(0f, 1f, -1f));
            var forwardPosition = center + Vector3.Scale(extends, new Vector3(0f, 1f, 1f));

            for (var x = Mathf.CeilToInt(leftPosition.x); x < rightPosition.x; x++)
            {
                for (var z = Mathf.CeilToInt(backPosition.z); z < forwardPosition.z; z++)
                {
                    var gridPosition = new Vector2Int(x, z);

                    if (!gridHashSet.Add(gridPosition))
                    {
                        continue;
                    }

                    var position = new Vector3(x, center.y, z);

                    // Casts straight down from the bounds' centre height, reaching 12 units,
                    // against Terrain and Water only. The result is ignored, so on a miss the hit
                    // keeps its default value and the cell's height becomes 0.
                    Physics.Raycast(position, Vector3.down, out var hit, 12,
                        LayerMask.GetMask("Terrain", "Water"));

                    var gridPositionDebug = new GridPosition(gridPosition, hit.point.y, cost, terrainType);
                    gridPositions.Add(gridPositionDebug);
                }
            }
        }
    }

    /// <summary>
    /// For each cell and each of the eight directions, scans the whole list for the cell at that
    /// offset, which is a quadratic cost. The direction's x and y are passed to UpdateNeighbour.
    /// </summary>
    private void UpdateNeighbourPositions()
    {
        var left = new Vector2Int(-1, 0);
        var right = new Vector2Int(1, 0);
        var back = new Vector2Int(0, -1);
        var forward = new Vector2Int(0, 1);
        var leftForward = new Vector2Int(-1, 1);
        var rightForward = new Vector2Int(1, 1);
        var backLeft = new Vector2Int(-1, -1);
        var backRight = new Vector2Int(1, -1);

        var adjacents = new[] { left, right, back, forward, leftForward, rightForward, backLeft, backRight };

        foreach (var gridPosition in gridPositions)
        {
            foreach (var direction in adjacents)
            {
                var testPosition = gridPosition.position + direction;

                foreach (var neighbour in gridPositions)
                {
                    if (neighbour.position == testPosition)
                    {
                        gridPosition.UpdateNeighbour(neighbour, direction.x, direction.y);
                    }
                }
            }
        }

        // Runs after direct linking, so gaps are bridged only in directions that still have no
        // neighbour.
        UpdateGaps();
    }

    /// <summary>
    /// For each orthogonal direction with no direct neighbour, links the cell two steps away across
    /// a one-cell gap. For example, water at (3,5) with nothing at (4,5) gets (5,5) as its right
    /// neighbour. The link is stored under the unit direction.
    /// </summary>
    private void UpdateGaps()
    {
        var left = new Vector2Int(-1, 0);
        var right = new Vector2Int(1, 0);
        var back = new Vector2Int(0, -1);
        var forward = new Vector2Int(0, 1);

        var adjacents = new[] { left, right, back, forward };

        foreach (var gridPosition in gridPositions)
        {
            foreach (var direction in adjacents)
            {
                if (gridPosition.GetNeighbour(direction) != null)
                {
                    continue;
                }

                var testPosition = gridPosition.position + direction * 2;

                foreach (var neighbour in gridPositions)
                {
                    // No gap is bridged between two Ground cells. At least one end must be some
                    // other terrain as it stands when linking runs.
                    if (neighbour.terrainType == GridPosition.TerrainType.Ground &&
                        gridPosition.terrainType == GridPosition.TerrainType.Ground)
                    {
                        continue;
                    }

                    if (neighbour.position == testPosition)
                    {
                        gridPosition.UpdateNeighbour(neighbour, direction.x, direction.y);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Returns the list itself, not a copy, so callers see the live cells and can change them.
    /// </summary>
    public List<GridPosition> GetGrid()
    {
        return gridPositions;
    }

    private void InternalUpdateBuildingGrid()
    {
        // Keyed by occupied tile. TryAdd lets the first object that lists a tile claim it, and
        // that object's type decides how the cell is treated.
        var invalidPositions = new Dictionary<Vector2, FlockObject>();

        fetchInvalidPositions().ForEach(x =>
        {
            x.GetOccupiedTiles().ForEach(y => invalidPositions.TryAdd(y, x));
        });
            

        foreach (var gridPosition in gridPositions)
        {
            // Any cell not listed becomes valid again here, including cells that ducks had
            // blocked. The duck pass that follows marks those again.
            gridPosition.isValid = !invalidPositions.TryGetValue(gridPosition.position, out var flockObject);

            // Farming patches and paths occupy tiles but stay walkable. They only retype the cell,
            // which the pathfinder then prices through its terrain cost.
            if (flockObject is FarmingPatchFlockObject)
            {
                gridPosition.terrainType = GridPosition.TerrainType.FarmingPatch;
                gridPosition.isValid = true;
                gridPosition.duck = null;
                gridPosition.invalidType = GridPosition.InvalidType.None;
            }
            else if (flockObject is FlockPath)
            {
                gridPosition.terrainType = GridPosition.TerrainType.Path;
                gridPosition.isValid = true;
                gridPosition.duck = null;
                gridPosition.invalidType = GridPosition.InvalidType.None;
            }
            else
            {
                // A cell that is no longer under a patch or path goes back to Ground. Other
                // terrain types are left as they are.
                if (gridPosition.terrainType == GridPosition.TerrainType.FarmingPatch)
                {
                    gridPosition.terrainType = GridPosition.TerrainType.Ground;
                }
                
                if (gridPosition.terrainType == GridPosition.TerrainType.Path)
                {
                    gridPosition.terrainType = GridPosition.TerrainType.Ground;
                }

                // Only cells occupied by a building reach this branch. They lose any recorded duck
                // and are marked Building.
                if (!gridPosition.isValid)
                {
                    gridPosition.duck = null;
                    gridPosition.invalidType = GridPosition.InvalidType.Building;
                }
            }
        }
    }
    
    /// <summary>
    /// Marks every cell that holds a visible duck as invalid, of type Duck, recording that duck;
    /// when several tuples match a cell, the last one wins. Among the remaining cells that are
    /// invalid, a cell becomes valid again only if its invalidType is Duck, so cells a duck has
    /// left are freed while Building cells stay blocked.
    /// </summary>
    private void InternalUpdateDuckGrid()
    {
        var duckPositions = CreateInvalidDuckPositions();

        foreach (var gridPosition in gridPositions)
        {
            var foundDuck = false;

            foreach (var tuple in duckPositions)
            {
                if (gridPosition.position != tuple.Item1)
                {
                    continue;
                }

                gridPosition.isValid = false;
                gridPosition.duck = tuple.Item2;
                gridPosition.invalidType = GridPosition.InvalidType.Duck;
                foundDuck = true;
            }

            if (foundDuck || gridPosition.isValid)
            {
                continue;
            }

            gridPosition.duck = null;
            gridPosition.isValid = gridPosition.invalidType == GridPosition.InvalidType.Duck;
        }
    }

    /// <summary>
    /// Returns two entries for each visible duck, for both cells given by movement.GetPositions.
    /// Hidden ducks are skipped, and if both cells are the same the entry is simply duplicated.
    /// </summary>
    private List<(Vector2Int, Duck)> CreateInvalidDuckPositions()
    {
        var returnPositions = new List<(Vector2Int, Duck)>();
        var ducks = fetchDuckAIs();

        foreach (var duckAI in ducks)
        {
            if (!duckAI.isDuckVisible)
            {
                continue;
            }

            var duckPosition = duckAI.movement.GetPositions();
            returnPositions.Add((duckPosition.Item1, duckAI.GetDuck()));
            returnPositions.Add((duckPosition.Item2, duckAI.GetDuck()));
        }

        return returnPositions;
    }

    /// <summary>
    /// Returns the exact cell when there is one. Otherwise it returns the cell at the smallest
    /// squared integer distance, and ties keep the earlier cell. For example, if (10,3) is absent
    /// while (10,4) at distance 1 and (12,3) at distance 4 exist, it returns (10,4). Because the
    /// search starts at 999, cells with a squared distance of 999 or more are never picked, and
    /// gridPositions[0] is returned instead.
    /// </summary>
    public GridPosition FindClosestGridPosition(Vector2Int position)
    {
        foreach (var gridPosition in gridPositions)
        {
            if (gridPosition.position == position)
            {
                return gridPosition;
            }
        }

        Debug.LogWarning($"No position found, approximating instead {position}");
        var closestDistance = 999f;
        var closest = gridPositions[0];

        foreach (var gridPosition in gridPositions)
        {
            var approximation = gridPosition.position - position;
            var distance = approximation.sqrMagnitude;

            if (distance >= closestDistance)
            {
                continue;
            }

            closestDistance = distance;
            closest = gridPosition;
        }

        return closest;
    }

    /// <summary>
    /// Rounds x and z with the RoundToInt extension and drops y before the integer lookup.
    /// </summary>
    public GridPosition FindClosestGridPosition(Vector3 position)
    {
        var intX = position.x.RoundToInt(1);
        var intZ = position.z.RoundToInt(1);
        return FindClosestGridPosition(new Vector2Int(intX, intZ));
    }
}
