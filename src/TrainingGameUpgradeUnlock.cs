/*
 * Shows the upgrade earned for a newly unlocked training part. It looks up the upgrade name and
 * text in a JSON text asset by skill and pro, and loads the matching image through Addressables.
 * On a button press it queues TrainingGameOutro again with playAnimations false, then closes.
 * trainingGame and partUnlocked must be set before Show.
 */
using System;
using System.Linq;
using Lofelt.NiceVibrations;
using Sirenix.OdinInspector;
using Sirenix.Utilities;
using TMPro;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.UI;
using Mivoza;
using static Mivoza.PopupManager;
using Debug = UnityEngine.Debug;

public class TrainingGameUpgradeUnlock : Popup
{
	public TrainingGame trainingGame;
	public int partUnlocked;

	/// <summary>
	/// These serializable classes mirror the JSON layout that JsonUtility.FromJson fills.
	/// </summary>
	[Serializable]
	public class TrainingGameUpgradeInfos
	{
		public TrainingGameUpgradeInfo[] trainingGameUpgrades;
	}

	[Serializable]
	public class TrainingGameUpgradeInfo
	{
		public string skill;
		public bool pro;

		public TrainingGameUpgradeInfoUpgrade[] upgrades;
	}

	[Serializable]
	public class TrainingGameUpgradeInfoUpgrade
	{
		public string upgradeName;
		public string upgradeText;
	}
	
	public override void Show()
	{
		prefabName = "TrainingGameUpgradeUnlock";
		
		
		base.Show();
		window.GetComponentsInChildren<TextMeshProUGUI>().Extract(out var titleText, out var titleTextShadow,
			out var partText, out var powerUpName, out var powerUpInstructions);

		titleTextShadow.color = Duck.GetSkillColour(trainingGame.skill);
		powerUpName.color = Duck.GetSkillColour(trainingGame.skill);
		// First throws if no entry matches both the skill name and pro.
		var upgradeInfo = JsonUtility.FromJson<TrainingGameUpgradeInfos>(ResourcesCache.LoadTextAsset("TrainingGameUpgradeInfo").text)
			.trainingGameUpgrades.First(info =>
				info.skill == trainingGame.skill.ToString("g") && info.pro == trainingGame.pro);
		Debug.Log("part unlocked: " + partUnlocked.ToString());
		
		// Part 2 maps to index 0, so for example part 3 reads upgrades[1].
		var upgrade = upgradeInfo.upgrades[partUnlocked - 2];
		var proString = trainingGame.pro ? "Pro" : "Beginner";
		titleText.text = $"{trainingGame.skill:g} {proString}";
		partText.text = $"Part {partUnlocked}";
		powerUpName.text = upgrade.upgradeName;
		powerUpInstructions.text = upgrade.upgradeText;
		// The image address uses partUnlocked minus 1, so for example part 3 loads
		// "<scene>Upgrade2".
		Addressables.LoadAssetAsync<Texture2D>($"{Game.sceneName}Upgrade{partUnlocked - 1}")
			.Completed += handle =>
			{
				var rawImage = window.GetComponentInChildren<RawImage>();
				rawImage.texture = handle.Result;
				rawImage.material = null;
			};
		window.GetComponentInChildren<Button>().onClick.AddListener(() =>
		{
			PopupManager.AddToQueue(new TrainingGameOutro { playAnimations = false, trainingGame = trainingGame });
			PopupManager.Close();
		});

		// The rope animation starts after 0.1 s measured in unscaled time.
		Co.Wait(0.1f).Then(() =>
		{
			window.GetComponent<RopeAnimationUI>().AnimateIn(1, 5);
		}).Unscaled();
	}
}
