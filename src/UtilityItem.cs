using System;
using UnityEngine;
using Mivoza;

/// <summary>
/// Utlity for a need. For a need item the priority is evaluated.
/// </summary>
[Serializable]
public class UtilityItem
{
	/// <summary>
	/// World knowledge which the duck wants to satisfy.
	/// For example needs are a running path, resource point, and wins at training centres.
	/// </summary>
	public FlockNeed need;
	public FlockNeed[] secondaryLinkedNeeds;

	/// <summary>
	/// A limit, which sets how much of the total duck state the need wants to achieve.
	/// For example the need might be that they want at least 25 resources, so 25 is the max value.
	/// </summary>
	public int maxValue;
	/// <summary>
	/// A curve to evaluate utility by passing in how much the duck has of the need.
	/// Then given the current state of the duck and world evaluate the utility.
	/// </summary>
	public AnimationCurve curve;

	/// <summary>
	/// Indicates whether an additional curve should be used to calculate the score.
	/// inUse curve must be set.
	/// </summary>
	public bool useInUseCurve;

	/// <summary>
	/// The second curve, used to focus on other aspects when the duck is in line for the task.
	/// </summary>
	public AnimationCurve inUseCurve;
	
	/// <summary>
	/// Evaluates the score for this need.
	/// </summary>
	/// <param name="x">how much of the need the duck currently has</param>
	/// <param name="blockInfluence">Evaluates utility different based on things about the duck and its surroundings.</param>
	/// <returns>The calculated score.</returns>
	public float Evaluate(float x, float blockInfluence, bool inUse)
	{
		// Input above maxValue clamps to 1 and negative input clamps to 0. A maxValue of 0 divides
		// by zero, giving infinity or NaN before the clamp.
		x = (x / maxValue).Clamp(0f, 1f);
		// The in-use curve is only used when the caller asks for it and the item enables it, so
		// inUseCurve must be set whenever useInUseCurve is true.
		if (!inUse || !useInUseCurve)
		{
			return Mathf.Lerp(1f, curve.Evaluate(x), blockInfluence);	
		}

		return Mathf.Lerp(1f, inUseCurve.Evaluate(x), blockInfluence);
	}
}
