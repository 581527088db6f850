/*
 * Opens the "TrainingGamePreview" prefab and passes skill, pro and duck to the Init method of its
 * TrainingPreview component.
 */
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.UI;
using static Mivoza.PopupManager;
using TMPro;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using Mivoza;
using Debug = UnityEngine.Debug;
public class TrainingGamePreview : Popup
{
	public Duck.Skill skill;
	public bool pro;

	public Duck duck;

	public override void Show()
	{
		prefabName = "TrainingGamePreview";
		base.Show();

		window.GetComponent<TrainingPreview>().Init(skill, pro, duck);
	}
}
