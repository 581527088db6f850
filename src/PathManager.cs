/*
 * Places path pieces on a grid by clicking terrain: a left click casts a ray from the main camera,
 * and if the hit Terrain object's grid cell is empty, the cell is marked and gets a path prefab.
 * The grid is static and stays zero-sized until Awake replaces it.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;


public class PathManager : MonoBehaviour
{
    public static PathManager instance;
    [SerializeField] Vector2 gridSize = new Vector2(9, 4);
    [Serializable]
    public class GameObjectList
    {
        public GameObject[] pathVarient;
    }
    public static int[,] pathGrid = new int[0,0];
    public GameObjectList[] paths;
    private int pathType = 2;

    private void Awake()
    {
        instance = this;
        // The default 9 by 4 size gives 36 cells, and any fractional size is truncated.
        pathGrid = new int[(int)gridSize.x, (int)gridSize.y];
        Debug.Log(pathGrid);
    }
    private void Update()
    {
        ClickBlock();
    }
    private void ClickBlock()
    {
        if (GameInputManager.GetKeyDown(GameInputManager.Control.LeftMouse))
        {
            Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
            RaycastHit hit;
            if (Physics.Raycast(ray, out hit, 100))
            {
                Transform objectHit = hit.transform;
                if (objectHit != null)
                {
                    CurrentClickedGameObject(objectHit.gameObject);
                }
            }
        }
    }
    public void CurrentClickedGameObject(GameObject gameObject)
    {
        if (gameObject.tag == "Terrain")
        {
            // Grid coordinates come from TempPathPosInput, truncated to int, and the piece spawns
            // half a unit above the block.
            PlacePath((int)gameObject.GetComponent<TempPathPosInput>().pos.x, (int)gameObject.GetComponent<TempPathPosInput>().pos.y, pathType,
                   gameObject.transform.position + new Vector3(0, 0.5f, 0));
        }

    }
    public void PlacePath(int x, int y, int pathtype , Vector3 pos)
    {
        if (pathGrid[x, y] == 0 && pathGrid[x,y] != 1)
        {
            // The cell stores the type times ten, so the default type 2 is stored as 20, and
            // coordinates outside the grid throw IndexOutOfRangeException.
            pathGrid[x, y] = pathtype * 10;
            Debug.Log(pathGrid[x, y] + "spawned location");
            Instantiate(paths[0].pathVarient[0], pos , Quaternion.identity);
        }
    }
    public void CheckCorner(GameObject obj1, GameObject obj2, GameObject obj3)
    {
        // Puts the first list's second variant at obj1's position, then destroys all three
        // objects.
        Instantiate(paths[0].pathVarient[1], obj1.transform.position, Quaternion.identity);
        Destroy(obj1);
        Destroy(obj2);
        Destroy(obj3);
    }
    public void GeneratePath()
    {
        
    }

    private void BlockedZones()
    {

    }

    public void CheckPath()
    {
    }

}
