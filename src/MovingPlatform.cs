/*
 * Keeps the duck attached to, and standing on, a path-following platform. Each physics step it
 * parents the duck to the platform when the duck enters its renderer bounds. It releases the duck
 * only when it leaves over static ground, and otherwise pins it inside. When the duck is not
 * riding but is close to a tile of this platform's own path, it is clamped into the nearest static
 * tile or the platform.
 */
using UnityEngine;
using ClimbingPro;
using static Mivoza.CameraFinder;
using static ClimbingPro.ObstacleSpawner;
using static ClimbingPro.DuckControl;
using static Mivoza.ExtensionMethods;
using static Mivoza.CollisionHelper;
using System.Linq;
using JetBrains.Annotations;
using Sirenix.Utilities;

    public class MovingPlatform : PathFollow
    {
        private bool duckIsOnPlatform;
        
        public override void FixedUpdate()
        {
            var duckController = DuckControl.instance;
            
            base.FixedUpdate();
            
            // Parenting while keeping the world position carries the duck along with the
            // platform's movement.
            if (!duckIsOnPlatform && DuckIsInBounds(GetComponent<Renderer>().bounds, 0f))
            {
                duckController.rigidbody.transform.SetParent(transform, true);

                duckIsOnPlatform = true;
            }
            
            bool duckIsOnAnyStaticPlatform = DuckOnAnyStaticPlatform();
            
            // Leaving is judged against bounds shrunk by 1 unit, 0.5 per side. Over a gap the duck
            // is clamped back inside those bounds instead of being released.
            if (duckIsOnPlatform && !DuckIsInBounds(GetComponent<Renderer>().bounds, -1f))
            {
                if (duckIsOnAnyStaticPlatform)
                {
                    duckController.rigidbody.transform.SetParent(null, true);
                    duckIsOnPlatform = false;
                }
                else duckController.rigidbody.transform.position = GetBoundsWithMargin(GetComponent<Renderer>().bounds, -1f).ClosestPoint(duckController.rigidbody.transform.position);
            }

            // A riding duck skips the hole checks.
            if (duckIsOnPlatform) return;
            
            bool duckIsNearHole = IsDuckNearHole(out Vector2 direction);
            bool duckIsNearMovingPlatform = IsDuckNearMovingPlatform();

            // Near a hole of this path but away from the platform, the duck is clamped into the
            // nearest static tile's box if it stands on one, and into the platform otherwise.
            if (duckIsNearHole && !duckIsNearMovingPlatform)
            {
                if (duckIsOnAnyStaticPlatform)
                {
                    var platform = ClosestObstacle(new[] {ExtraTileData.MovingPath, ExtraTileData.Moving, ExtraTileData.Empty});
                        
                    var bounds = CreateBounds(platform.gameObject.transform.position);
                        
                    // The extras are passed swapped. For direction (1,0) a 2.5 tile box becomes
                    // 1.5 wide and 2.5 tall, and for (0,1) it becomes 2.5 wide and 1.5 tall.
                    duckController.rigidbody.transform.position = GetBoundsWithMargin(bounds, -1, direction.y, direction.x).ClosestPoint(duckController.rigidbody.transform.position);
                }
                else duckController.rigidbody.transform.position = GetBoundsWithMargin(GetComponent<Renderer>().bounds, -1).ClosestPoint(duckController.rigidbody.transform.position);
            }
            else if (duckIsNearHole && !duckIsOnAnyStaticPlatform)
            {
                // Near both the hole and the platform, with no static ground under it, the duck is
                // clamped into the platform.
                duckController.rigidbody.transform.position = GetBoundsWithMargin(GetComponent<Renderer>().bounds, -1).ClosestPoint(duckController.rigidbody.transform.position);
            }
        }

        Obstacle ClosestObstacle([CanBeNull] ExtraTileData[] skipData = null)
        {
            // Sorted by squared distance to each tile's centre, 1.25 above its pivot, as in
            // CreateBounds.
            var allCloseObstacles = ObstacleSpawner.instance.spawnedObstacles.OrderBy(obstacle => (DuckControl.instance.rigidbody.transform.position - (obstacle.gameObject.transform.position + Vector3.up * 1.25f)).sqrMagnitude).ToList();

            if (skipData == null) return allCloseObstacles.FirstOrDefault();

            else
            {
                foreach (var obstacle in allCloseObstacles)
                {
                    // Returns the nearest obstacle for which EnumMatches against skipData is
                    // false, or null if there is none.
                    if (!EnumMatches(obstacle.tileType, skipData, out _)) return obstacle;
                }
                return null;
            }
        }
        
        bool IsDuckNearHole(out Vector2 direction)
        {
            direction = default;
            foreach (var obstacle in ObstacleSpawner.instance.spawnedObstacles)
            {
                if (EnumMatches(obstacle.tileType, new[] {ExtraTileData.MovingPath, ExtraTileData.Moving}, out _))
                {
                    var column = obstacle.gameObject.GetComponentInChildren<ClimbingPro.Tile>();
                    // Only moving tiles whose path starts at this platform's parent count as holes
                    // for this platform.
                    if (column && column.startPath != null && column.startPath.gameObject == transform.parent.gameObject)
                    {
                        if (DuckIsInBounds(CreateBounds(obstacle.gameObject.transform.position), 1f))
                        {
                            direction = (obstacle.gameObject.transform.position + new Vector3(0f, 1.25f, 0f) - DuckControl.instance.rigidbody.position).normalized;
                            
                            // Reduced to the dominant axis as (1,0) or (0,1), with the sign
                            // dropped, so (-0.8, 0.6) becomes (1,0).
                            if (direction.x.Abs() > direction.y.Abs()) { direction.x = 1; direction.y = 0; }
                            else { direction.x = 0; direction.y = 1; }
                            
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// A 2.5 unit square tile box whose bottom edge sits at the pivot.
        /// </summary>
        public Bounds CreateBounds(Vector3 pivot) => new Bounds(pivot + Vector3.up * 1.25f, new Vector3(2.5f, 2.5f, 99));
        
        bool IsDuckNearMovingPlatform()
        {
            if (DuckIsInBounds(GetComponent<Renderer>().bounds, 1f))
            {
                return true;
            }

            return false;
        }

        bool DuckOnAnyStaticPlatform()
        {
            foreach (var obstacle in ObstacleSpawner.instance.spawnedObstacles)
            {
                // Empty and moving tiles are skipped, and any other tile within its box plus 1
                // unit counts as static ground.
                if (obstacle.tileType == TileType.Empty) continue;
                
                if (!EnumMatches(obstacle.tileType, new[] {ExtraTileData.MovingPath, ExtraTileData.Moving}, out _))
                {
                    if (DuckIsInBounds(CreateBounds(obstacle.gameObject.transform.position), 1f))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        Bounds GetBoundsWithMargin(Bounds bounds, float margin, float xMarginExtra = 0f, float yMarginExtra = 0f)
        {
            // Margins add to the full size, so a margin of 1 widens each side by 0.5. Depth is
            // fixed at 99, so Contains effectively ignores z.
            bounds.size = new Vector3(bounds.size.x + margin + xMarginExtra, bounds.size.y + margin + yMarginExtra, 99);
             
            return bounds;
        }

        bool DuckIsInBounds(Bounds bounds, float margin) => GetBoundsWithMargin(bounds, margin, 0, 0).Contains(DuckControl.instance.rigidbody.position);
    }
