using System.Collections.Generic;
using UnityEngine;
using Mivoza;

namespace SwimmingBeginnerTraining {
/// <summary>
/// Keeps at most two tiles alive. Each new tile is placed at the front tile's end connector, and
/// the one behind is destroyed.
/// </summary>
public class EnviromentBuilder : MonoBehaviour {
	public GameObject[] tilePrefabs;
	GameObject frontTile;
	GameObject lastTile;
	List<GameObject> spawnedTiles;
	GameObject spawnedTilesParent;
	void Awake() {
		spawnedTiles = new List<GameObject>();
	}

    // Start is called before the first frame update
    void Start() {
		spawnedTilesParent = new GameObject("Spawned Tiles");
		spawnedTilesParent.transform.SetPosX(-1.2f);
		CreateStarterBlock();
	}

	void CreateStarterBlock() {
		var newTile = Instantiate(tilePrefabs.Random(), spawnedTilesParent.transform, false);
		newTile.transform.localPosition = new Vector3(0, 0, -10f);
		newTile.transform.parent = spawnedTilesParent.transform;
		spawnedTiles.Add(newTile);
		// if last tile means we were spawning the first tile then dont destroy last tile cause there isnt one
		lastTile = null;
		frontTile = newTile;
	}

    // Update is called once per frame
    void Update() {
        // A new tile spawns once the camera is more than 30 units past the front tile's origin,
        // along z.
        if (frontTile && CameraFinder.main.transform.position.z - frontTile.transform.position.z > 30f) {
			AreaEntered();
		}
    }

	public void AreaEntered() {
		// lastTile is null only after the starter block has been placed.
		if (lastTile) {
			spawnedTiles.Remove(lastTile);
			Destroy(lastTile);
		}
		// makes and spawns the new tile at the end fo the front tile
		var newTile = Instantiate(tilePrefabs.Random(), frontTile.GetComponent<SwimmingTile>().endConnector.transform.position, Quaternion.identity, spawnedTilesParent.transform);
		spawnedTiles.Add(newTile);
		// The old front tile becomes the one destroyed on the next spawn. Destroying the front
		// tile right away would remove the tile the camera is still over.
		lastTile = frontTile;
		frontTile = newTile;
	}
}
}
