/*
 * On click, loads sceneName once delay, which drops by one every frame, falls below zero (after
 * 280 frames). Clicks are ignored while a popup is open, and lite builds show the promo instead.
 */
using UnityEngine;
using Mivoza;

namespace DuckLife1 {
    public class GameButton : MonoBehaviour {
		public string sceneName;
		public int delay = 280;
		public MenuSwitch menuObject;
		
		private void Update() {
			delay--;
		}

		private void OnMouseDown() {
			if (PopupManager.popupShowing) {
				return;
			}
			if (delay < 0) {
				if (G.lite) {
					menuObject.MoveToPromo();
				} else {
					Transition.ToScene(sceneName);
				}
				Haptics.Light();
			}
		}
	}
}
