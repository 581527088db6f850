/*
 * Sign shown only when the camera is at x 22 or beyond, in default duck and flock states, outside
 * build mode, with no HUD menu open.
 */
using Sirenix.Utilities;
using UnityEngine;
using UnityEngine.SceneManagement;
using Mivoza;

public class BuildSign : SignUI
{
	public override bool ShowSign()
	{
		if (CameraFinder.main.transform.position.x < 22) return false;
		if (FlockCamera.instance.state != FlockCamera.State.DefaultDuck || TheFlockManager.instance.state != TheFlockManager.State.Flock) return false;
		if (FlockCamera.instance.buildMode) return false;
		if (HUD.isMenuOpen) return false;
		return true;
	}

	public void Build()
	{
		TheFlockManager.instance.OpenUpgradeMenu();
	}
}
