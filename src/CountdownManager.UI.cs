/*
 * Runs a "3, 2, 1, GO!" countdown while the game is frozen at timeScale 0. It waits for any scene
 * transition, then shows each number with a whistle, a new colour, a star burst and a
 * scale-and-tilt pop. The chain is unscaled so it runs while time is stopped. At GO it restores
 * time and closes the popup.
 */
using UnityEngine;
using Mivoza;
using static Mivoza.Co;
using TMPro;

public class CountdownManager : MonoBehaviour
{
	public Transform[] starsBig, starsSmall;
	public Transform starContainer;
	public TextMeshProUGUI counter;
    public AudioClip whistleLow, whistleHigh;
	public Color[] colours;
	int count;

	void ShootStars(float angleOffset, Transform[] stars, float distance = 300, float duration = 0.4f) {
		Animate(duration, f => {
			for(int i = 0; i < stars.Length; i++) {
				var star = stars[i];
				// With n stars, star i flies out at i × 360 / n degrees plus angleOffset. The
				// offset rotates the whole burst.
				var dir = (i / stars.Length.ToFloat() * 360 + angleOffset).AngleToVector();
				star.transform.localPosition = f.Lerp(0, distance) * dir;
				star.transform.SetRotation(f.Lerp(0, 200));
				star.transform.SetScaleXYZ(f.Lerp(1, 0));
			}
		}, Ease.Linear).Unscaled();
	}
    void Start()
    {
		// Gameplay stays frozen until GO.
		Time.timeScale = 0;
		starContainer.gameObject.Deactivate();
		counter.gameObject.Deactivate();
        WaitUntil(() => !Transition.transitioning)
		.Then(() => {
			starContainer.gameObject.Activate();
			counter.gameObject.Activate();
            SFX.PlayClip(whistleLow);
			// The first number's text is not set here. colours is read at indices 0 to 3, so it
			// needs at least four entries.
			counter.color = colours[count];
			count++;
		}).Then(() => {
			ShootStars(0, starsBig);
		}).Animate(0.2f, f => {
			counter.transform.SetScaleXYZ(f.Lerp(2, 1));
			counter.transform.SetRotation(f.Lerp(-45, 0));
		}, Ease.Out).Wait(0.8f)
		.Then(() => {
			counter.text = "2";
			SFX.PlayClip(whistleLow);
			counter.color = colours[count];
			count++;
		}).Then(() => {
			ShootStars(36, starsBig);
		}).Animate(0.2f, f => {
			counter.transform.SetScaleXYZ(f.Lerp(2, 1));
			counter.transform.SetRotation(f.Lerp(45, 0));
		}, Ease.Out).Wait(0.8f)
		.Then(() => {
			counter.text = "1";
			SFX.PlayClip(whistleLow);
			counter.color = colours[count];
			count++;
		}).Then(() => {
			ShootStars(0, starsBig);
		}).Animate(0.2f, f => {
			counter.transform.SetScaleXYZ(f.Lerp(2, 1));
			counter.transform.SetRotation(f.Lerp(-45, 0));
		}, Ease.Out).Wait(0.8f)
		.Then(() => {
			// Time resumes at GO.
			Time.timeScale = 1;
			counter.text = "GO!";
			SFX.PlayClip(whistleHigh);
			counter.color = colours[count];
			ShootStars(13, starsSmall, 250, 0.5f);
			ShootStars(49, starsBig, 350, 0.5f);
		}).Animate(0.2f, f => {
			counter.transform.SetScaleXYZ(f.Lerp(2, 1));
			counter.transform.SetRotation(f.Lerp(45, 0));
		}, Ease.Out).Wait(0.8f)
		.Then(() => {
			PopupManager.Close();
		}).Unscaled();
    }

    void Update()
    {
        
    }
}
