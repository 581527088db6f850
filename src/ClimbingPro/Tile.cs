/*
 * Stores the obstacles assigned to a tile's four sides and its start path.
 */
using UnityEngine;
using static ClimbingPro.ObstacleSpawner;

namespace ClimbingPro
{
    public class Tile : MonoBehaviour
    {
        public Obstacle left;
        public Obstacle up;
        public Obstacle right;
        public Obstacle down;
        public Obstacle startPath;
    }
}
