/*
 * A cave entrance that does nothing until the cave is opened. After that, hovering highlights it,
 * and clicking or directing a duck at it shows a menu whose Enter item wipes to the Fishing Beach
 * scene.
 */
using UnityEngine;
using Mivoza;

public class FishingBeachCaveInteractable : AIDuckInteractable {
	public override void Click() {
		print("click");
		if (!SaveData.profile.hasOpenedFishingBeachCave) {
			return;
		}
		if (HUD.isMenuOpen || ContextMenu.isShowing) {
			return;
		}
		ContextMenu.Show(transform.position + Vector3.up, "Fishing Beach", ("Enter", EnterFishingBeach));
	}
	
	public override void DirectDuckClick() {
		Click();
	}
	
	public override void MouseEnter() {
		print("Mouse enter");
		if (!SaveData.profile.hasOpenedFishingBeachCave) {
			return;
		}
		if (HUD.isMenuOpen || ContextMenu.isShowing) {
			return;
		}
		GetComponent<DrawHighlight>().WhiteHighlight();
	}

	public override void MouseExit() {
		// Checks only the cave flag, not open menus, so the highlight is removed even if a menu
		// opened after it was added.
		if (!SaveData.profile.hasOpenedFishingBeachCave) {
			return;
		}
		GetComponent<DrawHighlight>().RemoveWhiteHighlight();
	}

	void EnterFishingBeach() {
		Transition.ToScene("Fishing Beach", Transition.Type.wipeLeft);
	}
}
