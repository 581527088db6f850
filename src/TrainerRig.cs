/*
 * Makes a character blink at random intervals by swapping the _Eyes texture on its body material
 * to closed eyes for 0.15 s.
 */
using UnityEngine;
using JetBrains.Annotations;
using Random = UnityEngine.Random;

public class TrainerRig : MonoBehaviour {
	[CanBeNull] public Transform hip;
	public                   bool      blinkingEnabled;
	public                   Renderer  body;
	public                   Texture2D openEyes, closedEyes;
	private                  float     timeUntilBlink;
	private static readonly  int       eyes = Shader.PropertyToID("_Eyes");

	void Update() {
		if (blinkingEnabled) {
			timeUntilBlink -= Time.deltaTime;
			if (timeUntilBlink < 0) {
				// Each gap between blinks is drawn from 2 to 5 s. Because the timer starts at 0,
				// the first blink comes on the first enabled frame.
				timeUntilBlink = Random.Range(2f, 5f);
				Blink();
			}
		}
	}
	
	public void Blink() {
		body.material.SetTexture(eyes, closedEyes);
		Mivoza.Co.Wait(0.15f).Then(ResetExpression);
	}

	private void ResetExpression() {
		body.material.SetTexture(eyes, openEyes);
	}
}
