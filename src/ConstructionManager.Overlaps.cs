using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public partial class ConstructionManager
{
    /// <summary>
    /// Fills overlappingObjects with the placed objects in the way of these tiles and returns whether
    /// there are any. Paths and farming patches (occupiedOnly) may sit in another object's margin, so
    /// only occupied tiles block them; anything else is also kept out of the other objects' margins.
    /// </summary>
    bool FindOverlappingObjects(Vector2Int[] tiles, bool occupiedOnly)
    {
        overlappingObjects = new List<FlockObject>();
        var selected = currentSelectedObject ? currentSelectedObject.GetComponent<FlockObject>() : null;

        foreach (var other in spawnedFlockObjects)
        {
            if (!other || other == selected) continue;

            var otherTiles = occupiedOnly ? other.GetOccupiedTiles() : other.GetMarginTiles();
            if (otherTiles.Intersect(tiles).Any())
            {
                overlappingObjects.Add(other);
            }
        }

        return overlappingObjects.Count > 0;
    }
}
