/*
 * Spawns an item icon that pops out with a random push and tumbles. Once it settles, or after 2
 * seconds, it replaces itself with smoke and an ItemGained for its type. Its sprite faces the
 * camera and its shadow is kept flat.
 */
using System;
using System.Linq;
using UnityEngine;
using Mivoza;

public class CollectedItem : MonoBehaviour
{
    [Serializable]
    public class Item
    {
        public ItemGained.ItemType itemType;
        public Sprite icon;
    }
    
    public SpriteRenderer graphic;
    public Transform shadow;
    public Item[] items;
    private float z;
    private int rotationDirection = 1;
    private float shootTime;
    private ItemGained.ItemType itemType;
    
    public static void Create(ItemGained.ItemType type, Vector3 worldPosition)
    {
        var prefab = ResourcesCache.Instantiate("Collected Item");
        var script = prefab.GetComponent<CollectedItem>();
        // First throws if items has no entry for the type.
        script.graphic.sprite = script.items.First(i => i.itemType == type).icon;
        script.transform.position = worldPosition;
        script.itemType = type;
        script.Shoot();
    }

    public void Shoot()
    {
        shootTime = Time.time;

        var rb = GetComponent<Rigidbody>();
        var v = UnityEngine.Random.onUnitSphere.WithY(0).normalized;
        // The push always has a z of zero or less and a y of 1 before scaling by 3, so a flat
        // direction (0.6, 0, 0.8) becomes (1.8, 3, -2.4).
        v.z = -ExtensionMethods.Abs(v.z);
        rotationDirection = UnityEngine.Random.value > 0.5f ? 1: -1;
        v.y = 1;
        rb.velocity = v * 3;
        rb.angularVelocity = UnityEngine.Random.insideUnitSphere * 10;

        // The 0.1 s minimum keeps the launch instant from counting as settled; 2 s is the upper
        // limit.
        Co.WaitUntil(() => (rb.velocity.magnitude < 1 && rb.angularVelocity.magnitude < 1 && Time.time > shootTime + 0.1f) || Time.time > shootTime + 2).Then(Kill);
    }

    private void Kill()
    {
        ResourcesCache.Instantiate("Smoke Particles Small").transform.position = transform.position;
        ItemGained.Create(1, itemType, transform.position);
        Destroy(gameObject);
    }

    private void LateUpdate()
    {
        graphic.transform.Billboard();
        // Below half time scale the spin and shadow freeze, but the sprite still faces the camera.
        if (Time.timeScale < 0.5f)
            return;
        
        // The spin angle grows by the angular speed each frame, in the direction chosen at random
        // in Shoot.
        z += GetComponent<Rigidbody>().angularVelocity.magnitude;
        SetZRotation(z * rotationDirection);
        
        shadow.transform.eulerAngles = Vector3.right * 90;
    }

    private void SetZRotation(float z)
    {
        graphic.transform.localEulerAngles = new Vector3(graphic.transform.localEulerAngles.x, graphic.transform.localEulerAngles.y, z);
    }
}
