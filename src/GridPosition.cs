/*
 * One cell of a grid: its 2D coordinate, world position at a given height, cost, terrain type,
 * validity and occupying duck, plus links to up to eight neighbours held both in a 3×3 array
 * indexed by offset and in a list.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class GridPosition
{
    public enum TerrainType
    {
        Ground,
        Water,
        FarmingPatch,
        Path
    }

    public enum InvalidType
    {
        Duck,
        Building,
        All,
        None
    }

    public Vector2Int position { get; private set; }
    public Vector3 worldPosition { get; private set; }
    public int cost { get; private set; }
    public TerrainType terrainType { get; set; }
    public bool isValid { get; set; }
    public Duck duck { get; set; }
    public InvalidType invalidType { get; set; }
    /// <summary>
    /// Indexed [dx+1][dy+1]; the centre slot [1][1] stays null unless it is set explicitly.
    /// </summary>
    readonly GridPosition[][] neighbourPositions;

    public List<Vector2Int> gridPositions;
    List<GridPosition> neighbourPositionsList;

    public GridPosition(Vector2Int inPosition, float yPos, int inCost, TerrainType inTerrainType)
    {
        cost = inCost;
        // The grid's y coordinate becomes world z.
        worldPosition = new Vector3(inPosition.x, yPos, inPosition.y);
        position = inPosition;
        terrainType = inTerrainType;
        isValid = true;
        neighbourPositions = new GridPosition[3][] {new GridPosition[3], new GridPosition[3], new GridPosition[3] };
        gridPositions = new List<Vector2Int>();
        neighbourPositionsList = new List<GridPosition>();
        invalidType = InvalidType.None;
    }

    //x and y must be [-1, 0, 1]
    public void UpdateNeighbour(GridPosition neighbourGrid, int x, int y)
    {
        // For example, offset (-1,1) goes to [0][2]. Repeating an offset overwrites this slot but
        // appends again to both lists, so the lists can hold duplicates.
        neighbourPositions[x + 1][y + 1] = neighbourGrid;
        gridPositions.Add(neighbourGrid.position);
        neighbourPositionsList.Add(neighbourGrid);
    }

    public GridPosition GetNeighbour(Vector2Int fetchPosition)
    {
        // Returns null for an offset never set; components outside -1..1 throw an index error.
        return neighbourPositions[fetchPosition.x + 1][fetchPosition.y + 1];
    }

    public List<GridPosition> GetNeighbours()
    {
        return neighbourPositionsList;
    }
}
