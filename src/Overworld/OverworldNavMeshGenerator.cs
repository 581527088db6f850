/*
 * Adapts the scene's navigation mesh to whether the main duck can swim. At Start, NavMeshModifiers
 * on layer 4 objects are left unoverridden (area 0) when the swimming level is above 0, or
 * overridden to area 1 when it is 0. RebuildNavMesh refreshes the override flag and rebuilds the
 * surface's data from every enabled, non-trigger mesh, sphere, capsule or box collider in the
 * scene.
 */
using System.Collections.Generic;
using System.Linq;
using Unity.AI.Navigation;
using UnityEngine;
using UnityEngine.AI;

using Sirenix.Utilities;

namespace Overworld
{
    public class OverworldNavMeshGenerator : MonoBehaviour
    {
        public NavMeshSurface surface;

        /// <summary>
        /// RebuildNavMesh updates this data in place and reuses its sourceBounds as the build
        /// bounds.
        /// </summary>
        NavMeshData surfaceData { get => surface.navMeshData; }

        private void Start()
        {
            bool canSwim = SaveData.profile.mainDuck.stats.GetLevel(Duck.Skill.Swimming) > 0;
            FindObjectsOfType<NavMeshModifier>()
                .Where(mod => mod.gameObject.layer == 4)
                .ForEach(mod => {
                    // With the override off, GetNavMeshBuildSources gives these colliders area 0.
                    // With it on, they get the modifier's area, set to 1 here.
                    mod.overrideArea = !canSwim;
                    mod.area = canSwim ? 0 : 1;
                });
        }
        public void RebuildNavMesh()
        {
            FindObjectsOfType<NavMeshModifier>()
                .Where(mod => mod.gameObject.layer == 4)
                .ForEach(mod => {
                   // Only the override flag is refreshed here; area keeps whatever Start assigned.
                   mod.overrideArea = SaveData.profile.mainDuck.stats.GetLevel(Duck.Skill.Swimming) == 0;
                });

            // Builds with the settings of agent type index 0 inside the existing bounds, then
            // updates the first entry in NavMeshSurface.activeSurfaces with the result.
            NavMeshBuilder.UpdateNavMeshData(surfaceData, NavMesh.GetSettingsByIndex(0), GetNavMeshBuildSources(), surfaceData.sourceBounds);
            NavMeshSurface.activeSurfaces[0].UpdateNavMesh(surfaceData);
        }
        /// <summary>
        /// Turns each qualifying collider into one build source. A MeshFilter on the same object
        /// takes priority, so a box collider with a mesh contributes the mesh. Otherwise the
        /// collider's shape is used: a sphere of radius 0.5 becomes size (1,1,1), and a capsule of
        /// radius 0.5 and height 2 becomes (1,2,1). The object's localToWorldMatrix supplies
        /// placement and scale. A modifier's area applies only when its override is on; otherwise
        /// the area is 0.
        /// </summary>
        private List<NavMeshBuildSource> GetNavMeshBuildSources()
        {
            return FindObjectsOfType<Collider>()
                .Where(coll => !coll.isTrigger && coll.enabled)
                .Where(coll => coll.GetComponent<MeshFilter>() != null || coll is SphereCollider || coll is CapsuleCollider || coll is BoxCollider)
                .Select(coll =>
                {
                    NavMeshModifier mod = coll.gameObject.GetComponent<NavMeshModifier>();
                    return coll.GetComponent<MeshFilter>() != null
                        ? new NavMeshBuildSource
                        {
                            shape = NavMeshBuildSourceShape.Mesh,
                            sourceObject = coll.GetComponent<MeshFilter>().sharedMesh,
                            transform = coll.transform.localToWorldMatrix,
                            area = mod && mod.overrideArea ? mod.area : 0,
                        }
                    : coll is SphereCollider sphere
                        ? new NavMeshBuildSource
                        {
                            shape = NavMeshBuildSourceShape.Sphere,
                            size = Vector3.one * sphere.radius * 2,
                            transform = sphere.transform.localToWorldMatrix,
                            area = mod && mod.overrideArea ? mod.area : 0,
                        }
                    : coll is CapsuleCollider capsule
                        ? new NavMeshBuildSource
                        {
                            shape = NavMeshBuildSourceShape.Capsule,
                            size = new Vector3(capsule.radius * 2, capsule.height, capsule.radius * 2),
                            transform = capsule.transform.localToWorldMatrix,
                            area = mod && mod.overrideArea ? mod.area : 0,
                        }
                    : new NavMeshBuildSource
                    {
                        shape = NavMeshBuildSourceShape.Box,
                        size = (coll as BoxCollider).size,
                        transform = coll.transform.localToWorldMatrix,
                        area = mod && mod.overrideArea ? mod.area : 0,
                    };
                })
                .ToList();
        }
    }
}
