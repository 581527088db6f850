/*
 * Plays the splash particles below the fish at a fixed height of -1.12.
 */
using UnityEngine;
using Mivoza;

public class FishSplash : MonoBehaviour
{
    public Transform fish;
    public ParticleSystem splashParticles;

    public void Splash()
    {
        splashParticles.transform.position = fish.position.WithY(-1.12f);

        splashParticles.Play();
    }
}
