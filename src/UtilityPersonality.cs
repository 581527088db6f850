using UnityEngine;
using Mivoza;

/// <summary>
/// Holds the utilities for the general characteristics of the duck.
///
/// Each duck must possess one of these, therefore these are all created via the Unity editor.
/// Therefore only one instance per duck, therefore is a scriptable object.
/// </summary>
[CreateAssetMenu(fileName = "UtilityBlock", menuName = "ScriptableObjects/TheFlock/UtilityPersonality")]
public class UtilityPersonality : ScriptableObject
{
	/// <summary>
	/// Score multiplier for the current task.
	/// </summary>
	public float currentTaskMultiplier;
	/// <summary>
	/// A constant score which the duck won't do unless its the highest.
	/// For example they will never stay still unless they have no utilities which are greater.
	/// </summary>
	public float directTaskScore;
	
	/// <summary>
	/// The utility curves with respect to how the duck walks between points.
	/// </summary>
	public UtilityBlock distanceUtility;
	/// <summary>
	/// The utility curves with respect to how much the duck needs resources.
	/// </summary>
	public UtilityBlock resourceUtility;
	/// <summary>
	/// The utility curves with respect to how much the duck feels like training.
	/// </summary>
	public UtilityBlock trainingUtility;
	/// <summary>
	/// A block that affects how the duck generally evaluates utility based on constant values to do with its personality.
	/// </summary>
	public UtilityBlock coreUtility;
	/// <summary>
	/// The utility curves with respect to how much the duck feels like building stuff.
	/// </summary>
	public UtilityBlock constructionUtility;
}
