/*
 * Per-duck utility state. Start binds the DuckAI and marks it Running, and the FindUtilityScores
 * coroutine then refreshes utilityItems from AIUtilityCalculator at random intervals.
 * GetBestInteractable returns the first entry if its score is meaningful. Setting state to Stopped
 * makes the next calculation clear the list and makes GetBestInteractable return null.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using JetBrains.Annotations;
using UnityEngine;

[System.Serializable]
public class DecisionMaking
{
    public AIState _state;
    public AIState state
    {
        get => _state;
        set => _state = value;
    }
    
    public UtilityPersonality utilityPersonality;
    
    public enum AIState
    {
        Running,
        Stopped
    }
    
    /// <summary>
    /// This contains all the Utility items for this duck, meaning all objects within zone of influence. This is created in `CalculateUtilities`
    /// </summary>
    public List<FlockUtilityObject> utilityItems { get; private set; }

    internal DuckAI duckAi;

    /// <summary>
    /// Must run before any other call, because utilityItems is only created here.
    /// </summary>
    public void Start(DuckAI inDuckAI)
    {
        utilityItems = new List<FlockUtilityObject>();
        
        duckAi = inDuckAI;
        state = AIState.Running;
        timeToCalculate = UnityEngine.Random.value > 0.5f;
    }

    List<FlockUtilityObject> flockUtilityObjects = new List<FlockUtilityObject>();
    bool timeToCalculate = true;
    public IEnumerator FindUtilityScores()
    {
        while (true)
        {
            CalculateUtilities(true);
            // The real-time wait of 0.2 to 0.75 seconds is unaffected by the time scale.
            yield return new WaitForSecondsRealtime(UnityEngine.Random.Range(0.2f, 0.75f));
        }
    }

    public void CalculateUtilities(bool useTaskTarget)
    {
        if (state == AIState.Running)
            utilityItems = AIUtilityCalculator.CalculateUtilities(duckAi, utilityPersonality, useTaskTarget, duckAi.debugAiCalculator, ref flockUtilityObjects);
        else
        {
            utilityItems.Clear();
        }
    }
    
    public List<FlockUtilityObject> GetUtilityItems()
    {
        return utilityItems;
    }

    [CanBeNull]
    public FlockUtilityObject GetBestInteractable()
    {
        if (state == AIState.Stopped) return null;

        if (utilityItems.Count == 0)
        {
            return null;
        }
        
        // A first entry scoring 0.0001 or less counts as nothing worth doing.
        if (utilityItems[0].score <= 0.0001f)
        {
            return null;
        }

        return utilityItems[0];
    }
}
