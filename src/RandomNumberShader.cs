using UnityEngine;

/// <summary>
/// Gives each object its own random shader value so copies of one material don't look the same.
/// </summary>
public class RandomNumberShader : MonoBehaviour
{
    public int materialIndex;
    // NOTE: Shader._RandomNo must be reference in material

    void Start()
    {
        var meshRenderer = GetComponentInChildren<MeshRenderer>();

        // Reading .materials makes per-renderer copies, so the value lands on this object only.
        // The material must expose _RandomNo.
        meshRenderer.materials[materialIndex].SetFloat("_RandomNo", Random.Range(0f, 1f));
    }


}
