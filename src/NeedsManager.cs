/*
 * Drains one duck's needs each frame at a rate tied to the day length, and adds values to a need
 * on request. NeedAlert holds three independent alert flags. NeedsManager does nothing until
 * SetDuck has been called.
 */
using UnityEngine;
using Mivoza;

/// <summary>
/// The three flags start false, and ResetAll clears all of them.
/// </summary>
public class NeedAlert
{
    public bool minor { get; set; }
    public bool major { get; set; }
    public bool critical { get; set; }

    public NeedAlert()
    {
        minor = false;
        major = false;
        critical = false;
    }

    public void ResetAll()
    {
        minor = false;
        major = false;
        critical = false;

    }


}

public class NeedsManager : MonoBehaviour
{
    Duck duck;

    Duck.Attributes attributes;

    DuckAI duckAI;
    /// <summary>
    /// Guards UpdateNeeds until SetDuck provides the duck and its AI.
    /// </summary>
    bool duckSet;

    public bool fellAsleepOutside;

    float dayLength;

    void Start()
    {
        dayLength = TimeManager.instance.fullDayLength;
    }

    void Update()
    {

        UpdateNeeds();


    }

    public void SetDuck(Duck inDuck, DuckAI inDuckAI)
    {
        duckAI = inDuckAI;
        duck = inDuck;
        duckSet = true;

        attributes = duck.attributes;
    }

    void UpdateNeeds()
    {
        if (!duckSet) return;
        // All needs stay frozen while the duck is training at school.
        if (duck.isTrainingInSchool)
            return;

        // One full day drains a need by 1. For example, with a dayLength of 600 and a deltaTime of
        // 0.02, reduceAll is about -0.0000333.
        var reduceAll = -(1f / dayLength * Time.deltaTime);

        HandleSleepiness(reduceAll);

        if (duckAI.state != DuckAI.State.Sleeping) // Don't add happiness if sleeping... Cheeky
        {
            // With more than one duck in the flock, happiness drains twice as fast.
            HandleHappiness(TheFlockManager.instance.duckAIs.Count > 1 ? reduceAll * 2 : reduceAll);
        }


        // Hunger drains at a fifth of the base rate if a cooking pot exists, otherwise at a tenth.
        attributes.AddHunger(ConstructionManager.instance.hasCookingPot ? reduceAll / 5 : reduceAll / 10);
        attributes.AddToilet(reduceAll);


    }




    void HandleSleepiness(float dayReduce)
    {
        if (duckAI.state != DuckAI.State.Sleeping)
        {
            // Any awake frame clears the asleep-outside flag.
            fellAsleepOutside = false;

            attributes.AddSleepiness(dayReduce);
            return;
        }

        if (fellAsleepOutside)
        {
            // When asleep outside, sleepiness rises at half the night-length rate, and the duck
            // starts moving once it reaches 0.5.
            attributes.AddSleepiness(1 / TimeManager.instance.GetNightLength() * Time.deltaTime * 0.5f);
            if (attributes.sleepiness >= 0.5f)
            {
                duckAI.movement.StartMoving(false);
            }
        }
    }

    void HandleHappiness(float dayReduce)
    {

            attributes.AddHappiness(dayReduce);
        
    }

    /// <summary>
    /// Adds a value to one of four needs, and any other need is ignored.
    /// </summary>
    public void AddNeedData(FlockNeed eFlockNeed, float value)
    {

        switch (eFlockNeed)
        {
            case FlockNeed.Toilet:
                attributes.AddToilet(value);
                break;
            case FlockNeed.Sleep:

                attributes.AddSleepiness(value);
                break;
            case FlockNeed.Hunger:
                attributes.AddHunger(value);

                break;
            case FlockNeed.Happiness:
                attributes.AddHappiness(value);
                break;

            default:
                break;
        }

    }




}
