/*
 * Drives a duck's talking animation. StartTalking stores a speech-bubble callback and rolls a
 * random expression. Each expression plays an avatar expression, schedules the bubble, may
 * cross-fade an animator state and cycles mouth textures for a random duration. It then waits and
 * rolls again for as long as talking continues. StopTalking clears the expression, stops both
 * pending routines and ends that loop. While isAnimatingMouth is set, further StartTalking calls
 * are ignored, so StopTalking must run before a new bubble callback can be supplied.
 */
using System;
using System.Linq;
using UnityEngine;
using Mivoza;

public class DuckTalking : MonoBehaviour {
	enum State {
		Idle,
		Happy,
		Sad,
		Shocked,
		Suspicious,
	}

	public SkinnedMeshRenderer headRenderer;
	public Texture2D[] neutralMouthSprites;
	public Texture2D[] sadMouthSprites;
	public Texture2D[] happyMouthSprites;
	public string mouthRendererPropertyName = "_Beak";
	
	Animator animator;
	
	State state;
	int activeMouthSpriteIndex;
	float timeSinceLastMouthSpriteSwap;
	bool isAnimatingMouth;

	DropTable<Action> mouthAnimation;
	DropTable<Texture2D[]> mouthSprites;

	Avatar avatar;
	Action<TalkativeAIDuck.ThoughtPositivity> speechBubble;

	Co.Routine mouthRoutine;
	Co.Routine bubbleRoutine;

	public TalkativeAIDuck talkativeAIDuck;

	void Awake() {
		// Pairs each mouth sprite set with a number (50, 40, 10); the idle entry below rolls from
		// this table on every use, so its mouth frames vary between runs.
		mouthSprites = new DropTable<Texture2D[]>((happyMouthSprites, 50), (neutralMouthSprites, 40), (sadMouthSprites, 10));
		animator = GetComponent<Animator>();
		// Five expression entries; the idle entry's 50 equals the other four combined (4 × 12.5).
		mouthAnimation = new DropTable<Action>(
			(() => UpdateMouth(mouthSprites.Roll(), f => avatar.ResetExpression(), "IdleArmSwing", State.Idle, TalkativeAIDuck.ThoughtPositivity.Neutral), 50),
			(() => UpdateMouth(happyMouthSprites, f => avatar.Happy(f), "ExpressionHappy", State.Happy, TalkativeAIDuck.ThoughtPositivity.Positive), 12.5f),
			(() => UpdateMouth(sadMouthSprites, f => avatar.Upset(f), "ExpressionSad", State.Sad, TalkativeAIDuck.ThoughtPositivity.Negative), 12.5f),
			(() => UpdateMouth(neutralMouthSprites, f => avatar.Hurt(f), "ExpressionShocked", State.Shocked, TalkativeAIDuck.ThoughtPositivity.Negative), 12.5f),
			(() => UpdateMouth(neutralMouthSprites, f => avatar.Nervous(f), "ExpressionSuspicious", State.Suspicious, TalkativeAIDuck.ThoughtPositivity.Neutral), 12.5f)
		);

		// The lambdas above read avatar only when invoked, so assigning it after building the
		// table still precedes their use.
		avatar = GetComponent<Avatar>();
	}

	void UpdateMouth(Texture2D[] mouthSprites, Action<float> expression, string animation, State newState, TalkativeAIDuck.ThoughtPositivity thoughtPositivity) {
		// The duration always comes from the ExpressionHappy clip length. For example, a 1 s clip
		// gives a duration between 1.5 and 2.5 s.
		var originalDuration = animator.runtimeAnimatorController.animationClips.First(c => c.name == "ExpressionHappy").length;
		var duration = UnityEngine.Random.Range(originalDuration + 0.5f, originalDuration + 1.5f);
		expression(duration);
		// The bubble fires a fifth of the way in, e.g. 0.4 s for a 2 s duration.
		bubbleRoutine = Co.Wait(duration / 5f).Then(() => speechBubble(thoughtPositivity));
		if (isAnimatingMouth == false) {
			return;
		}
		// Cross-fades only when the expression changes and the duck is not swimming. While
		// swimming, state stays unchanged, so the next roll of the same expression out of water
		// still cross-fades.
		if (this.state != newState && talkativeAIDuck.movement.duckAIMovementControl.aiAnimationControl.state != DuckAIAnimationControl.State.Swimming) {
			this.state = newState;
			animator.CrossFadeInFixedTime(animation, 0.2f);
		}
		if (isAnimatingMouth == false) {
			return;
		}
		mouthRoutine = Co
			.DoForDuration(duration, () => {
				if (Game.sceneName != "The Flock") {
					return;
				}
				// Advances one frame once more than 0.15 s has accumulated. The index wraps, so
				// with 3 sprites index 2 goes to 0. Because RestartTalking resets the index to 0,
				// the first frame shown is index 1.
				if (timeSinceLastMouthSpriteSwap > 0.15f) {
					activeMouthSpriteIndex = (activeMouthSpriteIndex + 1) % mouthSprites.Length;
					headRenderer.material.SetTexture(mouthRendererPropertyName, mouthSprites[activeMouthSpriteIndex]);
					timeSinceLastMouthSpriteSwap = 0;
				} else {
					timeSinceLastMouthSpriteSwap += Time.deltaTime;
				}
			})
			.Then(avatar.ResetExpression)
			.Wait(UnityEngine.Random.Range(0.5f, 1.5f))
			.Then(() => {
				// StopTalking clears the flag, which ends the roll-again loop here.
				if (isAnimatingMouth) {
					RestartTalking();
				}
			});
	}

	void RestartTalking() {
		activeMouthSpriteIndex = 0;
		timeSinceLastMouthSpriteSwap = 0;
		isAnimatingMouth = true;
		mouthAnimation.Roll()();
	}
	
	/// <summary>
	/// Ignored while already talking, so the current bubble callback is kept.
	/// </summary>
	public void StartTalking(Action<TalkativeAIDuck.ThoughtPositivity> inSpeechBubble) {
		if (isAnimatingMouth) {
			return;
		}
		speechBubble = inSpeechBubble;
		RestartTalking();
	}
	
	public void StopTalking() {
		if (!isAnimatingMouth) {
			return;
		}
		avatar.ResetExpression();
		if (mouthAnimation != null && mouthRoutine.running) {
			mouthRoutine.Stop();
		}
		if (bubbleRoutine != null && bubbleRoutine.running) {
			bubbleRoutine.Stop();
		}
		isAnimatingMouth = false;
	}
}
