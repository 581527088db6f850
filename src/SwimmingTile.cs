/*
 * Tile component holding a reference to the object that marks where the tile ends.
 */
using UnityEngine;

public class SwimmingTile : MonoBehaviour
{
    public GameObject endConnector;
}
