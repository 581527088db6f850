/*
 * Makes a pickup that spins and bobs its first child. Once the main duck avatar comes within
 * magnetRadius, it flies toward the avatar and adds one coin to the save data. After the fly-in it
 * spawns collectFx, plays collectSound and calls onCollectAction, destroying itself and
 * otherDestroy when destroyOnCollect is set.
 */
using System;
using UnityEngine;
using Mivoza;

public class Coin : MonoBehaviour
{
    public float magnetRadius = 1;
    public bool spin = true;
    public bool @float = true;
    public bool destroyOnCollect = true;
    public Action onCollectAction;
    protected float speed = 0.5f;
    protected float distance = 0.05f;
    protected bool collected;
    public GameObject collectFx;
    public AudioClip collectSound;
    public GameObject[] otherDestroy;
    
    protected virtual void Update()
    {
        if (spin)
        {
            // Turns one full revolution per second, and keeps spinning after collection.
            transform.GetChild(0).localEulerAngles = Vector3.up * (Time.time * 360);
        }
        
        if (collected)
            return;

        if (@float)
        {
            // Three Perlin samples at different rates and offsets give an uneven drift, within
            // distance of the rest position on each axis.
            var newSpeed = Time.timeSinceLevelLoad * speed;
            var position = new Vector3(
                Mathf.PerlinNoise(newSpeed, 0).Lerp(-distance, distance),
                Mathf.PerlinNoise(newSpeed * 3, 999).Lerp(-distance, distance),
                Mathf.PerlinNoise(newSpeed * 7, 99.9f).Lerp(-distance, distance));

            transform.GetChild(0).localPosition = position;
        }

        // With no main avatar nothing can be collected, and the message prints every frame.
        if (!Avatar.mainDuckAvatar)
        {
            print("Coin error - you need to have a duck avatar set as your main duck!");
            return;
        }
            

        if (Vector3.Distance(transform.position, Avatar.mainDuckAvatar.transform.position) < magnetRadius)
            CollectCoin();

    }

    private void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.yellow;
        Gizmos.DrawWireSphere(transform.position, magnetRadius);
    }
    
    /// <summary>
    /// Lets Update float and attract the coin again; this matters only when destroyOnCollect is
    /// false and the object survives.
    /// </summary>
    public void ResetCoin()
    {
        collected = false;
    }

    public void CollectCoin()
    {
        // Set first so Update stops calling CollectCoin during the 0.1 s fly-in.
        collected = true;
        
        Vector3 startPosition = transform.position;
        
        Co.Animate(0.1f, f =>
        {
            // Recomputed every step so the coin follows a moving avatar, ending 0.5 units from it
            // on the coin's side: a coin 3 units east stops 0.5 units east.
            var target = Avatar.mainDuckAvatar.transform.position + (startPosition - Avatar.mainDuckAvatar.transform.position).normalized * 0.5f;
            transform.position = f.Lerp(startPosition, target);
        }, Co.Ease.In).Then(() =>
        {
            Instantiate(collectFx).transform.position = transform.position;
            if (destroyOnCollect)
            {
                ExtensionMethods.DestroyAll(otherDestroy);
                Destroy(gameObject);
            }
            SaveData.AddCoins(1);
            SFX.PlayClip(collectSound, transform.position);
            
            onCollectAction?.Invoke();
        }).LateUpdate();
    }
}
