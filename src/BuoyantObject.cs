/*
 * Makes an object bob and tilt as if floating. Each frame it eases its position and rotation
 * toward targets taken from Perlin noise around the start height and rotation. Listed child
 * objects are shifted vertically by the parent's offset in the opposite direction.
 */
using UnityEngine;

public class BuoyantObject : MonoBehaviour
{
    [SerializeField] float noiseSpeed;
    [SerializeField] float lerpSpeed;
    [SerializeField] float Height;
    [SerializeField] float rotation = 0.5f;
    [SerializeField] Vector3 rotationMultiplyer;
    public GameObject[] childObjects;
    float[] childObjectHeight;
    float pos;
    float rotatonNoise;
    float seed;
    float baseHeight;
    Quaternion baseRotation;
    Vector3 targetpos;

    void Start()
    {
        baseHeight = transform.position.y;
        int i = 0;
        childObjectHeight = new float[childObjects.Length];
        foreach (var child in childObjects)
        {
            childObjectHeight[i] = child.transform.position.y;
            i++;
        }
        baseRotation = transform.rotation;

        seed = Random.value; // prevents sychronized starting
    }

    void Update()
    {
        Buoyancy();
    }

    void Buoyancy()
    {
        float motion = Time.timeSinceLevelLoad * noiseSpeed + seed;

        // PerlinNoise returns roughly 0 to 1, so pos stays within about plus or minus Height / 2
        // of baseHeight.
        pos = (Mathf.PerlinNoise(motion, seed) - 0.5f) * Height;
        // This reuses the same noise sample as the height, so tilt and bob move in step.
        rotatonNoise = (Mathf.PerlinNoise(motion, seed) - 0.5f) * rotation;
        targetpos = new Vector3(transform.position.x, baseHeight + pos, transform.position.z);

        // The position factor scales with deltaTime, but the rotation factor uses lerpSpeed
        // directly; Quaternion.Lerp clamps it, so at 1 or more the rotation snaps to its target.
        Vector3 lerpPos = Vector3.Lerp(transform.position, targetpos, Time.deltaTime * lerpSpeed);
        Quaternion lerpRotation = Quaternion.Lerp(transform.rotation, baseRotation * Quaternion.EulerRotation(
            rotatonNoise * rotationMultiplyer.x, rotatonNoise * rotationMultiplyer.y, rotatonNoise * rotationMultiplyer.z),  lerpSpeed);
        
        gameObject.transform.position = lerpPos;
        gameObject.transform.rotation = lerpRotation;

        if (childObjects != null)
        {
            int i = 0;
            foreach (var child in childObjects)
            {
                var position = transform.position;
                // height is base minus current, so if the parent sits 0.2 above its base, each
                // child sits 0.2 below its recorded start height.
                float height = baseHeight - position.y;

                Vector3 newpos = new Vector3(child.transform.position.x, childObjectHeight[i] + height, child.transform.position.z);

                child.transform.position = newpos;
                i++;
            }
        }
    }
}
