/*
 * Builds a 5×5 floor whose tiles exist only where Perlin noise allows, and on each ShiftTiles call
 * slides some tiles one cell into an empty neighbour. SpawnTiles must run first, because it fills
 * the grid positions and tiles and stores the movement curve. A shift snapshots occupancy into
 * previousGrid, plans moves cell by cell through CalculateNewPosition and the two Move helpers,
 * then animates every moved tile over one second and resets the Tile records.
 */
using UnityEngine;
using Mivoza;
using Quaternion = UnityEngine.Quaternion;
using Vector3 = UnityEngine.Vector3;

public class ShiftingFloorManager : MonoBehaviour
{
    public GameObject tilePrefab;

    public GameObject spawnedObjects;

    private AnimationCurve moveFloorAnimation;

    private const float tileSize = 1.6f;

    private const int gridSize = 5;

    private Vector3[][] gridPositions;

    private Tile[][] tiles;

    private bool[][] previousGrid;

    private void Awake()
    {
        // The five rows are written out by hand, so they must change along with gridSize.
        gridPositions = new Vector3[][] { new Vector3[gridSize], new Vector3[gridSize], new Vector3[gridSize], new Vector3[gridSize], new Vector3[gridSize] };
        tiles = new Tile[][] { new Tile[gridSize], new Tile[gridSize], new Tile[gridSize], new Tile[gridSize], new Tile[gridSize] };
        previousGrid = new bool[][] { new bool[gridSize], new bool[gridSize], new bool[gridSize], new bool[gridSize], new bool[gridSize] };
        for (var i = 0; i < gridSize; ++i)
        for (var j = 0; j < gridSize; ++j)
            previousGrid[j][i] = false;
    }

    public void SpawnTiles(float seed, float scale, AnimationCurve inFloorShiftCurve)
    {
        Vector3 spawnPosition = transform.position;
        spawnPosition = spawnPosition + new Vector3(0, -.8f, 0);
        moveFloorAnimation = inFloorShiftCurve;
        // Pulls the grid back by 1.6 × 5 × 0.425 = 3.4 units on X; the next line pulls it back by
        // 0.368 on Z.
        spawnPosition = spawnPosition - new Vector3(tileSize, 0, 0) * gridSize * .425f;
        spawnPosition = spawnPosition - new Vector3(0, 0, tileSize) * .23f;

        for (var z = 0; z < gridSize; z++)
        for (var x = 0; x < gridSize; x++)
        {
            Vector3 newPosition = new Vector3(spawnPosition.x + tileSize * x, spawnPosition.y, spawnPosition.z + z * tileSize);
            // Tiles spawn only where the noise exceeds 0.5, and the same seed and scale always
            // give the same layout.
            var shouldSpawn = Mathf.PerlinNoise((x + seed) * scale, (z + seed) * scale) > .5f;

            gridPositions[x][z] = newPosition;

            if (shouldSpawn)
            {
                var spawnedTile = Instantiate(tilePrefab, newPosition, Quaternion.identity, spawnedObjects.transform);
                // Gives the first child a random quarter-turn about Y.
                spawnedTile.transform.GetChild(0).localEulerAngles =
                    Vector3.up * new[] { 0, 90, 180, 270 }.Random();
                //Register with the manager.
                tiles[x][z] = new Tile(spawnedTile);
            }
            else
            {
                //Register as Empty.
                tiles[x][z] = null;
            }
        }
    }

    public void ShiftTiles()
    {
        // The snapshot is taken before any move, so a cell freed during this pass can't be filled
        // in the same pass.
        for (var z = 0; z < gridSize; z++)
        for (var x = 0; x < gridSize; x++)
            previousGrid[x][z] = tiles[x][z] != null;

        for (var z = 0; z < gridSize; z++)
        for (var x = 0; x < gridSize; x++)
            CalculateNewPosition(x, z);

        Co.AnimateFixed(1, f =>
        {
            foreach (var row in tiles)
            foreach (var tile in row)
                if (tile != null && tile.HasMoved())
                {
                    var meshPart = tile.GetTile().transform;
                    meshPart.position = f.Lerp(tile.GetPositions().Item1, tile.GetPositions().Item2);
                }
        }, moveFloorAnimation).Then(() => Tile.ResetAll(tiles));
    }

    private void CalculateNewPosition(int x, int y)
    {
        // Empty cells and tiles whose HasMoved is already true are skipped.
        if (tiles[x][y] == null || tiles[x][y].HasMoved())
            return;

        var right = RandomExtended.RandomBool();
        var forward = RandomExtended.RandomBool();
        var horizontal = RandomExtended.RandomBool();

        // A coin flip picks which axis is tried first; the vertical path gets forward for both of
        // its direction flags.
        if (right)
            MoveHorizontal(x, y, horizontal, forward);
        else
            MoveVertical(x, y, forward, forward, false);
    }

    private bool IsValidSquare(int x, int y)
    {
        if ((x < gridSize && x >= 0) && (y < gridSize && y >= 0))
        {
            // A target counts only if it is inside the grid and was empty in the pre-shift
            // snapshot; callers also require it to be null now.
            return !previousGrid[x][y];
        }

        return false;
    }


    private void MoveHorizontal(int x, int y, bool moveRight, bool moveForward, bool moveHorizontal = true)
    {
        //First check right..
        var direction = moveRight ? 1 : -1;
        var newX = x + direction;
        if (IsValidSquare(newX, y) && tiles[newX][y] == null)
        {
            Tile.MoveTile(tiles, x, y, newX, y, gridPositions);
            return;
        }

        //Check the opposite..
        direction = moveRight ? -1 : 1;
        newX = x + direction;
        if (IsValidSquare(newX, y) && tiles[newX][y] == null)
        {
            Tile.MoveTile(tiles, x, y, newX, y, gridPositions);
            return;
        }

        //Check if vertical is allowed.
        if (moveHorizontal)
            MoveVertical(x, y, moveRight, moveForward, true);
    }

    private void MoveVertical(int x, int y, bool moveRight, bool moveForward, bool moveHorizontal = true)
    {
        //First check forward..
        var direction = moveForward ? 1 : -1;
        var newY = y + direction;
        if (IsValidSquare(x, newY) && tiles[x][newY] == null)
        {
            Tile.MoveTile(tiles, x, y, x, newY, gridPositions);
            return;
        }

        //Check the opposite..
        direction = moveForward ? -1 : 1;
        newY = y + direction;
        if (IsValidSquare(x, newY) && tiles[x][newY] == null)
        {
            Tile.MoveTile(tiles, x, y, x, newY, gridPositions);
            return;
        }

        //Check if horizontal is allowed.
        if (!moveHorizontal)
            MoveHorizontal(x, y, moveRight, moveForward, false);
    }
}
