/*
 * On Awake it builds one ground-type grid from gridObject under this transform, then runs
 * CreateEverything with factories that return empty object and duck lists.
 */
using System.Collections.Generic;
using UnityEngine;
using Mivoza;

public class MuseumBuilder : AIGrid
{
    public GameObject gridObject;
    
    void Awake()
    {
        AddGrid(new []{gridObject}, 1, GridPosition.TerrainType.Ground, transform);
        CreateEverything(()=>new List<FlockObject>(), () => new List<DuckAI>());
    }
}
