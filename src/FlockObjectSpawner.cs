/*
 * Rebuilds buildings from saved records and places new ones, parenting every instance under one
 * shared "SpawnedBuildings" GameObject that whichever method runs first creates.
 * TrySpawnFlockObject searches every scriptable in the saved category, level by level, for a
 * prefab whose FlockObject id matches the saved id. It instantiates the first match, restores
 * type-specific saved state, then pushes building data and spawn state, and counts and logs a
 * failure when nothing matches. SpawnBuilding places a new building and starts its spawn with
 * default timers, while CreateBuilding only instantiates it and sets its building data.
 */
using UnityEngine;

public class FlockObjectSpawner : MonoBehaviour
{
    /// <summary>
    /// Static, so one parent is shared by all calls; the checks below recreate it if it is missing
    /// or has been destroyed, since a destroyed Unity object tests as false.
    /// </summary>
    static GameObject spawnedBuildingObject;
    /// <summary>
    /// Counts saved records for which no prefab matched; it is only ever incremented here.
    /// </summary>
    public static int failedSpawns;

    public static void TrySpawnFlockObject(FlockObjectSerialized serializedObject, FlockAIGrid flockAIGrid)
    {
        if (!spawnedBuildingObject)
        {
            spawnedBuildingObject = new GameObject("SpawnedBuildings");
        }
        foreach (FlockObjectScriptable option in TheFlockManager.instance.allFlockObjectsScriptables.flockObjectScriptables)
        {
            if (option.menuCategory == serializedObject.category)
            {
                foreach (ItemLevel level in option.itemLevels)
                {
                    GameObject prefab = level.flockObjectPrefab;
                    FlockObject flockObject = prefab.GetComponent<FlockObject>();
                    // This runs before the id comparison and writes to the record itself, so the
                    // remapped id 1 is also what UpdateBuildingData and SpawnBuilding receive
                    // below.
                    if (serializedObject.category == UpgradeManager.UpgradeUICategory.Housing && serializedObject.id == 0)//Housing
                    {
                        //Fix for oldSaves having an id of 0, when it should be 1.
                        serializedObject.id = 1;
                    }
                    // The first matching level wins; the return below stops the search, so later
                    // duplicates of the same id are never considered.
                    if (serializedObject.id == flockObject.id)
                    {
                        GameObject spawnedFlockObject = Instantiate(prefab, serializedObject.position, Quaternion.identity, spawnedBuildingObject.transform);
                        FlockObject spawnedFlockObjectScript = spawnedFlockObject.GetComponent<FlockObject>();
                        // A training centre ignores its saved position and is moved to the
                        // construction manager's fixed spawn point after instantiation.
                        if (spawnedFlockObjectScript is TrainingCentre)
                        {
                            spawnedFlockObject.transform.position = ConstructionManager.instance.trainingCenterSpawnPosition;
                        }

                        if (spawnedFlockObjectScript is FlockPath)
                        {
                            spawnedFlockObjectScript.rotation = serializedObject.rotation;
                            spawnedFlockObjectScript.mainGraphic.transform.localScale = serializedObject.scale;
                        }

                        SeedBox seedBox = spawnedFlockObjectScript as SeedBox;
                        if (seedBox != null)
                        {
                            seedBox.LoadSeeds(serializedObject.seeds);
                        }
                        FarmingPatchFlockObject farmingPatchFlockObject = spawnedFlockObjectScript as FarmingPatchFlockObject;
                        // The crop is restored only when exactly one seed entry was saved; zero or
                        // several entries leave the patch without a current crop.
                        if (farmingPatchFlockObject != null && serializedObject.seeds != null)
                        {
                            if (serializedObject.seeds.Count == 1)
                            {
                                farmingPatchFlockObject.LoadCurrentCrop(serializedObject.seeds[0].id);
                            }
                        }

                        // The saved level is clamped to at least 1, so a record saved with level 0
                        // loads as level 1.
                        spawnedFlockObjectScript.UpdateBuildingData(serializedObject.position, Mivoza.ExtensionMethods.Max(serializedObject.level, 1), serializedObject.id, flockAIGrid, false);
                        // The completed flag is the inverse of isUnderConstruction, and the time
                        // argument is the profile's current gameTime minus the saved
                        // timeSinceUsable.
                        spawnedFlockObjectScript.SpawnBuilding(serializedObject.buildTimeRemaining, !serializedObject.isUnderConstruction, false, serializedObject.housingDuckID, SaveData.profile.gameTime - serializedObject.timeSinceUsable, serializedObject.objectState, true, serializedObject.isWatered, serializedObject.cropGrowTimeRemaining, serializedObject.varianceOptions, serializedObject.isUnderConstruction);
                        return;
                    }
                }
            }
        }
        // Reached only when no scriptable in the category has a level whose prefab id equals the
        // saved id.
        failedSpawns++;
        Debug.Log(string.Format("Saved object not found. Id: {0} Category: {1}", serializedObject.id, serializedObject.category));
    }

    public static GameObject SpawnBuilding(GameObject flockObjectPrefab, Vector3Int position, Quaternion rotation, int level, int id, bool forced, bool shake, AIGrid sourceGridName, bool buildTimerActive = true, bool startBuilding = false, bool playSpawnSound = false)
    {
        if (!spawnedBuildingObject)
        {
            spawnedBuildingObject = new GameObject("SpawnedBuildings");
        }
        GameObject spawnedFlockObject = Instantiate(flockObjectPrefab, position, rotation, spawnedBuildingObject.transform);
        FlockObject spawnedFlockObjectScript = spawnedFlockObject.GetComponent<FlockObject>();

        spawnedFlockObjectScript.UpdateBuildingData(position, level, id, sourceGridName, false);
        // A fresh building gets zero remaining build time, housing duck id -1 and zero for the
        // saved times, unlike the loaded values passed in TrySpawnFlockObject.
        spawnedFlockObjectScript.SpawnBuilding(0, forced, shake, -1, 0, 0, buildTimerActive, false, 0, 0, startBuilding);
        return spawnedFlockObject;
    }

    public static GameObject CreateBuilding(GameObject flockObjectPrefab, Vector3Int position, Quaternion rotation, int level, int id, AIGrid newGrid)
    {
        if (spawnedBuildingObject == null)
        {
            spawnedBuildingObject = new GameObject("SpawnedBuildings");
        }
        GameObject spawnedFlockObject = Instantiate(flockObjectPrefab, position, rotation, spawnedBuildingObject.transform);
        // Passes true as the last UpdateBuildingData argument where both spawn methods pass false,
        // and never calls SpawnBuilding, so the caller decides what happens next.
        spawnedFlockObject.GetComponent<FlockObject>().UpdateBuildingData(position, level, id, newGrid, true);
        return spawnedFlockObject;
    }
}
