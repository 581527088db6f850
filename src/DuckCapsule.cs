/*
 * Shows a chosen duck in a UI slot. SelectDuck stores the duck, requests a 512 full-body render,
 * and swaps the placeholder for the avatar when the texture arrives; Click closes any open
 * DuckChooser.
 */
using UnityEngine;
using UnityEngine.UI;
using Mivoza;

public class DuckCapsule : MonoBehaviour {
	public GameObject avatar;
	public GameObject missingDuck;
	public Duck       duck;
	public bool       duckSelected;
	public virtual void SelectDuck(Duck duck) {
		this.duck       = duck;
		duckSelected    = true;

		AvatarImage.GetDuckFullBody(duck.appearance, texture => {
			missingDuck.Deactivate();
			avatar.Activate();
			avatar.GetComponentInChildren<RawImage>().texture = texture;
		}, 512);

		GetComponent<ButtonMivoza>().Select();
	}

	public virtual void Click() {
		if (DuckChooser.instance) {
			DuckChooser.instance.Close();
			return;
		}
	}
}
