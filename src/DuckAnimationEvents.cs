/*
 * Receives animation event calls from a duck's animator and forwards them. Three of them invoke
 * assignable Action delegates, and TakeOff forwards to a parent RaceDuck. The impact events spawn
 * named particle prefabs at a point offset from the parent DuckAI's back-hand item. Splinter and
 * Spark also shake resourceFlockObject's graphic and call its Hit, so that object must be assigned
 * first.
 */
using System;
using UnityEngine;
using Mivoza;

[Obsolete("Remove this component. All functionality is now contained in the DuckAnimation class instead")]
public class DuckAnimationEvents : MonoBehaviour {
	public ResourceFlockObject resourceFlockObject { get; set; }
	public Action              hopCompleteAction;
	public Action              jumpPrepCompleteAction;
	public Action              readyToLoseBalanceAction;
	private GameObject         particleEffects;

	public void HopComplete() {
		hopCompleteAction?.Invoke();
	}

	public void JumpPrepComplete() {
		jumpPrepCompleteAction?.Invoke();
	}

	public void ReadyToLoseBalance() {
		readyToLoseBalanceAction?.Invoke();
	}

	public void Splinter() {
		// The particle container is created on first use and shared by all later impacts.
		if (!particleEffects) particleEffects = new GameObject("ParticleEffects");
		var p = GetComponentInParent<DuckAI>().backHandItem.TransformPoint(new Vector3(1, 1.66f));
		ResourcesCache.Instantiate("Splinter Particles", particleEffects.transform).transform.position = p;
		Co.Animate(0.3f, f => {
			// The wobble comes from Perlin noise mapped to a range from -8 to 8 and scaled by the
			// eased progress f over 0.3 s.
			var rot = Mathf.PerlinNoise(Time.time * 8, 0).Lerp(-8, 8) * f;
			resourceFlockObject.graphicContainer.SetLocalRotation(rot);
		}, Co.Ease.Squash);
		resourceFlockObject.Hit(p);
	}

	public void Spark() {
		if (!particleEffects) particleEffects = new GameObject("ParticleEffects");
		var p = GetComponentInParent<DuckAI>().backHandItem.TransformPoint(new Vector3(1, 1.66f));
		ResourcesCache.Instantiate("Spark Particles", particleEffects.transform).transform.position = p;
		Co.Animate(0.3f, f => {
			var rot = Mathf.PerlinNoise(Time.time * 8, 0).Lerp(-8, 8) * f;
			resourceFlockObject.graphicContainer.SetLocalRotation(rot);
		}, Co.Ease.Squash);
		resourceFlockObject.Hit(p);
	}

	public void HammerBash() {
		if (!particleEffects) particleEffects = new GameObject("ParticleEffects");
		var p = GetComponentInParent<DuckAI>().backHandItem.TransformPoint(new Vector3(1, 1.66f));
		ResourcesCache.Instantiate("Hammer Particles", particleEffects.transform).transform.position = p;
	}

	public void TakeOff() {
		if (GetComponentInParent<RaceDuck>()) GetComponentInParent<RaceDuck>().TakeOff();
	}
}
