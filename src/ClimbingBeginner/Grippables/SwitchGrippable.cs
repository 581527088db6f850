/*
 * Makes a grip that flips between usable and unusable on every frame the duck jumps. Start presets
 * isGrippable to the opposite of startOn so that the first ToggleGrip lands on startOn. Each
 * toggle swaps the collider and visuals, drops the duck if it was holding on when switched off,
 * and swings the dial with sparks for 0.2 s.
 */
using UnityEngine;
using UnityEngine.VFX;
using Mivoza;

namespace ClimbingBeginner.Grippables
{
public class SwitchGrippable : Grippable
{
	public GameObject dial;
	public VisualEffect sparks;
	public GameObject onGrip;
	public GameObject offGrip;
	
	public bool startOn = true;
	private bool isGrippable;

	private Color onColor;

	private ClimbingBeginnerDuck player => ClimbingBeginnerDuck.instance;
	private Collider2D gripCollider;
	protected override void Start()
	{
		base.Start();
		gripCollider = GetComponent<Collider2D>();
		isGrippable = !startOn;
		sparks.Stop();
		ToggleGrip();
	}
	protected override void UpdateAlways()
	{
		if (player.hasJumpedThisFrame)
		{
			ToggleGrip();
		}
	}
	private void ToggleGrip()
	{
		isGrippable = !isGrippable;
		gripCollider.enabled = isGrippable;
		
		onGrip.SetActive(isGrippable);
		offGrip.SetActive(!isGrippable);

		if (!isGrippable && isBeingGripped)
		{
			player.RemoveGrip();
		}

		sparks.Play();
		
		Co.Animate(0.2f, f =>
		{
			dial.transform.localRotation = Quaternion.Euler(Vector3.forward * (f.Lerp(-60, 60) * (isGrippable ? -1 : 1)));
		}, Co.Ease.OutElastic).Then(() => sparks.Stop());
	}
}
}
