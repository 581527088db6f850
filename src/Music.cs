/*
 * Keeps one persistent music player that picks a track from the current scene name each frame and
 * crossfades when that pick changes. Init runs at load and creates the object with a looping
 * AudioSource. Update looks the scene up in trackNames and calls SwitchTrack on a change. It sets
 * volume to the settings volume times a fade multiplier and a dip multiplier. Tracks load through
 * Addressables by name, and an empty name means silence.
 */
using Unity.VisualScripting;
using UnityEngine;
using Mivoza;
using AsyncOperationHandle = UnityEngine.ResourceManagement.AsyncOperations.AsyncOperationHandle<UnityEngine.AudioClip>;
using System;
using System.Collections.Generic;
using UnityEngine.AddressableAssets;

public class Music : MonoBehaviour
{
	public static Music instance;
	public AudioSource audioSource;
	/// <summary>
	/// Values are functions so a scene's track can depend on state read at lookup time, as with
	/// "The Flock".
	/// </summary>
	static Dictionary<string, Func<string>> trackNames; 
	string currentTrack = "";

	/// <summary>
	/// A saved music volume of 1 gives 0.8 before the fade and dip multipliers.
	/// </summary>
	public float volume => SaveData.settings.musicVolume * 0.8f;
	float volumeFadeMultiplier = 1;
	float volumeDipMultiplier = 1;

	[RuntimeInitializeOnLoadMethod]
	public static void Init()
	{
		instance = new GameObject("Music").AddComponent<Music>();
		instance.audioSource = instance.AddComponent<AudioSource>();
		instance.audioSource.loop = true;
		DontDestroyOnLoad(instance.gameObject);
	}

	void Update()
	{
		// Scenes missing from the table leave whatever is playing untouched.
		if (trackNames.ContainsKey(Game.sceneName) && trackNames[Game.sceneName]() != currentTrack)
			SwitchTrack(trackNames[Game.sceneName]());
		audioSource.volume = volume * volumeFadeMultiplier * volumeDipMultiplier;
	}

	/// <summary>
	/// The dip stays in force until FadeIn resets it to 1; NewsCutscene sets it every frame.
	/// </summary>
	public static void Dip(float volume)
	{
		instance.volumeDipMultiplier = volume;
	}

	public void ChangeTrackForCurrentScene(string newTrack)
	{
		// Overrides only the current scene's entry; the table is static, so the override lasts for
		// the rest of the session.
		trackNames[Game.sceneName] = ()=> newTrack;
	}

	/// <summary>
	/// Empty name fades out and clears the track; from silence it fades straight in; otherwise it
	/// fades out, then fades the new track in.
	/// </summary>
	void SwitchTrack(string trackName)
	{
		if (String.IsNullOrEmpty(trackName))
		{
			if (currentTrack == "")
				return;
			FadeOut(null);
			currentTrack = "";
			return;
		}

		if (currentTrack == "")
		{
			currentTrack = trackName;
			FadeIn();
			return;
		}

		// currentTrack is updated before the fade-out finishes, so Update stops requesting the
		// switch on later frames.
		currentTrack = trackName;
		FadeOut(() => FadeIn());
	}

	void FadeOut(Action then)
	{
		// Over one second the fade multiplier goes linearly from 1 to 0; then the source stops and
		// the follow-up runs.
		Co.Animate(1, f => volumeFadeMultiplier = 1 - f, Co.Ease.Linear)
			.Then(() =>
			{
				audioSource.Stop();
				then?.Invoke();
			})
			.Unscaled();
	}

	void FadeIn()
	{
		
		volumeDipMultiplier = 1;
		
		if (currentTrack == "Title Screen")
		{
			// The title screen track waits one second before loading, and its fade-in has no
			// Unscaled call, unlike the other branch.
			Co.Wait(1).Then(() =>
			{
				Addressables.LoadAssetAsync<AudioClip>(currentTrack).Completed += (AsyncOperationHandle handle) =>
				{
					audioSource.clip = handle.Result;
					audioSource.Play();
					Co.Animate(1, f => volumeFadeMultiplier = f, Co.Ease.Linear);
				};
			});
		}
		else
		{
			Addressables.LoadAssetAsync<AudioClip>(currentTrack).Completed += (AsyncOperationHandle handle) =>
			{
				audioSource.clip = handle.Result;
				audioSource.Play();
				Co.Animate(1, f => volumeFadeMultiplier = f, Co.Ease.Linear).Unscaled();
			};
		}
	}

	static Music()
	{
		trackNames = new Dictionary<string, Func<string>>
		{
			{ "Champion Reveal", ()=>"" },
			{ "ClothesShop", ()=>"Shop" },
			{ "CostumeShop", ()=>"Shop" },
			{ "DyeShop", ()=>"Shop" },
			{ "Archery Cave", ()=>"Minigame" },
			{ "Beach Clean Up", ()=>"Minigame" },
			{ "Cloud Pipes", ()=>"Minigame" },
			{ "Crystal Mines", ()=>"Minigame" },
			{ "Final Race", ()=>"Minigame" },
			{ "Hot Air Balloon", ()=>"Minigame" },
			{ "Toadstool Tower", ()=>"Minigame" },
			{ "Volcano Skydive", ()=>"Minigame" },
			{ "FoodShop",()=>"Shop" },
			{ "HatShop",()=>"Shop" },
			{ "Intro Egg Selection",()=>"Shop" },
			{ "Intro Flyover",()=>"" },
			{ "Intro News Studio",()=>"News" },
			{ "Interim News Studio",()=>"News" },
			{ "Prize Reveal", ()=>"" },
			{ "Race", ()=>"" },
			{ "Race Results", ()=>"" },
			{ "Salon",()=>"Shop" },
			{ "ShoeShop",()=>"Shop" },
			{ "TattooShop",()=>"Shop" },
			{ "Title Screen", ()=>"Title Screen" },
			{ "Tournament", ()=>"Shop" },
			{ "TShirt Machine", ()=>"Shop" },
			{ "School", ()=>"Shop" },
			
			{ "Cloud Kingdom", ()=>"Cloud Republic" },
			{ "Crystal Desert", ()=>"Crystal Desert" },
			{ "Fishing Beach", ()=>"Fishing Beach" },
			{ "Quackbeards Cove", ()=>"Quackbeards Cove" },
			{ "Spring Meadows", ()=>"Spring Meadows" },
			{ "Sunflower Ravine", ()=>"Sunflower Ravine" },
			{ "The Flock", ()=>Tutorial.showTutorial || FlockCamera.instance.state == FlockCamera.State.Interior ? "Shop" : "The Flock" },
			{ "Toadstool Towers", ()=>"Toadstool Towers" },
			{ "Volcano Centre", ()=>"Volcano Interior" },
			{ "Volcano Town", ()=>"Volcano Town" },

			{ "BalancingBeginner", ()=>"Balancing" },
			{ "BalancingPro", ()=>"Balancing" },
			{ "ClimbingBeginner", ()=>"Climbing" },
			{ "ClimbingPro", ()=>"Climbing" },
			{ "FlyingBeginner", ()=>"Flying" },
			{ "FlyingPro", ()=>"Flying" },
			{ "JumpingBeginner", ()=>"Jumping" },
			{ "JumpingPro", ()=>"Jumping" },
			{ "RunningBeginner", ()=>"Running" },
			{ "RunningPro", ()=>"Running" },
			{ "SwimmingBeginner", ()=>"Swimming" },
			{ "SwimmingPro", ()=>"Swimming" },
			{ "JellyCoinMachine", ()=>"Shop"},
		};
	}
}
