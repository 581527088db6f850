using System.Collections.Generic;
using UnityEngine;
using Mivoza;

/// <summary>
/// Block which holds the utility curves for different needs.
///
/// For example needs are a running path, resource point, and wins at training centres.
///
/// Created as a scriptable object, as it is constant data.
/// </summary>
[CreateAssetMenu(fileName = "UtilityBlock", menuName = "ScriptableObjects/TheFlock/UtilityBlock")]
public class UtilityBlock : ScriptableObject
{
	/// <summary>
	/// A reference sectioned off utility curves.
	/// 
	/// Different blocks can hold the same utility curve object and have a different block influence... where it evaluates utility different based on things about the duck and its surroundings.
	/// </summary>
	[Range(0f, 1f)] public float blockInfluence;
	/// <summary>
	/// A list of utility values curves.
	/// For example needs are a running path, resource point, and wins at training centres.
	/// </summary>
	public List<UtilityItem> utilityItems;

	/// <summary>
	/// Evaluates the utility for a specific utility item.
	/// </summary>
	public float EvaluateUtility(UtilityItem utilityItem, float x, bool useInUseCurve)
	{
		// The item does not have to belong to this block's list; this block's influence is applied
		// to whatever item is passed in.
		return utilityItem.Evaluate(x, blockInfluence, useInUseCurve);
	}
	
	/// <summary>
	/// Evaluates the utility for the first utility item.
	/// </summary>
	public float EvaluateUtility(float x, bool useInUseCurve = false)
	{
		// Uses only the first item and throws if utilityItems is empty.
		return utilityItems[0].Evaluate(x, blockInfluence, useInUseCurve);
	}
}
