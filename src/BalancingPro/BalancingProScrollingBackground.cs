/*
 * Keeps background tiles ahead of the duck. Each time the duck has moved 80 units in x since the
 * last spawn, the oldest tile is destroyed and a new one is placed 80 units right of the newest,
 * so the tile count stays the same. tiles is the startTiles list itself, so that list changes at
 * run time.
 */
using System.Collections.Generic;
using UnityEngine;

namespace BalancingPro
{
    public class BalancingProScrollingBackground : MonoBehaviour
    {
        public GameObject backgroundTile;
        public List<GameObject> startTiles;

        private float duckStartX;
        private float duckXAtLastTileSpawn;
        private List<GameObject> tiles;
        private int newTilesSpawned;

        private void Start()
        {
            duckStartX = BalancingProDuck.instance.duckRb.position.x;
            duckXAtLastTileSpawn = duckStartX;

            tiles = startTiles;
        }

        private void Update()
        {
            if(BalancingProDuck.instance.duckRb.position.x - duckXAtLastTileSpawn >= 80)
            {
                // Resets to the duck's actual x, so any overshoot past 80 is not carried into the
                // next spawn.
                duckXAtLastTileSpawn = BalancingProDuck.instance.duckRb.position.x;

                GameObject oldTileObject = tiles[0];
                tiles.RemoveAt(0);
                Destroy(oldTileObject);

                GameObject tileObject = Instantiate(backgroundTile, transform);
                tileObject.transform.position = tiles[tiles.Count - 1].transform.position + Vector3.right * 80;

                tiles.Add(tileObject);
            }
        }
    }
}
