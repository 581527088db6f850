/*
 * A path tile that swaps its main graphic's mesh for one of meshOptions, picked in Awake from the
 * instance's hash code and stored as an index so Initialise can reapply a saved choice.
 */
using System.Linq;
using UnityEngine;
using Mivoza;

public class FlockPathVariance : FlockPath
{
    [InspectorInfo("Chooses one of these meshes randomly, and assigns it to the mainGraphic's MeshRenderer. Usually used with the 'None' pathType, and a single pathGraphic.")]
    public Mesh[] meshOptions;
    [HideInInspector]
    internal int meshOptionsValue;

    MeshFilter meshFilter;
    Mesh originalMesh;

    protected override void Awake()
    {
        base.Awake();
        meshFilter = mainGraphic.GetComponentInChildren<MeshFilter>();
        originalMesh = meshOptions.Random(GetHashCode());
        // FindIndex returns the first matching position, so if the same mesh appears twice the
        // earlier index is stored.
        meshOptionsValue = meshOptions.ToList().FindIndex(x => x == originalMesh);
        meshFilter.mesh = meshOptions[meshOptionsValue];
    }

    /// <summary>
    /// Needs Awake to have run so meshFilter is set; an index outside meshOptions throws.
    /// </summary>
    public void Initialise(int newMeshOptionsValue)
    {
        meshOptionsValue = newMeshOptionsValue;
        meshFilter.mesh = meshOptions[meshOptionsValue];
    }
}
