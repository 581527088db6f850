/*
 * Builds a terrain mesh along a curve and keeps its colliders in step with the curve. GenerateMesh
 * runs the base mesh build and then chooses the colliders. 2D curves can get a PolygonCollider2D
 * traced from the curve and closed underneath or above it; 3D curves never keep one. The
 * MeshCollider is rebuilt only when the curve's length has changed since the last build, and only
 * 3D curves get a new one.
 */
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using Mivoza;

[RequireComponent(typeof(MeshRenderer), typeof(MeshFilter))]
[ExecuteInEditMode]
public class TerrainAlongCurve : MeshAlongCurve
{
    public enum Collider2DType
    {
        None, Underneath, Above
    }

    /// <summary>
    /// Decides whether UpdateMeshCollider adds a MeshCollider: 2D curves get none.
    /// </summary>
    bool curveIs2D { get { return curve.type == Curve.Type.Curve2D; } }

    /// <summary>
    /// Forced to None in GenerateMesh whenever the curve is 3D, so a 2D collider only survives on
    /// 2D curves.
    /// </summary>
    public Collider2DType collider2DType;
    /// <summary>
    /// Vertical distance from the curve's lowest (or highest) sampled point to the edge that closes
    /// the polygon.
    /// </summary>
    [Range(0.1f, 5f)] public float collider2DMargin = 1f;
    [Range(-20, 20f)] public float collider2DOffset = 0f;

    public bool generatePoles;
    public GameObject polesPrefab;
    List<GameObject> poles;
    /// <summary>
    /// Curve length at the last MeshCollider rebuild; GenerateMesh compares against it to skip
    /// needless rebuilds.
    /// </summary>
    float oldLength;

    /// <summary>
    /// This function will be called when mesh needs to be generated.
    /// </summary>
    public override void GenerateMesh()
    {
        base.GenerateMesh();

        if (curve.type == Curve.Type.Curve3D)
        {
            this.collider2DType = Collider2DType.None;
        }

        if (this.collider2DType == Collider2DType.None)
        {
            // Play mode uses Destroy, while edit mode needs DestroyImmediate because Destroy
            // cannot be used outside play mode.
            if (GetComponent<PolygonCollider2D>())
            {
                if (Application.isPlaying)
                    Destroy(GetComponent<PolygonCollider2D>());
                else
                    DestroyImmediate(GetComponent<PolygonCollider2D>());
            }
        }
        else
        {
            GenerateCollider2D();
        }

        // Rebuilds only when the length differs, e.g. 12 to 12.5, so edits that keep the length
        // reuse the existing collider.
        if (curve.length != oldLength) { oldLength = curve.length; UpdateMeshCollider(); }
    }

    public void GenerateCollider2D()
    {
        if (!GetComponent<PolygonCollider2D>())
            gameObject.AddComponent<PolygonCollider2D>();

        PolygonCollider2D collider = this.GetComponent<PolygonCollider2D>();

        List<Vector2> points = new List<Vector2>();
        float i = 0;
        // Samples every sectionLength from 0 up to but not including the full length: with length
        // 10 and sectionLength 3 this gives points at 0, 3, 6 and 9, not at 10.
        while (i < curve.length)
        {
            points.Add(curve.EvaluateDistance(i) - transform.position);
            i += this.sectionLength;
        }

        if (this.collider2DType == Collider2DType.Underneath)
        {
            // go under
            float minY = points.Min(c => c.y) - this.collider2DMargin;
            // Two corners at the sampled x extremes close the polygon below the curve: if the
            // lowest point has y 2 and the margin is 1, the floor sits at y 1.
            points.Add(new Vector2(points.Max(c => c.x), minY));
            points.Add(new Vector2(points.Min(c => c.x), minY));
        }

        if (this.collider2DType == Collider2DType.Above)
        {
            // go over
            float maxY = points.Max(c => c.y) + this.collider2DMargin;
            points.Add(new Vector2(points.Max(c => c.x), maxY));
            points.Add(new Vector2(points.Min(c => c.x), maxY));
        }

        // The offset moves every point, corners included, so the whole shape shifts up or down
        // without changing its form.
        collider.points = points.Select(c => c + Vector2.up * this.collider2DOffset).ToArray();
    }

    void GeneratePoles()
    {
        if (!generatePoles) { return; }

        if (poles != null && poles.Count != 0)
        {
            poles.ForEach(DestroyImmediate);
            Debug.Log("Destroy");
        }

        poles = new List<GameObject>();
        foreach (BezierCurve bezier in curve.curveContainer.bezierCurves.SkipLast(1))
        {
            GameObject instance = Instantiate(polesPrefab, transform, false);
            instance.transform.position = transform.position + bezier.endPosition;
            instance.transform.rotation = bezier.EvaluateRotation(1f) * Quaternion.Euler(0, 90, 0);
            poles.Add(instance);
        }
    }

    public void UpdateMeshCollider()
    {
        // Each call of the lambda removes one MeshCollider if any is present, which clears stacked
        // ones before a fresh one is added.
        5.Times(() =>
        {
            if (GetComponent<MeshCollider>()) { DestroyImmediate(GetComponent<MeshCollider>()); }
        });

        if (curveIs2D) { return; }

        gameObject.AddComponent<MeshCollider>();
    }
}
