/*
 * Marks a stretch of a Curve as a camera zone and places the camera on a sphere around the zone's
 * centre. In play mode, Start caches the centre as the curve point midway between the start and
 * end distances, and a zone flagged first activates itself. A Player-tagged collider entering the
 * trigger also activates a zone. Activation replaces the static activeCameraZone, moves the main
 * camera to the spherical position, aims it at the player duck, and cuts the Race camera.
 * UpdateMesh builds a box along the curve segment, which the gizmo methods draw.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Mivoza;

[ExecuteInEditMode]
public class CameraZone : MonoBehaviour
{
    public bool firstZone;

    public float width = 3;
    public Curve curve;

    public float start;
    public float end;
    public float segmentLength = 1;
    public float height;

    private float oldStart;
    private float oldEnd;
    private float oldHeight;
    private float oldWidth;
    private float oldSegmentLength;

    private Mesh mesh;

    public enum CameraType
    {
        Fixed,
        Follow
    }

    public CameraType cameraType;
    [Space(5)] public bool previewCamera;
    
    [Range(0, 6.28f)]
    public float longitude = 1.0f; //spherical coordinate for the camera position
    [Range(0, 6.28f)]
    public float latitude = 4.0f; //spherical coordinate for the camera position
    [Range(5, 25)] public float distance = 10f;
    
    Vector3 centralPosition; //cached reference to the zone centre

    /// <summary>
    /// Longitude is the angle from +Y and latitude the angle around it in XZ. Longitude 0 puts the
    /// camera distance units straight above the centre; longitude π/2 with latitude 0 puts it
    /// distance units along +X. Outside play mode, centralPosition stays at zero, so gizmos use the
    /// world origin.
    /// </summary>
    internal Vector3 cameraPosition
    {
        get
        {
            //Compute carte
            var x = distance * Mathf.Sin(longitude) * Mathf.Cos(latitude);
            var z = distance * Mathf.Sin(longitude) * Mathf.Sin(latitude);
            var y = distance * Mathf.Cos(longitude);
            return centralPosition + new Vector3(x, y, z);
        }
    }



    public Quaternion cameraRotation
    {
        get
        {
            return Quaternion.LookRotation(centralPosition - cameraPosition);
        }
    }

    /// <summary>
    /// Equals the spherical vector itself, so its length is always distance.
    /// </summary>
    public Vector3 offset
    {
        get
        {
            return cameraPosition - centralPosition;
        }
    }
    
    public static CameraZone activeCameraZone;
    
    void Start()
    {
        if (Application.isPlaying)
        {
            centralPosition = curve.EvaluateDistance((start + end) / 2);

            if (this.firstZone)
                ActivateZone();
        }
    }

    public void ActivateZone()
    {
        if (activeCameraZone)
        {
            activeCameraZone.DeactivateZone();
        }

        activeCameraZone = this;
        CameraFinder.main.transform.position = cameraPosition;
        // Aims at the player duck rather than at the zone centre that cameraRotation uses.
        CameraFinder.main.transform.rotation =
            Quaternion.LookRotation(Race.instance.playerDuck.rigidbody.position - cameraPosition, Vector3.up);
        Race.instance.CutCamera();
    }

    public void DeactivateZone()
    {
    }

    void Update()
    {
        
    }
    
    /// <summary>
    /// Lays four vertices per cross-section, at distances start, start + segmentLength and so on
    /// below end, plus one at end. For example, start 0, end 2.5 and segmentLength 1 give sections
    /// at 0, 1, 2 and 2.5: segments becomes 4, with 16 vertices.
    /// </summary>
    void UpdateMesh()
    {
        List<Vector3> vertices = new List<Vector3>();
        int segments = 1;

        for (float i = start; i < end; i += segmentLength)
        {
            AddVertices(vertices, i);
            segments++;
        }

        AddVertices(vertices, end);

        List<int> triangles = new List<int>();

        // Cap across the first section.
        AddQuad(0, triangles, 0, 1, 2, 3);

        // Each j joins section j to section j + 1 with four side quads, offsetting indices by j *
        // 4.
        for (int j = 0; j < segments - 1; j++)
        {
            AddQuad(j * 4, triangles, 0, 4, 5, 1);
            AddQuad(j * 4, triangles, 4, 0, 3, 7);
            AddQuad(j * 4, triangles, 2, 6, 7, 3);
            AddQuad(j * 4, triangles, 1, 5, 6, 2);
        }

        int last = vertices.Count - 1;

        // Cap across the last section's four vertices.
        AddQuad(0, triangles, last - 3, last - 2, last - 1, last);

        mesh = new Mesh
        {
            vertices = vertices.ToArray(),
            triangles = triangles.ToArray(),
            normals = vertices.ToArray(),
        };
    }

    
    public void UpdateCollider()
    {

    }

    private void AddQuad(int offset, List<int> triangles, int a, int b, int c, int d)
    {
        //Add the two triangles, using a clockwise order for the vertices in each triangle so that their normals point away from the road.
        triangles.AddRange(new[] { offset + a, offset + b, offset + c });
        triangles.AddRange(new[] { offset + a, offset + c, offset + d });
    }

    private void AddVertices(List<Vector3> vertices, float i)
    {
        // Vertex order per section is floor front, floor back, top back, top front, with front and
        // back width units along the curve's rotated forward axis.
        vertices.Add(curve.EvaluateDistance(i) + curve.EvaluateRotationAtDistance(i) * Vector3.forward * width);
        vertices.Add(curve.EvaluateDistance(i) + curve.EvaluateRotationAtDistance(i) * Vector3.back * width);
        vertices.Add(curve.EvaluateDistance(i) + curve.EvaluateRotationAtDistance(i) * Vector3.back * width + Vector3.up * height);
        vertices.Add(curve.EvaluateDistance(i) + curve.EvaluateRotationAtDistance(i) * Vector3.forward * width + Vector3.up * height);
    }

    private void OnDrawGizmos()
    {
        if (mesh)
        {
            Gizmos.color = Color.white / 2;
            Gizmos.DrawWireMesh(mesh);
        }
    }

    private void OnDrawGizmosSelected()
    {
        if (mesh)
        {
            Gizmos.color = Color.yellow;
            Gizmos.DrawWireMesh(mesh);
            Gizmos.color = Color.yellow.WithAlpha(0.5f);
            Gizmos.DrawMesh(mesh);
        
            //Draw camera position
            Gizmos.color = Color.cyan;
            Gizmos.DrawWireSphere(cameraPosition, 0.2f);
            // Moves the gizmo origin to the camera, facing the centre, so the frustum draws from
            // there; 1.7777778 is a 16:9 aspect ratio.
            Gizmos.matrix = Matrix4x4.TRS(cameraPosition, Quaternion.LookRotation(centralPosition - cameraPosition, Vector3.up), Vector3.one);
            Gizmos.DrawFrustum(Vector3.zero, 
                CameraFinder.main.fieldOfView,
                10, 0, 1.7777778f);
        }      
    }

    private void OnTriggerEnter(Collider other)
    {
        if (other.CompareTag("Player"))
            ActivateZone();
    }
}
