/*
 * Plays a splash for a fish leaving or entering water: particles plus one of two sounds, each at a
 * random pitch between 0.9 and 1.1.
 */
using UnityEngine;
using Mivoza;

public class JumpingFish : MonoBehaviour {
	public GameObject splashParticles;
	public AudioClip splashIn;
	public AudioClip splashOut;

	public void SplashIn () {
		Splash();
		AudioSource source = SFX.PlayClipOnObject(splashIn, gameObject);
		if (source) { source.pitch = Random.Range(0.9f, 1.1f); }
	}

	public void SplashOut () {
		Splash();
		AudioSource source = SFX.PlayClipOnObject(splashOut, gameObject);
		if (source) { source.pitch = Random.Range(0.9f, 1.1f); }
	}

	public void Splash () {
		GameObject particles = Instantiate(splashParticles);
		// Particles appear at height zero under the first child.
		particles.transform.position = transform.GetChild(0).position.WithY(0);
		particles.GetComponent<ParticleSystem>().Play();
	}
}
