/*
 * Shows a mini-game intro popup that pauses the game by setting time scale to zero and fills three
 * text fields from its public strings. It plays a video clip loaded by the current scene name. Its
 * button either queues a Countdown popup or restores time scale to 1, then closes the popup.
 */
using UnityEngine;
using Mivoza;

public class MiniGameIntro : PopupManager.Popup
{
	public override void Show()
	{
		prefabName = "MiniGameIntro";
		base.Show();
		var buttonMivoza = window.GetComponentInChildren<ButtonMivoza>();

		Time.timeScale = 0;

		buttonMivoza.onClick.AddListener(() =>
		{
			if (showCountDown)
				PopupManager.AddToQueue(new Countdown());
			else
				Time.timeScale = 1;
			PopupManager.Close();
		});
		// The three text components are assigned in the order GetComponentsInChildren returns
		// them.
		window.GetComponentsInChildren<TMPro.TextMeshProUGUI>().Extract(out var titleText, out var controlsText, out var helpText);
		titleText.text = title;
		controlsText.text = controls;
		helpText.text = instructions;
		// The clip is assigned and played only when the asynchronous load completes, after Show
		// has already returned.
		UnityEngine.AddressableAssets.Addressables.LoadAssetAsync<UnityEngine.Video.VideoClip>(Game.sceneName).Completed += handle =>
		{
			var videoPlayer = window.GetComponentInChildren<UnityEngine.Video.VideoPlayer>();
			videoPlayer.clip = handle.Result;
			videoPlayer.Play();
		};
	}

	public bool showCountDown;
	public string title, controls, instructions;
}
