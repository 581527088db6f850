/*
 * Opens the fishing beach cave. Start registers the static instance and shows the blocker until
 * the profile flag is set. The cutscene sets the flock to animating and focuses the camera. After
 * 1 s the duck runs; after 2 s a rumble, particles and sound play and the blocker is removed.
 * After 5 s the duck hides, an unlock popup is queued, the camera returns, the flag is saved and
 * the flock state resets.
 */
using System.Collections.Generic;
using UnityEngine;
using Mivoza;

public class FishingBeachCave : MonoBehaviour {
	public GameObject caveBlocker;
	public Avatar demolitionDuck;
	public List<ParticleSystem> explosionParticleSystems;
	public AudioClip explosionSound;

	public static FishingBeachCave instance;

	void Start() {
		instance = this;
		
		demolitionDuck.gameObject.SetActive(false);
		caveBlocker.SetActive(!SaveData.profile.hasOpenedFishingBeachCave);
	}

	public void PlayExplosionCutscene() {
		TheFlockManager.instance.SetState(TheFlockManager.State.Animating);
		
		demolitionDuck.gameObject.SetActive(true);
		FlockCamera.instance.FocusFishingBeachCave();
		demolitionDuck.GetComponent<DuckAnimation>().Idle(DuckAnimation.Direction.SouthEast, DuckAnimation.IdleType.Breathe);
		Co.Wait(1f).Then(() => {
			demolitionDuck.GetComponent<DuckAnimation>().Run(DuckAnimation.Direction.SouthWest, null);
		}).Wait(1f).Then(() => {
			RumbleManager.Loud();
			
			explosionParticleSystems.ForEach(ps => {
				ps.Play();
			});
			caveBlocker.SetActive(false);
			SFX.PlayClip(explosionSound, false);
		}).Wait(3f).Then(() => {
			demolitionDuck.gameObject.SetActive(false);
			PopupManager.AddToQueue(new NewThing().InitFishingBeachUnlock());
			FlockCamera.instance.ReturnToFreeCamera(0.3f, false, false);
			SaveData.profile.hasOpenedFishingBeachCave = true;
			TheFlockManager.instance.ResetState();
		});
		Vector3 demoDuckStartPos = demolitionDuck.transform.position;
		// A separate chain moves the duck 10 units left from 1 s to 3 s, e.g. 5 units at f = 0.5,
		// so it is still moving when the explosion fires at 2 s.
		Co.Wait(1f).Animate(2f, f => {
			demolitionDuck.transform.position = demoDuckStartPos + Vector3.left*1 * (f*10);
		});
	}
}
