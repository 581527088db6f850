/*
 * Pairs an interactable with a mutable score that starts at 1 and an extraData value that starts
 * at -1; the score can be multiplied, added to, overwritten, reset to 1 or set to 10 by
 * SetTaskAsDirected.
 */
using UnityEngine;
using Random = UnityEngine.Random;

public class FlockUtilityObject
{
    public AIDuckInteractable flockObject { get; private set; }
    public float score { get; private set; }

    public FlockUtilityObject(AIDuckInteractable inFlockObject){
        flockObject = inFlockObject;
        score = 1;
        extraData = -1;
    }

    public void UpdateScore(float scoreMultiplier){
        score *= scoreMultiplier;
    }

    public void AddToScore(float value){
        score += value;
    }

    public void SetTaskAsDirected(){
        score = 10;
    }

    public void SetScore(float value)
    {
        score = value;
    }

    public void ResetScore(){
        score = 1;
    }

    public int extraData { get; set; }
}
