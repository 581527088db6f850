/*
 * Popup that sets prefab name "GamePadMenu" before showing.
 */
using UnityEngine;
using UnityEngine.UI;
using Mivoza;


public class GamePadMenu : Mivoza.PopupManager.Popup
{
	public override void Show()
	{
		this.prefabName = "GamePadMenu";
		base.Show();
	}
}
