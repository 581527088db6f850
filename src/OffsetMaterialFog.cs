/*
 * Every frame, sets the shared material's _Height to -(y/2 + baseOffset); for example, y 4 and
 * offset 1 gives -3. Because the material is shared, every renderer using it sees the change.
 */
using Overworld;
using UnityEngine;

public class OffsetMaterialFog : MonoBehaviour
{
    [SerializeField] Renderer material;
    public float baseOffset;
    void Start()
    {

    }

    void Update()
    {
        material.sharedMaterial.SetFloat("_Height", -(gameObject.transform.position.y / 2 + baseOffset));
    }
}
