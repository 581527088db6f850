/*
 * Base class for hittable objects: Hit plays hitNoise at the object's position and starts the
 * optional particle system, and subclasses extend it.
 */
using UnityEngine;
using JetBrains.Annotations;
using Mivoza;
using static Mivoza.ResourcesCache;
using static Mivoza.RandomExtended;
using static ClimbingPro.DuckControl;
using static Mivoza.CollisionHelper;
using static Mivoza.SFX;

public class Ammo : MonoBehaviour
{
    public AudioClip hitNoise;
    public ParticleSystem particleSystem;
    internal bool backSide;

    bool hit;

    public virtual void Hit()
    {
        // The hit flag makes repeat calls return early, so the effects fire once.
        if(hit) return;
        hit = true;
        Debug.Log("HIT");
        
        PlayClip(hitNoise, transform.position);
        
        if(particleSystem) particleSystem.Play();
    }
}
