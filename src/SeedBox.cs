/*
 * Stores crop seeds as stacks keyed by seed id. Ducks take or return one seed at a time, and the
 * seed menu moves whole stacks in and out. Every change to the stacks is followed by
 * SaveFlockObject, so the saved state follows each take or add. Each frame the box sprite is
 * chosen from how full the box is. Clicking the box opens either the construction editor or a
 * context menu leading to the seed menu.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Mivoza;

public class SeedBox : ItemStorageBuilding
{
    public Sprite emptySeedBox;
    public Sprite quarterSeedBox;
    public Sprite halfSeedBox;
    public Sprite threeQuarterSeedBox;
    public Sprite fullSeedBox;

    /// <summary>
    /// Maps a seed id to its stack, and each Seed carries its own stackCount. An entry is removed,
    /// not left at zero, when its last seed is taken.
    /// </summary>
    internal Dictionary<int, Seed> cropSeeds { get; private set; }
    /// <summary>
    /// Used only for the fill sprite, where capacity counts as five stacks of maxSeedCount, so 10
    /// gives 50 seeds.
    /// </summary>
    public int maxSeedCount = 10;

    public Transform menuPoint;
    public SpriteRenderer image;

    public AudioClip takeSound;

    protected override void Awake()
    {
        base.Awake();
        // A dictionary that is already set, for example by LoadSeeds, is kept so its stacks are
        // not discarded.
        if (cropSeeds == null)
        {
            cropSeeds = new Dictionary<int, Seed>();
        }
    }
    
    public override FlockNeed GetFlockNeed()
    {
        // While the building site is active the box asks for construction; after that it counts as
        // a food need.
        return isBuildingSiteActive 
            ? FlockNeed.Construction
            : FlockNeed.Food;
    }

    protected void Update()
    {
        float seedCount = 0;
        if (cropSeeds.Count == 0)
        {
            image.sprite = emptySeedBox;
            return;
        }

        foreach (KeyValuePair<int, Seed> crop in cropSeeds)
        {
            seedCount += crop.Value.stackCount;
        }

        // Total seeds over capacity: with maxSeedCount 10 and 20 seeds this is 20/50 = 0.4, which
        // picks the half sprite. A box holding any seeds never shows the empty sprite, and above 1
        // the sprite is left as it was.
        float seedPercent = seedCount / (5 * maxSeedCount);
        if (seedPercent < 0.25f)
        {
            image.sprite = quarterSeedBox;
            return;
        }
        if (seedPercent < 0.5f)
        {
            image.sprite = halfSeedBox;
            return;
        }
        if (seedPercent < 0.75f)
        {
            image.sprite = threeQuarterSeedBox;
            return;
        }

        if (seedPercent <= 1f)
        {
            image.sprite = fullSeedBox;
        }
    }

    public void LoadSeeds(List<SeedSerialized> seeds)
    {
        // Replaces any existing stacks, and a null list leaves the box empty. A duplicate id in
        // the list makes Add throw.
        cropSeeds = new Dictionary<int, Seed>();
        if (seeds == null)
        {
            return;
        }
        foreach (var seed in seeds)
        {
            cropSeeds.Add(seed.id, new Seed(seed.id, seed.stackCount));
        }
    }
    
    public Seed GetRandomSeed()
    {
        KeyValuePair<int, Seed> kvp;
        // With several stacks one is picked by the Random extension; with exactly one, that one is
        // used.
        if (cropSeeds.Count > 1)
        {
            kvp = cropSeeds.Random();
        }
        else if (cropSeeds.Count == 1)
        {
            kvp = cropSeeds.First();
        }
        else
        {
            Debug.LogError("How did we get here when we have no seeds");
            return null;
        }
        
        // The stored Seed object itself is returned. Its entry is removed when this was the last
        // seed, otherwise its count drops by one.
        Seed seed = kvp.Value;
        if (seed.stackCount == 1)
        {
            cropSeeds.Remove(kvp.Key);
        }
        else
        {
            seed.stackCount--;
        }

        SaveFlockObject();
        return seed;
    }

    public int TakeSeeds(Seed seed, int maxSeedStack)
    {
        if (seed == null)
        {
            return 0;
        }
        if (!cropSeeds.ContainsKey(seed.id))
        {
            return 0;
        }
        
        int currentSeedCount = cropSeeds[seed.id].stackCount;
        // Takes at most maxSeedStack. With 7 stored and a limit of 5, 2 stay and 5 are returned;
        // with 3 stored, the entry is removed and 3 are returned.
        if (currentSeedCount <= maxSeedStack)
        {
            Debug.Log("No more seeds");
            cropSeeds.Remove(seed.id);
            SaveFlockObject();
            return currentSeedCount;
        }
        
        cropSeeds[seed.id].stackCount = currentSeedCount - maxSeedStack;
            
        SaveFlockObject();
        return maxSeedStack;
    }

    public void AddSeeds(Seed seed, int count)
    {
        // An existing stack grows in place. A new id gets a fresh Seed holding only the id and
        // count, so the caller's object is not stored.
        if (cropSeeds.TryGetValue(seed.id, out var cropSeed))
        {
            cropSeed.stackCount += count;
            SaveFlockObject();
            return;
        }
        cropSeeds.Add(seed.id, new Seed(seed.id, count));
        SaveFlockObject();
    }

    public bool HasSeeds()
    {
        return cropSeeds.Count > 0;
    }

    public bool TryAddSeed(Seed newSeed)
    {
        // Existing stacks are capped at 99 for single-seed returns, while a new id is always
        // accepted.
        if (cropSeeds.TryGetValue(newSeed.id, out var existingSeed))
        {
            if (existingSeed.stackCount < 99)
            {
                AddSeeds(newSeed, 1);
                return true;
            }
            return false;
        }
        AddSeeds(newSeed, 1);
        return true;
    }
    
    protected override void DuckInteract(DuckAI duckAI, bool directed, int extraData = -1)
    {
        // A duck with empty hands takes one random seed; a duck already carrying a seed puts it
        // back.
        if (duckAI.seed == null)
        {
            duckAI.taskManager.StartAction(DuckAI.State.Taking, directed, this);
            
            duckAI.seed = GetRandomSeed();
            duckAI.LookAt(transform.position);
            Co.Animate(0.5f, f =>
            {
                // Perlin noise mapped to ±12 degrees and scaled by the animation progress f
                // wobbles the box sprite for half a second.
                float mod = Mathf.PerlinNoise(Time.time * 8, 0).Lerp(-12, 12) * f;
                image.transform.SetLocalRotation(mod);
            });
            DuckAnimation.PlayFlockClip(takeSound, gameObject);
        }
        else
        {
            // If this box refuses the seed, it goes to the first other seed box that accepts it,
            // or else into the player's inventory.
            if (!TryAddSeed(duckAI.seed))
            {
                foreach (var flockObject in ConstructionManager.instance.spawnedFlockObjects)
                {
                    if (flockObject is SeedBox seedBox && seedBox.TryAddSeed(duckAI.seed))
                    {
                        // Returning here skips the delayed base interaction below, even for a
                        // directed duck.
                        return;
                    }
                }
                Inventory.AddItem(new Seed(duckAI.seed.id, 1));
            }
        }

        // A directed duck moves on to the base interaction after a half-second wait, the same
        // length as the wobble.
        if (directed)
        {
            Co.Wait(0.5f).Then(() => base.DuckInteract(duckAI, true, extraData));
        }
    }

    protected override bool FindSomethingToDo(DuckAI duckAI, bool directed, int extraData = -1, bool kickOffDuck = false)
    { 
        bool flockIncoming = false;
        // Only a box holding seeds sends a duck out: the first farming patch that is raked and has
        // no important duck assigned gets it.
        if (HasSeeds())
        {
            foreach (var flockObject in ConstructionManager.instance.spawnedFlockObjects)
            {
                if (flockObject is FarmingPatchFlockObject farmingPatch)
                {
                    if (farmingPatch.IsAssignedDuckImportant() || farmingPatch.stage != FarmingPatchFlockObject.CropStage.Raked)
                    {
                        if(farmingPatch.IsAssignedDuckImportant())
                        {
                            flockIncoming = true;
                        }
                        continue;
                    }
                    farmingPatch.AIDuckInteract(duckAI, directed, extraData);
                    return true;
                }
            }

            // If a patch was skipped because an important duck is assigned, the search runs once
            // more with kickOffDuck set, which stops further recursion; false is returned either
            // way.
            if (flockIncoming && !kickOffDuck)
            {
                FindSomethingToDo(duckAI, directed, extraData, true);
            }
        }

        return false;
    }

    public override void Click()
    {
        if (TheFlockManager.instance.state != TheFlockManager.State.FlockMenu)
            return;

        if (isBuildingSiteActive)
        {
            OpenConstructionEditMenu(contextPosition);
            return;
        }
        
        ContextMenu.Show(
            contextPosition,
            title: name,
            ("Open", OpenSeedMenu),
            ("Edit", () => OpenEditMenu(contextPosition)));
    }

    void OpenSeedMenu()
    {
        // The popup is opened first, and only then is this box linked to it.
        var seedMenu = new SeedMenu();
        TheFlockManager.instance.OpenPopUp(seedMenu, TheFlockManager.State.SeedMenuOpen);
        seedMenu.LinkSeedBox(this);
    }

    protected virtual Vector3 contextPosition => menuPoint.transform.position;

    public override void MouseEnter()
    {
        // The _ShowBorder shader property toggles an outline on the sprite's material; the child
        // highlight is used only if one exists.
        image.material.SetInt("_ShowBorder", 1);
        GetComponentInChildren<DrawHighlight>()?.WhiteHighlight();
    }

    public override void MouseExit()
    {
        image.material.SetInt("_ShowBorder", 0);
        GetComponentInChildren<DrawHighlight>()?.RemoveWhiteHighlight();
    }
}
