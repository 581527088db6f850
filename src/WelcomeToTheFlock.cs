/*
 * A full-screen reveal for a duck joining the flock, reached through the static instance. Init
 * resets every element to hidden, then waits for the duck's full-body render. Once the render
 * arrives, beams, blur and the name fade and scale in while a five-second fade-out runs. When the
 * fade-out ends, the music returns, the caller's callback runs and the panel deactivates. Update
 * spins the beam images continuously.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Mivoza;
using SimpleFileBrowser;
using System;

public class WelcomeToTheFlock : MonoBehaviour
{
	public Image beams1;
	public Image beams2;
	public Image blur;
	public Image duckSwap;

	public RawImage duckImage;
	public TextMeshProUGUI title;
	public TextMeshProUGUI name;

	public Action onClose;

	public static WelcomeToTheFlock instance;

	public AudioClip soundEffect;

	private void Awake()
	{
		// Awake registers the instance and hides the panel, so Init must reactivate it before
		// anything is visible.
		instance = this;
		gameObject.Deactivate();
	}

	public void Init(Duck duck, System.Action then)
	{
		gameObject.Activate();
		beams1.SetAlpha(0);
		beams2.SetAlpha(0);
		duckSwap.SetAlpha(0);
		blur.SetAlpha(0);
		duckImage.transform.SetScaleXYZ(0);
		title.SetAlpha(0);
		name.SetAlpha(1);
		name.text = duck.name;
		name.transform.SetScaleXYZ(0);

		// Everything inside this callback runs only after the avatar render is ready, so the
		// reveal timing starts from that point rather than from Init.
		AvatarImage.GetDuckFullBodyMotion(duck.appearance, (rawImage, avatarPrefab) => {
			Co.Animate(0.5f, f => Music.Dip(f.Lerp(1, 0)));

			Co.Animate(2, f => {
				beams1.SetAlpha(f.Lerp(0, 0.3f));
				beams2.SetAlpha(f.Lerp(0, 0.3f));
				duckSwap.SetAlpha(f.Lerp(0, 0.3f));
				blur.SetAlpha(f.Lerp(0, 1));
			},Co.Ease.OutQuint)
			.Then(() =>
			{
				OutlineHelper.MakeSureBlurIsWorking();

				Co.Animate(0.75f, f =>
				{
					name.transform.SetRotation(f.LerpUnclamped(-45f, 0f));
				}, Co.Ease.OutElastic);
			});

			// The name pops from zero to full scale in 0.75 s, while its elastic rotation from -45
			// starts only after the two-second fade-in.
			Co.Animate(0.75f, f =>
			{
				name.transform.SetScaleXYZ(f);
			}, Co.Ease.OutQuint);
			// This fade-out starts at the same moment as the two-second fade-in, so both set the
			// same alphas until the shorter one ends.
			Co.Animate(5, f => {
				beams1.SetAlpha(f.Lerp(0.3f, 0));
				beams2.SetAlpha(f.Lerp(0.3f, 0));
				blur.SetAlpha(f.Lerp(1, 0));
				duckSwap.SetAlpha(f.Lerp(0.3f, 0));
				name.SetAlpha(1 - f);
				title.SetAlpha(1 - f);
				duckImage.transform.SetScaleXYZ(1 - f);
			})
			.Then(() =>
			{
				Co.Animate(0.5f, f => Music.Dip(f.Lerp(0, 1)));
				then();
				gameObject.Deactivate();

			});

			SFX.PlayClip(soundEffect);

			// onClose fires when the reveal starts, not when it finishes; the end is signalled
			// through the then callback.
			onClose?.Invoke();
		}, 512, () => !gameObject.activeSelf);
	}

	private void Update()
	{
		// The angles come from Time.time rather than being accumulated, so the three images turn
		// steadily at 20, -10 and -40 units per second.
		beams1.transform.SetRotation(Time.time * 20);
		beams2.transform.SetRotation(Time.time * -10);
		duckSwap.transform.SetRotation(Time.time * -40);
	}
}
