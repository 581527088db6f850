/*
 * Builds a strip mesh by laying copies of source meshes, picked at random, along a curve, with
 * each copy forming one ring of vertices spaced sectionLength apart. GenerateMesh seeds the
 * generator and writes a first ring at the curve start. It then adds one ring per section and
 * joins each ring to the previous one with quads through AddQuad. It can optionally add a closing
 * ring copied from the first. GetModifiedPosition places every source vertex, and the finished
 * mesh replaces the MeshFilter's shared mesh.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Mivoza;

[RequireComponent(typeof(MeshRenderer), typeof(MeshFilter))]
[ExecuteInEditMode]
public class MeshAlongCurve : MonoBehaviour
{
	/// <summary>
	/// Ring offsets in the triangle list use the vertex count of the first entry for every section,
	/// whichever mesh was picked.
	/// </summary>
	public Mesh[] meshOptions;
	public Curve curve;
	/// <summary>
	/// Distance along the curve between rings; a curve of length 2 with 0.1 gives 20 sections after
	/// the first ring.
	/// </summary>
	public float sectionLength = 0.1f;
	public float scale = 0.25f;
	public float uvScale = 1;
	public float uvWidth = 1;
	public float offsetZ;
	public float offsetY;
	public float uvHorizontalOffset = 0;
	/// <summary>
	/// Seed for the mesh picks; GenerateMesh reseeds with it each call, so the same seed repeats
	/// the same sequence of choices.
	/// </summary>
	[Range(0, 9999)] public int randomSeed;
	/// <summary>
	/// Each entry is an open distance range from x to y; a section whose start distance lies
	/// strictly inside one keeps its vertices but gets no triangles.
	/// </summary>
	public List<Vector2> gaps;
	public bool generateOnUpdate = true;
	public bool flipDirection;
	public bool loop;

	public bool forceMeshToEndOfCurve;

	System.Random random;

	bool shortSectionLength => sectionLength < 2;

	void Start()
	{
		if (Application.isPlaying)
			GenerateMesh();
	}

	Mesh RandomMesh() => meshOptions[random.Next(0, meshOptions.Length)];
	
	
	/// <summary>
	/// Rotates and scales the source vertex, then moves it to the curve point; subtracting
	/// offsetPosition, which includes transform.position, measures the result from this object.
	/// </summary>
	Vector3 GetModifiedPosition(Vector3 meshVertexPosition, Vector3 curvePosition, Quaternion rotation, Vector3 offsetPosition)
	{
		// Mirrors the vertex in Y; AddQuad reverses winding under the same flag.
		if (flipDirection)
			meshVertexPosition.y *= -1;
		return rotation * meshVertexPosition * scale + curvePosition - offsetPosition;
	}

	public virtual void GenerateMesh()
	{
		if (meshOptions.Length == 0)
		{
			print("MeshAlongCurve - Please add mesh options!");
			if (!curve)
				curve = GetComponent<Curve>();
			return;
		}

		random = new System.Random(randomSeed);

		// Number of rings added after the first, e.g. length 1.05 and sectionLength 0.1 give 10.
		var sectionsRequired = (curve.length / sectionLength).FloorToInt(1);

		var verticesRequired = meshOptions[0].vertexCount;

		var mesh = new Mesh();

		var vertices = new List<Vector3>(sectionsRequired * verticesRequired);
		var uvs = new List<Vector2>(sectionsRequired * verticesRequired);
		var triangles = new List<int>(sectionsRequired * verticesRequired * 2);

		// With forceMeshToEndOfCurve both the first and the last ring use the first mesh option.
		var mesh0 = RandomMesh();

		if (forceMeshToEndOfCurve)
			mesh0 = meshOptions[0];

		Vector3 curvePosition = curve.EvaluateDistance(0);
		var offsetPosition = transform.position + (Vector3.forward * offsetZ) + (Vector3.up * offsetY);

		// The first ring takes its rotation from the start of the first bezier segment instead of
		// from a distance lookup.
		vertices.AddRange(mesh0.vertices.Select(v => GetModifiedPosition(v, curvePosition, curve.curveContainer.bezierCurves[0].startRotation, offsetPosition)));

		var minX = mesh0.vertices.Min(v => v.x);
		var maxX = mesh0.vertices.Max(v => v.x);
		// First-ring UVs have V of 0 and U in 0 to 1 across the mesh's X range, without uvWidth or
		// uvHorizontalOffset.
		uvs.AddRange(mesh0.vertices.Select(v => new Vector2(v.x.InverseLerp(minX, maxX), 0)));

		for (var s = 0; s < sectionsRequired; s++)
		{
			mesh0 = RandomMesh();

			if (forceMeshToEndOfCurve && s == sectionsRequired - 1)
				mesh0 = meshOptions[0];

			// Ring s+1 sits at distance (s+1)*sectionLength, while its rotation is sampled at
			// s*sectionLength.
			var sectionLocation = sectionLength * (s + 1);
			var rotation = curve.EvaluateRotationAtDistance(s * sectionLength);
			Vector3 evaluateDistance = curve.EvaluateDistance(sectionLocation);

			// The last forced ring is moved to curve parameter 1 so the strip reaches the curve's
			// end even when the length is not a whole number of sections.
			if (forceMeshToEndOfCurve && s == sectionsRequired - 1)
			{
				evaluateDistance = curve.Evaluate(1);
				rotation = curve.EvaluateRotation(1);
			}

			// minX and maxX are taken from the whole piece before any vertex is used, so a ring's
			// U values come from the range of the whole piece.
			minX = mesh0.vertices.Min(v => v.x);
			maxX = mesh0.vertices.Max(v => v.x);
			foreach (var vertex in mesh0.vertices)
			{
				Vector3 position = GetModifiedPosition(vertex, evaluateDistance, rotation, offsetPosition);
				vertices.Add(position);
				// V grows by uvScale per ring, e.g. uvScale 0.5 gives the third added ring V =
				// 1.5.
				var uv = new Vector2(vertex.x.InverseLerp(minX, maxX) * uvWidth + uvHorizontalOffset, (s + 1) * uvScale);
				uvs.Add(uv);

				if (vertex.x < minX)
					minX = vertex.x;
				if (vertex.x > maxX)
					maxX = vertex.x;
			}

			var z = s * sectionLength;
			// Gaps are tested against the section's start distance, e.g. gap (1, 2) skips
			// triangles for a section starting at 1.5.
			if (gaps.Any(gap => z > gap.x && z < gap.y))
				continue;

			// Ring s starts at index verticesRequired*s, so each quad joins vertices v and v+1 of
			// one ring to the same pair of the next ring; with 4 vertices per ring, v takes the
			// values 1 and 2.
			for (var v = 1; v < verticesRequired - 1; v++)
			{
				var offset = verticesRequired * s + v;
				AddQuad(triangles, offset, offset + 1, offset + verticesRequired, offset + verticesRequired + 1);
			}
		}

		if (loop)
		{
			// Appends copies of the first ring's positions after the last ring, so the closing
			// quads lead back to the start.
			vertices.AddRange(vertices.Take(verticesRequired).ToArray());

			minX = mesh0.vertices.Min(v => v.x);
			maxX = mesh0.vertices.Max(v => v.x);
			uvs.AddRange(mesh0.vertices.Select(v =>
			{
				var uv = new Vector2(v.x.InverseLerp(minX, maxX) * uvWidth + uvHorizontalOffset, (sectionsRequired + 1) * uvScale);
				// The closing ring's V is rounded to one decimal.
				uv.y = uv.y.Round(1);
				return uv;
			}));

			for (var v = 1; v < verticesRequired - 1; v++)
			{
				var offset = verticesRequired * sectionsRequired + v;
				AddQuad(triangles, offset, offset + 1, offset + verticesRequired, offset + verticesRequired + 1);
			}
		}

		mesh.vertices = vertices.ToArray();
		mesh.uv = uvs.ToArray();
		mesh.triangles = triangles.ToArray();
		mesh.RecalculateNormals();
		
		// Destroy is only called in play mode; in the editor the previous mesh is simply replaced.
		if (Application.isPlaying && GetComponent<MeshFilter>().sharedMesh)
			Destroy(GetComponent<MeshFilter>().sharedMesh);

		GetComponent<MeshFilter>().sharedMesh = mesh;
	}

	/// <summary>
	/// Emits two triangles per quad, a-b-c and b-d-c, or the reversed order c-b-a and c-d-b when
	/// flipped.
	/// </summary>
	void AddQuad(List<int> triangles, int a, int b, int c, int d)
	{
		if (flipDirection)
			triangles.AddRange(new[] { c, b, a, c, d, b });
		else
			triangles.AddRange(new[] { a, b, c, b, d, c });
	}

	void Update()
	{
	}
}
