/*
 * Wraps one GameObject in a jagged tile grid with a flag for whether it has moved. MoveTile shifts
 * a Tile reference to a new cell, empties the old cell, stores the old and new grid positions for
 * GetPositions, and sets the flag. ResetAll clears the flag on every non-null tile.
 */
using System;
using UnityEngine;

[Serializable]
public class Tile
{
    private GameObject tile;
    private bool hasMoved;
    private Vector3 oldPosition;
    private Vector3 newPosition;

    public Tile(GameObject inTile)
    {
        tile = inTile;
        hasMoved = false;
    }

    /// <summary>
    /// The target cell is overwritten without a check, so any tile already there is dropped from
    /// the array.
    /// </summary>
    public static void MoveTile(Tile[][] tiles, int x, int y, int newX, int newY, Vector3[][] gridPositions)
    {
        tiles[newX][newY] = tiles[x][y];
        tiles[x][y] = null;

        tiles[newX][newY].SetMoveTarget(gridPositions[x][y], gridPositions[newX][newY]);
        tiles[newX][newY].Moved();
    }

    public static void ResetAll(Tile[][] tiles)
    {
        foreach (Tile[] tileRow in tiles)
        {
            foreach (Tile tile in tileRow)
            {
                if (tile != null) tile.Reset();
            }
        }
    }

    public GameObject GetTile()
    {
        return tile;
    }
    
    public void Reset()
    {
        hasMoved = false;
    }

    public void Moved()
    {
        hasMoved = true;
    }

    public bool HasMoved()
    {
        return hasMoved;
    }

    public void SetMoveTarget(Vector3 inOldPosition, Vector3 inNewPosition)
    {
        oldPosition = inOldPosition;
        newPosition = inNewPosition;
    }

    public (Vector3, Vector3) GetPositions()
    {
        return (oldPosition, newPosition);
    }
}
