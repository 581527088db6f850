/*
 * Picks out, from a list of convex polygons, the ones that may touch a decal box, before exact
 * clipping is done elsewhere. A first pass marks two kinds of polygon and counts the rest: those
 * facing away from the decal normal (unless backside projection is on), and those whose first
 * three vertices all lie outside a sphere around the box centre. A second pass copies each
 * unmarked polygon into a new ConvexPolygon. These copies are backed by shared arrays with 64
 * slots per polygon. It then clears the mark on every input, so the list comes back unmarked.
 */
using System.Collections.Generic;
using UnityEngine;

namespace AirSticker.Runtime.Scripts.Core
{
    /// <summary>
    /// 粗测，找出<see cref="DecalBox3D"/>内部的凸多边形
    /// 这一步判定，是基于点的判定
    /// 后续再通过裁剪确定精确的凸多边形
    /// </summary>
    internal static class BroadPhaseConvexPolygonsDetection
    {
        /// <summary>
        /// 执行粗测
        /// </summary>
        /// <param name="centerPosInDecalBox">Decal盒子的中心位置，下面都基于这个位置的相对坐标系做判定的(在Unity下，Decal盒子的z轴是深度轴)</param>
        /// <param name="decalSpaceNormalWs">Decal的normal(世界空间下)，与被投影Mesh的normal夹角余弦值小于0时判定为背向，剔除该面</param>
        /// <param name="decalBoxWidth">Decal盒子的对象空间下的宽</param>
        /// <param name="decalBoxHeight">Decal盒子的对象空间下的高</param>
        /// <param name="decalBoxDepth">Decal盒子的深度，z轴，在世界空间下，与Decal的normal一致，与被投影物体的normal相反</param>
        /// <param name="convexPolygonInfos">待检测的凸多边形</param>
        /// <param name="projectionBackside">是否投影背面</param>
        /// <returns>可能与Decal盒子相交的凸多边形</returns>
        public static List<ConvexPolygonInfo> Execute(Vector3 centerPosInDecalBox, Vector3 decalSpaceNormalWs, float decalBoxWidth, float decalBoxHeight, float decalBoxDepth, List<ConvexPolygonInfo> convexPolygonInfos, bool projectionBackside)
        {
            #region 先计算包围DecalBox的球相对于decal盒子中心的半径

            // Half width and half height are compared first, and the larger is then compared with
            // the full depth, not with half of it.
            var maxValA = Mathf.Max(decalBoxWidth / 2f, decalBoxHeight / 2f);
            // The radius is the largest of these times 1.414, kept squared so it can be compared
            // with sqrMagnitude without a square root. For example, width 2, height 4 and depth 1
            // give maxValB 2, radius 2.828, squared about 8.0.
            var maxValB = Mathf.Max(maxValA, decalBoxDepth);
            
            // 乘以根号2，保证球足够大
            var squarParallelingEdgeLength = maxValB * 1.414f;
            
            // 计算平方，这样方便从dict中取距离做判定
            squarParallelingEdgeLength *= squarParallelingEdgeLength;

            #endregion

            #region 1. 第一轮，先判断背面，然后直接做球相交判定，得到在球内的多边形数量

            // Counts the polygons that survive the first pass, and this count sizes the result
            // list and the shared arrays.
            var intersectedPolyNum = 0;
            // Each surviving polygon gets this many slots in every shared array, and the same
            // number is passed as the capacity of each new ConvexPolygon.
            var tmpUniqueTriangleCount= 64; // 每个多边形预留的顶点数
            for (int i = 0; i < convexPolygonInfos.Count; i++)
            {
                var eachConvexPoly = convexPolygonInfos[i];
                // 先判定是否是背对着的面，背面直接剔除
                if (projectionBackside == false && Vector3.Dot(decalSpaceNormalWs, eachConvexPoly.ConvexPolygon.FaceNormal) < 0)
                {
                    // IsOutsideClipSpace serves as a scratch mark between the two loops, and the
                    // second loop skips polygons that carry it.
                    eachConvexPoly.IsOutsideClipSpace = true;
                    continue;
                }
                
                // 依次判断前三个顶点是否在球内
                var realVertNo = eachConvexPoly.ConvexPolygon.GetRealVertexNo(0);
                var vertPos = eachConvexPoly.ConvexPolygon.GetVertexPositionInWorldSpace(realVertNo); // 世界空间下
                // 转换到DecalBox空间下，看是否在球内
                vertPos -= centerPosInDecalBox;
                // Vertices 0, 1 and 2 are tested in order, stopping at the first one inside the
                // sphere. A polygon is dropped when all three are outside, even if a later vertex
                // or an edge reaches the box.
                if (vertPos.sqrMagnitude > squarParallelingEdgeLength)
                {
                    // 第一个vert不在球内，判断第2个vert
                    
                    realVertNo = eachConvexPoly.ConvexPolygon.GetRealVertexNo(1);
                    vertPos = eachConvexPoly.ConvexPolygon.GetVertexPositionInWorldSpace(realVertNo);
                    vertPos -= centerPosInDecalBox;
                    if (vertPos.sqrMagnitude > squarParallelingEdgeLength)
                    {    
                        realVertNo = eachConvexPoly.ConvexPolygon.GetRealVertexNo(2);
                        vertPos = eachConvexPoly.ConvexPolygon.GetVertexPositionInWorldSpace(realVertNo);
                        vertPos -= centerPosInDecalBox;
                        if (vertPos.sqrMagnitude > squarParallelingEdgeLength)
                        {
                            // 三个顶点都不在球内，跳过
                            eachConvexPoly.IsOutsideClipSpace = true;
                            continue;   
                        }
                    }
                }
                intersectedPolyNum++;
            }

            // 直接生成结果，不要再临时保存了
            var result = new List<ConvexPolygonInfo>(intersectedPolyNum);
            
            // 定义一个真实的空间，保存真正相交的那些多边形
            var realVertices = new Vector3[tmpUniqueTriangleCount * intersectedPolyNum];
            // For example, 3 survivors make each array 192 long, and survivor k owns indices 64k
            // to 64k+63 in every array.
            var realNormals = new Vector3[tmpUniqueTriangleCount * intersectedPolyNum];
            var realBoneWeights = new BoneWeight[tmpUniqueTriangleCount * intersectedPolyNum];
            var realLines = new Line[tmpUniqueTriangleCount * intersectedPolyNum];
            var realTangents = new Vector3[tmpUniqueTriangleCount * intersectedPolyNum];
            var realUVs = new Vector3[tmpUniqueTriangleCount * intersectedPolyNum];

            // Start index of the next polygon's slice, advanced by 64 after each polygon is added.
            var arrVertBaseIndex = 0;
            
            // build result
            for (int i = 0; i < convexPolygonInfos.Count; i++)
            {
                // Every input, kept or not, has its mark cleared at the end of this iteration, so
                // a later call starts from unmarked polygons.
                var eachConvexPoly = convexPolygonInfos[i];
                // Depends on the marks set by the first pass, so both loops must walk the same
                // list unchanged.
                if (!eachConvexPoly.IsOutsideClipSpace)
                {
                    // The copied flag is always false here, because only unmarked polygons reach
                    // this branch.
                    result.Add(new ConvexPolygonInfo()
                    {
                        // 相当于从64个里面切出来一部分
                        // 贴花走的这里，因为会被切割
                        ConvexPolygon = new ConvexPolygon(eachConvexPoly.ConvexPolygon, realVertices, 
                            realNormals, realBoneWeights, 
                            realLines, realTangents, realUVs, 
                            arrVertBaseIndex, tmpUniqueTriangleCount),
                        
                        IsOutsideClipSpace = eachConvexPoly.IsOutsideClipSpace,
                    });
                    
                    // 递增
                    arrVertBaseIndex += tmpUniqueTriangleCount;
                }

                // restore to normal
                eachConvexPoly.IsOutsideClipSpace = false;
            }

            #endregion

            return result;
        }
    }
}
