/*
 * Plays the named Animator state on Awake and sets the Animator's playback speed from the speed
 * field.
 */
using UnityEngine;

[RequireComponent(typeof(Animator))]
public class BasicSetAnimation : MonoBehaviour
{
   public string setAnimation;

	
	private Animator animator;
	void Awake()
	{
		animator = GetComponent<Animator>();
		animator.Play(setAnimation);
		animator.speed = speed;
	}
	public float speed = 1;
}
