/*
 * Tracks a zone's targets: Awake links each child target back to the zone, ZoneStarted trims them
 * at random down to the difficulty, and once hits reach the number of remaining targets the zone
 * stops shooting, clears arrows, opens its door and asks the manager for the next level.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using Mivoza;

public class ArcheryZone : MonoBehaviour
{
    List<ArcheryTarget> targets;
    int totalHitsNeeded;

    int hits;
    Animator animator;

    public AudioClip doorOpen;
    
    void Awake()
    {
        targets = GetComponentsInChildren<ArcheryTarget>().ToList();

        foreach (ArcheryTarget target in targets)
            target.GetComponent<ArcheryTarget>().archeryZone = this;

        animator = GetComponentInChildren<Animator>();
    }

    public void ZoneStarted(int difficulty)
    {
        // With six targets and difficulty four, two are destroyed and four hits are needed; a
        // difficulty at or above the target count removes none.
        int targetsToRemove = targets.Count - difficulty;

        for (int i = 0; i < targetsToRemove; i++)
        {
            RemoveRandom();
        }

        // The hit goal stays zero until ZoneStarted runs, so this call must come before any hit.
        totalHitsNeeded = targets.Count;
    }

    public void RemoveRandom()
    {
        ArcheryTarget target = targets.Random();

        targets.Remove(target);
        Destroy(target.gameObject);
    }

    public void TargetHit(ArcheryTarget archeryTarget)
    {
        hits++;

        if (hits >= totalHitsNeeded)
            ZoneFinished();
    }

    public void ZoneFinished()
    {
        DuckBow.instance.shootDisabled = true;
        DuckBow.instance.RemoveAllArrows();

        Mivoza.SFX.PlayClip(doorOpen, false).volume = 1.5f;
        animator.SetBool("Open", true);

        ArcheryManager.instance.NewLevel();
    }
}
