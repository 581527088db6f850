// Stand-in for the AirSticker decal projector's core types (plain: no decal is projected).
using System;
using System.Collections.Generic;
using UnityEngine;

namespace AirSticker.Runtime.Scripts.Core
{
    public partial class Line { }

    public partial class ConvexPolygon
    {
        public ConvexPolygon(ConvexPolygon source, Vector3[] positions, Vector3[] normals, BoneWeight[] boneWeights, Line[] lines, Vector3[] tangents, Vector3[] uvs, int startOffset, int maxVertices)
        {
            FaceNormal = source.FaceNormal;
        }

        public Vector3 FaceNormal { get; }
        public int GetRealVertexNo(int localVertexNo) => localVertexNo;
        /// <summary>
        /// This stub gives the zero vector for every vertex, where AirSticker returns that vertex's
        /// position in world space.
        /// </summary>
        public Vector3 GetVertexPositionInWorldSpace(int vertexNo) => default;
    }

    public partial class ConvexPolygonInfo
    {
        public ConvexPolygon ConvexPolygon { get; set; }
        public bool IsOutsideClipSpace { get; set; }
    }

    public partial class DecalMesh
    {
        public void Clear() { }
    }

    public partial class AirStickerProjector : MonoBehaviour
    {
        public List<DecalMesh> DecalMeshes { get; } = new List<DecalMesh>();
        /// <summary>
        /// Launch never calls onFinishedLaunch in this stub, unlike AirSticker, which calls it once
        /// the decal is built.
        /// </summary>
        public void Launch(Action onFinishedLaunch) { }
    }
}
