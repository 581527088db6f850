/*
 * Loads and clears Balancing Beginner levels stored as BalancingLevelScriptable assets. The static
 * handler clears a spawn object's children and then instantiates each stored piece under it. The
 * asset's own Suck and Load read and rebuild the pieces under the spawn object of the scene's
 * BalancingBeginner. Each BalancingObjectInfo resolves its prefab by piece type from
 * BalancingBeginner's piecePrefabs list.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using Mivoza;
using Unity.VisualScripting;

/// <summary>
/// MonoBehaviour wrapper for loading and clearing Balancing Beginner
/// levels.
/// </summary>
public class BalancingLevelHandler : MonoBehaviour
{
    /// <summary>
    /// For example ("Levels/", 2, 3, true) gives "Levels/Stage 2/Level 2.3.asset"; with
    /// useAssetPath false the extension is dropped.
    /// </summary>
    public static string GenerationFilePath(string scriptableObjectPath, int stageNumber, int levelNumber, bool useAssetPath) => $"{scriptableObjectPath}Stage {stageNumber}/Level {stageNumber}.{levelNumber}{ (useAssetPath ? ".asset" : "") }";


    public static List<GameObject> GlobalLevelLoad(GameObject levelSpawnObject, BalancingLevelScriptable level)
    {
        var gameObjectList = new List<GameObject>();

        if (level.IsUnityNull())
        {
            Debug.LogError("Level is empty, please select a level");
            return gameObjectList;
        }
        // A missing spawn object makes clearing fail, and loading then returns the empty list.
        if (!BalancingLevelHandler.GlobalClearLevel(levelSpawnObject))
            return gameObjectList;
        foreach (BalancingObjectInfo levelObject in level.levelObjects)
        {
            GameObject gameObject = UnityEngine.Object.Instantiate<GameObject>(levelObject.prefab, levelSpawnObject.transform);
            // Stored positions are world positions, and z is forced to 5.5 whatever was saved.
            gameObject.transform.position = levelObject.spawnPosition.WithZ(5.5f);
            gameObject.transform.rotation = levelObject.baseRotation;
            gameObject.transform.localScale = levelObject.baseScale;
            gameObjectList.Add(gameObject);
        }
        return gameObjectList;
    }

    public static bool GlobalClearLevel(GameObject levelSpawnObject)
    {
        if (levelSpawnObject.IsUnityNull())
        {
            Debug.LogError("Level spawn object is empty, please supply a game object");
            return false;
        }
        foreach (GameObject objectToDestroy in from x in levelSpawnObject.transform.GetChildren() select x.gameObject)
            BalancingLevelHandler.DestroyHelper(objectToDestroy);
        return true;
    }

    private static void DestroyHelper(GameObject objectToDestroy)
    {
        // Destroy is used in play mode and DestroyImmediate in the editor, where the deferred
        // Destroy cannot be used.
        if (Application.isPlaying)
        {
            UnityEngine.Object.Destroy(objectToDestroy);
        }
        else
        {
            UnityEngine.Object.DestroyImmediate(objectToDestroy);
        }
    }
}

[CreateAssetMenu(fileName = "LevelItems", menuName = "ScriptableObjects/BalancingBeginner/LevelItems")]
public class BalancingLevelScriptable : ScriptableObject
{
    public List<BalancingObjectInfo> levelObjects;
    public List<ShelfObjectInfo> shelfObjects;
    [Space(10f)]
    public int moveLimit;
    [HideInInspector]public int stageNumber;
    [HideInInspector] public int levelNumber;

    /// <summary>
    /// Rebuilds levelObjects from the current children of the scene's level spawn object. Clone
    /// suffixes and anything after the first space are stripped from names, so "SquareBlock
    /// (2)(Clone)" becomes "SquareBlock". A remaining name that is not a LevelPiece makes
    /// Enum.Parse throw after the list has already been cleared.
    /// </summary>
    public void Suck()
    {
        this.levelObjects.Clear();
        foreach (Transform child in UnityEngine.Object.FindAnyObjectByType<BalancingBeginner>().levelSpawnObject.transform.GetChildren())
        {
            Vector3 position = child.position;
            string str = child.gameObject.name.Replace("(Clone)", "");
            if (str.Contains(" "))
                str = str.Split(' ')[0];
            // FloorBlockEnd is stored with z 6 whatever its depth in the scene.
            if (str == "FloorBlockEnd")
                position.z = 6f;
            this.levelObjects.Add(new BalancingObjectInfo()
            {
                levelPiece = (BalancingBeginner.LevelPiece)Enum.Parse(typeof(BalancingBeginner.LevelPiece), str),
                spawnPosition = position,
                baseRotation = child.rotation,
                baseScale = child.transform.localScale
            });
        }
    }

    public void Load()
    {
        ClearStage();
        BalancingBeginner balancingBeginner = UnityEngine.Object.FindAnyObjectByType<BalancingBeginner>();
        // Names the spawn object after the level; for example stage 2, level 3 and moveLimit 5
        // give "2.3 (5 moves)".
        balancingBeginner.levelSpawnObject.name = stageNumber.ToString() + "." + levelNumber.ToString() + " (" + moveLimit.ToString() + " moves)";
        foreach (BalancingObjectInfo levelObject in this.levelObjects)
        {
            // First throws if piecePrefabs has no entry for the piece type.
            GameObject gameObject = UnityEngine.Object.Instantiate<GameObject>(balancingBeginner.piecePrefabs.First(p => p.levelPiece == levelObject.levelPiece).prefab, balancingBeginner.levelSpawnObject.transform, true);
            gameObject.transform.position = levelObject.spawnPosition;
            gameObject.transform.rotation = levelObject.baseRotation;
            gameObject.transform.localScale = levelObject.baseScale;
            // Pointy rocks placed above y 2.5 have their first grandchild deactivated.
            if (levelObject.levelPiece == BalancingBeginner.LevelPiece.PointyRock && gameObject.transform.position.y > 2.5f)
                gameObject.transform.GetChild(0).GetChild(0).gameObject.Deactivate();
            // Square blocks and tall pillars have their x and y scale passed through Round after
            // the stored scale is applied, and z is set to 1.
            if (levelObject.levelPiece == BalancingBeginner.LevelPiece.SquareBlock)
                gameObject.transform.localScale = new Vector3(gameObject.transform.localScale.x.Round(0.33333f), gameObject.transform.localScale.y.Round(0.33333f), 1f);
            if (levelObject.levelPiece == BalancingBeginner.LevelPiece.TallPillar)
                gameObject.transform.localScale = new Vector3(1f, gameObject.transform.localScale.y.Round(0.2f), 1f);
        }
    }

    public void ClearStage()
    {
        // Unlike GlobalClearLevel, this always uses DestroyImmediate, in play mode too.
        foreach (Transform child in UnityEngine.Object.FindAnyObjectByType<BalancingBeginner>().levelSpawnObject.transform.GetChildren())
            UnityEngine.Object.DestroyImmediate(child.gameObject);
    }

    /// <summary>
    /// Stage 2 level 3 gives 203, so ids stay distinct only while levelNumber is below 100.
    /// </summary>
    public int GetUniqueId() => stageNumber * 100 + levelNumber;
}

[Serializable]
public class BalancingObjectInfo
{
    public BalancingBeginner.LevelPiece levelPiece;
    public Vector3 spawnPosition = new Vector3(-20f, 0.0f, 6f);
    public Quaternion baseRotation;
    public Vector3 baseScale = new Vector3(1f, 1f, 1f);
    /// <summary>
    /// Looked up again on every read; throws if no prefab matches the piece type.
    /// </summary>
    public GameObject prefab => TrainingGame.GetInstance<BalancingBeginner>().piecePrefabs.First(p => p.levelPiece == this.levelPiece).prefab;
}

[Serializable]
public class ShelfObjectInfo
{
    public BalancingBeginner.LevelPiece levelPiece;
    public float rotation;
    public Vector3 scale;
}
