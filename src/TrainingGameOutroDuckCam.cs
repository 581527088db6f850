/*
 * Renders a child Avatar through a child camera into that camera's RenderTexture. Awake registers
 * the static instance, caches the avatar and deactivates the object. GetDuckAvatarAsTexture
 * disables the listed movement scripts, copies the main duck's appearance, sets the water line to
 * -99 and plays "Stand" before returning the texture.
 */
using System.Collections.Generic;
using UnityEngine;
using Sirenix.OdinInspector;
using TMPro;
using static Avatar;
using Mivoza;
using static Duck;


[System.Obsolete("Replaced by AvatarImage. You can delete this game object")]
public class TrainingGameOutroDuckCam : MonoBehaviour
{
	public static TrainingGameOutroDuckCam instance;

	public List<MonoBehaviour> movementScripts;

	private Camera renderCam => GetComponentInChildren<Camera>(true);
	private RenderTexture renderTexture => renderCam.targetTexture;

	private Avatar duckAvatar;
	private Animator duckAnimator => duckAvatar.gameObject.GetComponent<Animator>();

	private void Awake()
	{
		instance = this;
		duckAvatar = GetComponentInChildren<Avatar>();
		gameObject.SetActive(false);
	}

	public RenderTexture GetDuckAvatarAsTexture()
	{
		movementScripts.ForEach(script => {
			script.enabled = false;
		});

		duckAvatar.SetAppearance(Avatar.mainDuckAvatar.appearance);
		duckAvatar.SetWaterLine(-99);


		duckAnimator.Play("Stand");

		duckAvatar.blinkingEnabled = true;

		return renderTexture;
	}

	public void HappyDuck()
	{
		duckAvatar.Happy(1);
	}

	public void UpsetDuck()
	{
		duckAvatar.Upset(5);
	}
}
