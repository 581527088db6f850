/*
 * Ranks the interactables a duck could choose next and returns them best first. CalculateUtilities
 * rebuilds the caller's list from the spawned flock objects, plus other talkative ducks when the
 * caller is one. It then runs per-object passes for distance, resource and core needs,
 * construction and training. After those come list-wide tool passes that weigh farm patches,
 * sheds, seed boxes, janitor stations, toilets and food pipes against the tool or seed the duck
 * holds, and finally the current-task adjustment. All passes combine their results through
 * FlockUtilityObject's UpdateScore, AddToScore and SetScore.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Random = UnityEngine.Random;

/// <summary>
/// Keeps no state of its own; each call works only from its arguments, the caller's list and the
/// scene-wide managers, inventory and save data it reads.
/// </summary>
public static class AIUtilityCalculator
{
    /// <summary>
    /// The ref list is cleared and refilled, then replaced by the full sorted list, including
    /// near-zero entries, while the return value is a separate filtered copy. With useTaskTarget
    /// false the task target is null, so no evaluation gets the task flag, but AddFlatValues still
    /// reads the current task directly.
    /// </summary>
    public static List<FlockUtilityObject> CalculateUtilities(DuckAI duckAI, UtilityPersonality utilityPersonality, bool useTaskTarget, bool printDebugLogs, ref List<FlockUtilityObject> flockUtilityObjects)
    {
        if (printDebugLogs)
        {
            Debug.Log("---------------------------------------------------------------");
        }

        if (printDebugLogs)
        {
            Debug.Log("---------------------------------------------------------------");
        }

        if (printDebugLogs)
        {
            Debug.Log("---------------------------------------------------------------");
        }

        // hasStage reports whether any stage object is spawned at all, even one that was not added
        // as a candidate; the training pass uses it to halve duck-to-duck scores.
        ConvertFlockToUtilityObjects(printDebugLogs, duckAI, ref flockUtilityObjects, out bool hasStage);
        // The null-conditional yields null when there is no current task, which makes every later
        // "== taskTarget" comparison false.
        AIDuckInteractable taskTarget = useTaskTarget ? duckAI.taskManager.currentTask?.target : null;

        foreach (FlockUtilityObject flockUtilityObject in flockUtilityObjects)
        {
            AddDistance(duckAI, flockUtilityObject, utilityPersonality, taskTarget, printDebugLogs);
            // The resource block is scored against inventory counts and the core block against the
            // duck's own attributes; the inventory list is rebuilt for each object.
            AddUtilityBlockScore(flockUtilityObject, utilityPersonality.resourceUtility, GetInventoryCounts(), taskTarget, printDebugLogs, duckAI);
            AddUtilityBlockScore(flockUtilityObject, utilityPersonality.coreUtility, GetAttributeCounts(duckAI), taskTarget, printDebugLogs, duckAI);
            AddConstructionScore(flockUtilityObject, utilityPersonality.constructionUtility, taskTarget, printDebugLogs);
            AddTrainingScore(flockUtilityObject, utilityPersonality.trainingUtility, duckAI, utilityPersonality, taskTarget, hasStage);
        }

        // The tool pass works on the whole list at once because shed, seed box and janitor scores
        // depend on how many patches or toilets are among the candidates.
        AddToolScore(flockUtilityObjects, duckAI);
        // Runs after the tool pass, so the current-task adjustment applies on top of whatever that
        // pass left.
        AddFlatValues(duckAI.taskManager.currentTask, flockUtilityObjects, utilityPersonality, printDebugLogs);

        // OrderByDescending is stable, so objects with equal scores keep their conversion order:
        // flock objects first, then ducks.
        flockUtilityObjects = flockUtilityObjects.OrderByDescending(x => x.score).ToList();

        if (printDebugLogs)
        {
            Debug.Log("------------ FINAL --------------");
            foreach (FlockUtilityObject flockUtilityObject in flockUtilityObjects)
            {
                Debug.Log($"FlockItem {flockUtilityObject.flockObject.name} score {flockUtilityObject.score}");
            }
        }

        if (printDebugLogs)
        {
            Debug.Log("---------------------------------------------------------------");
        }

        if (printDebugLogs)
        {
            Debug.Log("---------------------------------------------------------------");
        }

        if (printDebugLogs)
        {
            Debug.Log("---------------------------------------------------------------");
        }

        // Entries scoring below 0.01 are dropped from the returned list, so anything fed a zero by
        // the passes above ends up here.
        return flockUtilityObjects.Where(x => x.score >= 0.01f).ToList();
    }

    /// <summary>
    /// Builds one entry per core need, keyed for the Single lookup in AddUtilityBlockScore, so each
    /// need must appear exactly once.
    /// </summary>
    private static List<(FlockNeed, float)> GetAttributeCounts(DuckAI duckAI)
    {
        List<(FlockNeed, float)> attributes = new();
        Duck.Attributes duckAttributes = duckAI.GetDuck().attributes;
        attributes.Add((FlockNeed.Happiness, duckAttributes.happiness));
        attributes.Add((FlockNeed.Hunger, duckAttributes.hunger));
        attributes.Add((FlockNeed.Sleep, duckAttributes.sleepiness));
        attributes.Add((FlockNeed.Toilet, duckAttributes.toilet));
        // GetLevel yields an int here, so this is integer division: level 0 gives 100/100 = 1,
        // while any level from 1 to 100 gives 0.
        int LowLevelEnergyBoost = (100 - duckAI.GetDuck().stats.GetLevel(Duck.Skill.Energy)) / 100;
        // With hunger 0.6 at Energy level 5 the value is 0.3 + 0 = 0.3; at level 0 it becomes 0.3
        // + 2 = 2.3.
        attributes.Add((FlockNeed.HungerEnergy, (duckAttributes.hunger * 0.5f) + (LowLevelEnergyBoost * 2)));
        return attributes;
    }

    /// <summary>
    /// Handles the two Speaking targets: a stage scored through its own best interactable, and
    /// another talkative duck scored by skill gap and distance. Objects of any other type pass
    /// through untouched.
    /// </summary>
    private static void AddTrainingScore(FlockUtilityObject flockUtilityObject, UtilityBlock trainingPersonality, DuckAI duckAI, UtilityPersonality utilityPersonality, AIDuckInteractable taskTarget, bool hasStage)
    {
        if (flockUtilityObject.flockObject.GetFlockNeed() == FlockNeed.Speaking && flockUtilityObject.flockObject is StageFlockObject stageFlockObject)
        {
            // GetBestInteractable supplies both the interaction type, stored as extraData for
            // later use, and the raw value to evaluate; a false result feeds 0 instead.
            if (stageFlockObject.GetBestInteractable(duckAI, out int interactionType, out float value))
            {
                flockUtilityObject.extraData = interactionType;
                // A negative interaction type skips the happiness bonus; with happiness 0.5 the
                // bonus is 0.5 × 35 = 17.5 added before evaluation.
                if (interactionType > -1)
                {
                    value += duckAI.GetDuck().attributes.happiness * 35;
                }

                flockUtilityObject.UpdateScore(trainingPersonality.EvaluateUtility(value));
            }
            else
            {
                flockUtilityObject.UpdateScore(0);
            }

        }

        if (flockUtilityObject.flockObject.GetFlockNeed() == FlockNeed.Speaking && flockUtilityObject.flockObject is TalkativeAIDuck talkativeAIDuck)
        {
            // A duck that is currently listening gets no training score at all for other ducks,
            // not even the zeroing checks below.
            if (duckAI.state == DuckAI.State.Listening)
            {
                return;
            }

            // Distance is evaluated again here and multiplied into the skill score, separately
            // from the AddDistance pass.
            float distanceScore = utilityPersonality.distanceUtility.EvaluateUtility(Vector3.Distance(flockUtilityObject.flockObject.transform.position, duckAI.GetTransform().position), flockUtilityObject.flockObject == taskTarget);
            float skillDifferenceScore = trainingPersonality.EvaluateUtility(duckAI.GetDuck().stats.GetSkillDifference(talkativeAIDuck.GetDuck().stats));
            float totalScore = skillDifferenceScore * distanceScore;

            // The partner's sleepiness, toilet and hunger are each checked, and any one below 0.2
            // zeroes the talk score.
            if (talkativeAIDuck.GetDuck().attributes.sleepiness < 0.2f)
            {
                totalScore = 0;
            }

            if (talkativeAIDuck.GetDuck().attributes.toilet < 0.2f)
            {
                totalScore = 0;
            }

            if (talkativeAIDuck.GetDuck().attributes.hunger < 0.2f)
            {
                totalScore = 0;
            }

            // When a stage exists, talking duck to duck is worth half, which leaves the stage the
            // stronger speaking option.
            if (hasStage)
            {
                totalScore *= 0.5f;
            }

            flockUtilityObject.AddToScore(totalScore);

            // Reads the partner's own current best choice; if that beats this score, the partner
            // is assumed unwilling unless its task already targets this duck.
            FlockUtilityObject currentBestInteractable = talkativeAIDuck.decisionMaking.GetBestInteractable();
            // The middle term is a truth check on the target object before it is compared with
            // this duck.
            bool taskingAlready = talkativeAIDuck.taskManager.currentTask != null && talkativeAIDuck.taskManager.currentTask.target && talkativeAIDuck.taskManager.currentTask.target == duckAI;
            if (currentBestInteractable != null && flockUtilityObject.score < currentBestInteractable.score && !taskingAlready)
            {
                flockUtilityObject.UpdateScore(0);
            }

            // A busy partner is ruled out last, regardless of the checks above.
            if (talkativeAIDuck.isBusy)
            {
                flockUtilityObject.UpdateScore(0);
            }
        }
    }

    /// <summary>
    /// Sorts candidates into per-type buckets and hands each bucket to its scorer; the duck's held
    /// tool and seed are read once here.
    /// </summary>
    private static void AddToolScore(List<FlockUtilityObject> flockUtilityObjects, DuckAI duckAI)
    {
        Tool tool = duckAI.cropTool;
        Seed seed = duckAI.seed;
        bool hasTool = tool != null;
        bool hasSeed = seed != null;

        List<(FlockUtilityObject, FarmingPatchFlockObject)> farmingPatchFlockObjects = new();
        List<(FlockUtilityObject, GardenersShed)> gardenersSheds = new();
        List<(FlockUtilityObject, SeedBox)> seedBoxes = new();
        List<(FlockUtilityObject, JanitorStation)> janitorStations = new();
        List<(FlockUtilityObject, ToiletFlockObject)> toilets = new();
        List<(FlockUtilityObject, FoodPipe)> foodPipes = new();

        foreach (FlockUtilityObject flockObject in flockUtilityObjects)
        {
            AIDuckInteractable interactable = flockObject.flockObject;
            // Objects with an active building site are left out of every bucket, so they also do
            // not count towards shed, seed box or janitor totals.
            if (interactable is FlockObject { isBuildingSiteActive: true })
            {
                continue;
            }

            // These checks are independent ifs, so an object matching more than one type lands in
            // each matching bucket.
            if (interactable is FarmingPatchFlockObject farmingPatchFlockObject)
            {
                farmingPatchFlockObjects.Add((flockObject, farmingPatchFlockObject));
            }

            if (interactable is GardenersShed gardenersShed)
            {
                gardenersSheds.Add((flockObject, gardenersShed));
            }

            if (interactable is SeedBox seedBox)
            {
                seedBoxes.Add((flockObject, seedBox));
            }

            if (interactable is JanitorStation janitorStation)
            {
                janitorStations.Add((flockObject, janitorStation));
            }

            if (interactable is ToiletFlockObject toiletFlockObject)
            {
                toilets.Add((flockObject, toiletFlockObject));
            }

            if (interactable is FoodPipe foodPipe)
            {
                foodPipes.Add((flockObject, foodPipe));
            }
        }

        // Patches are scored first; the later scorers read only the patches' own state, never
        // their scores.
        CalculateFarmPatchScores(farmingPatchFlockObjects, tool, hasTool, hasSeed);


        bool currentlyFarmingMode = false;
        bool currentlyToiletFixingMode = false;
        // The modes come from the duck's current task target: farming when it is a patch without
        // an active building site, toilet fixing when it is a broken toilet without one.
        if (duckAI.taskManager.currentTask != null && duckAI.taskManager.currentTask.target)
        {
            AIDuckInteractable task = duckAI.taskManager.currentTask.target;
            currentlyFarmingMode = task is FarmingPatchFlockObject { isBuildingSiteActive: false };
            currentlyToiletFixingMode = task is ToiletFlockObject { isBuildingSiteActive: false, state: ToiletFlockObject.State.Broken };
        }

        CalculateGardenShedScores(farmingPatchFlockObjects, gardenersSheds, tool, hasTool, currentlyFarmingMode);
        CalculateSeedBoxScore(farmingPatchFlockObjects, seedBoxes, hasTool, hasSeed);
        CalculateJanitorShedScores(janitorStations, toilets, tool, hasTool, currentlyToiletFixingMode);
        CalculateFoodPipeScores(foodPipes);
    }

    /// <summary>
    /// A food pipe whose seed kind has a saved count of zero or less is fed a zero.
    /// </summary>
    private static void CalculateFoodPipeScores(List<(FlockUtilityObject, FoodPipe)> foodPipes)
    {
        foreach ((FlockUtilityObject, FoodPipe) tuple in foodPipes)
        {
            if (!tuple.Item2.superSeed && SaveData.profile.basicSeedCount <= 0)
            {
                tuple.Item1.UpdateScore(0);
            }

            if (tuple.Item2.superSeed && SaveData.profile.superSeedCount <= 0)
            {
                tuple.Item1.UpdateScore(0);
            }
        }
    }

    /// <summary>
    /// The order of the branches matters: a duck holding a seed but no tool can still score patches
    /// that need no tool, before the no-tool branch rules out the rest. duckTool is only
    /// dereferenced once hasTool is known true.
    /// </summary>
    private static void CalculateFarmPatchScores(List<(FlockUtilityObject flockUtilityObject, FarmingPatchFlockObject)> farmingPatchFlockObjects, Tool duckTool, bool hasTool, bool hasSeed)
    {
        foreach ((FlockUtilityObject flockUtilityObject, FarmingPatchFlockObject farmingPatchFlockObject) in farmingPatchFlockObjects)
        {
            // Watered patches that are already planted are out for everyone, whatever the duck
            // carries.
            if ((!hasTool && !hasSeed) || (farmingPatchFlockObject.watered && farmingPatchFlockObject.stage == FarmingPatchFlockObject.CropStage.Planted))
            {
                flockUtilityObject.UpdateScore(0);
            }
            else if (farmingPatchFlockObject.GetToolType() == Tool.ToolType.Nothing && hasSeed)
            {
                flockUtilityObject.UpdateScore(FarmingPatchFlockObject.GetScore(FarmingPatchFlockObject.CropStage.Raked)); // No soil, just return the seed score
                flockUtilityObject.extraData = 3; // Add the rake as the extra data
            }
            else if (!hasTool)
            {
                flockUtilityObject.UpdateScore(0);
            }
            else if (farmingPatchFlockObject.GetToolType() == duckTool.type)
            {
                // A patch scores only when its required tool matches the held one, using the score
                // for its current stage; extraData records that tool type.
                flockUtilityObject.UpdateScore(FarmingPatchFlockObject.GetScore(farmingPatchFlockObject.stage));
                flockUtilityObject.extraData = (int)duckTool.type;
            }
            else
            {
                flockUtilityObject.UpdateScore(0);
            }
        }
    }

    /// <summary>
    /// A janitor station is worth visiting either to drop off a held tool or to fetch a plunger for
    /// broken toilets. Only toilets that survived the building-site filter are counted.
    /// </summary>
    private static void CalculateJanitorShedScores(List<(FlockUtilityObject, JanitorStation)> janitorStations, List<(FlockUtilityObject, ToiletFlockObject)> toilets, Tool duckTool, bool hasTool, bool isInToiletFixingMode)
    {
        foreach ((FlockUtilityObject, JanitorStation) tuple in janitorStations)
        {
            // Holding a tool the station cannot take back rules the station out entirely.
            if (hasTool && !tuple.Item2.CanReturnTool(duckTool.type))
            {
                tuple.Item1.UpdateScore(0);
                continue;
            }

            int unfixedToiletAmount = 0;
            if (tuple.Item2.HasToolAvailable(Tool.ToolType.Plunger)) // We only want to count the toilets if the Station has a plunger
            {
                unfixedToiletAmount = toilets.Count(x => x.Item2.state == ToiletFlockObject.State.Broken);
            }

            // Holding a tool the station lacks, with no broken toilets to fix, adds a flat 5 so
            // the duck goes to return it. A station without a plunger always counts zero toilets
            // and can reach this branch.
            if (!isInToiletFixingMode && (unfixedToiletAmount == 0) && hasTool && !tuple.Item2.HasToolAvailable(duckTool.type)) // Dont do anything special when in the toilet fixin mode
            {
                tuple.Item1.AddToScore(5);
                continue;
            }

            if (isInToiletFixingMode)
            {
                tuple.Item1.UpdateScore(0); // We don't want to return the tool while fixing a toilet
                continue;
            }

            // Toilet demand grows geometrically: three broken toilets give 1.5³ = 3.375, and none
            // gives 0.
            float score = unfixedToiletAmount == 0 ? 0 : (float)Math.Pow(1.5, unfixedToiletAmount);

            tuple.Item1.UpdateScore(score);
            tuple.Item1.extraData = 4;
        }
    }

    /// <summary>
    /// A shed is scored by the tool type most patches currently need among those it has available,
    /// or by the flat return-tool value when the duck carries a tool the shed is missing.
    /// </summary>
    private static void CalculateGardenShedScores(List<(FlockUtilityObject, FarmingPatchFlockObject)> farmingPatchFlockObjects, List<(FlockUtilityObject, GardenersShed)> gardenersSheds, Tool duckTool, bool hasTool, bool inFarmingMode)
    {
        foreach ((FlockUtilityObject, GardenersShed) tuple in gardenersSheds)
        {
            if (hasTool && !tuple.Item2.CanReturnTool(duckTool.type))
            {
                tuple.Item1.UpdateScore(0);
                continue;
            }

            float count = 0;
            Tool.ToolType toType = Tool.ToolType.Nothing;

            if (tuple.Item2.HasToolAvailable(Tool.ToolType.Rake))
            {
                // Rake and watering can use a strict comparison, so on a tie the rake keeps the
                // choice; gloves use >= and therefore win ties, even at a count of zero.
                float rakeFilledSpots = farmingPatchFlockObjects.Count(x => x.Item2.GetToolType() == Tool.ToolType.Rake);
                if (rakeFilledSpots > count)
                {
                    count = rakeFilledSpots;
                    toType = Tool.ToolType.Rake;
                }
            }

            if (tuple.Item2.HasToolAvailable(Tool.ToolType.WateringCan))
            {
                // Only unwatered patches count towards the watering can.
                float waterFilledSpots = farmingPatchFlockObjects.Count(x => !x.Item2.watered && x.Item2.GetToolType() == Tool.ToolType.WateringCan);
                if (waterFilledSpots > count)
                {
                    count = waterFilledSpots;
                    toType = Tool.ToolType.WateringCan;
                }
            }

            if (tuple.Item2.HasToolAvailable(Tool.ToolType.Gloves))
            {
                float gloveFilledSpots = farmingPatchFlockObjects.Count(x => x.Item2.GetToolType() == Tool.ToolType.Gloves);
                if (gloveFilledSpots >= count)
                {
                    count = gloveFilledSpots;
                    toType = Tool.ToolType.Gloves;
                }
            }

            // Outside farming mode, carrying a tool the shed lacks sets the score to 6 and skips
            // the demand score and extraData.
            if (!inFarmingMode && hasTool && !tuple.Item2.HasToolAvailable(duckTool.type))
            {
                tuple.Item1.SetScore(6);
                continue;
            }

            // The stage score for the chosen tool is raised to the patch count and then quartered.
            // For example, a stage score of 2 with three rake patches gives 2³ = 8, then 8 × 0.25
            // = 2. A count of zero gives 0.
            float score = count == 0 ? 0 : (float)Math.Pow(FarmingPatchFlockObject.GetScore(FarmingPatchFlockObject.ConvertToCropStage(toType)), count);

            tuple.Item1.UpdateScore(score * 0.25f);
            tuple.Item1.extraData = (int)toType;
        }
    }

    /// <summary>
    /// Seed boxes are only for an empty-handed duck, and only while a raked patch is waiting for a
    /// seed.
    /// </summary>
    private static void CalculateSeedBoxScore(List<(FlockUtilityObject, FarmingPatchFlockObject)> farmingPatchFlockObjects, List<(FlockUtilityObject, SeedBox)> seedBoxes, bool hasTool, bool hasSeed)
    {
        foreach ((FlockUtilityObject, SeedBox) tuple in seedBoxes)
        {
            if (hasTool || hasSeed || !tuple.Item2.HasSeeds())
            {
                tuple.Item1.UpdateScore(0);
                continue;
            }

            // Any number of raked patches gives the same value, the raked-stage score, scaled by
            // 0.9 below.
            float count = farmingPatchFlockObjects.Count(x => x.Item2.stage == FarmingPatchFlockObject.CropStage.Raked) > 0 ? FarmingPatchFlockObject.GetScore(FarmingPatchFlockObject.CropStage.Raked) : 0;

            tuple.Item1.UpdateScore(count * 0.9f);
        }
    }

    /// <summary>
    /// Applies every utility item whose primary need matches the object's need, or whose secondary
    /// list contains it; a single object can therefore be scored by several items.
    /// </summary>
    private static void AddUtilityBlockScore(FlockUtilityObject flockUtilityObject, UtilityBlock utilityBlock, List<(FlockNeed, float)> needData, AIDuckInteractable taskTarget, bool printDebugLogs, DuckAI duckAI)
    {
        AIDuckInteractable flockObject = flockUtilityObject.flockObject;
        FlockNeed flockNeed = flockObject.GetFlockNeed();
        foreach (UtilityItem utilityItem in utilityBlock.utilityItems)
        {
            if (utilityItem.need == flockNeed || (utilityItem.secondaryLinkedNeeds != null && utilityItem.secondaryLinkedNeeds.Length != 0 && utilityItem.secondaryLinkedNeeds.Contains(flockNeed)))
            {
                // Single throws unless needData holds exactly one entry for the item's primary
                // need, so each item in a block must use a need present in the list passed with
                // that block.
                float attributeDifference = needData.Single(x => x.Item1 == utilityItem.need).Item2;

                bool shouldBeEvaluated = true;

                // Type-specific overrides adjust the input value before evaluation; 999 is used as
                // a pinned extreme input for the block's curve.
                switch (flockObject)
                {
                    case TalkativeAIDuck talkativeAIDuck:
                        if (utilityItem.need == FlockNeed.Happiness) // Adding extra weights to the happiness so ducks care more about happiness
                        {
                            attributeDifference += talkativeAIDuck.GetDuck().attributes.happiness;

                            // If the other duck is sleepy, needs the toilet or is hungry, push the value up
                            // This is so the duck doesn't try and learn or entertain when they are sleepy
                            if (talkativeAIDuck.GetDuck().attributes.sleepiness < 0.1f)
                            {
                                attributeDifference = 999;
                            }

                            if (talkativeAIDuck.GetDuck().attributes.toilet < 0.1f)
                            {
                                attributeDifference = 999;
                            }

                            if (talkativeAIDuck.GetDuck().attributes.hunger < 0.1f)
                            {
                                attributeDifference = 999;
                            }
                        }
                        break;
                    // Pins the input when the resource's toolUnderLeveled flag is set.
                    case ResourceFlockObject:
                        if (((ResourceFlockObject)flockObject).toolUnderLeveled)
                        {
                            attributeDifference = 999;
                        }
                        break;
                    case ToiletFlockObject toiletFlockObject:
                        attributeDifference = GetToiletValue(toiletFlockObject, attributeDifference, duckAI);
                        break;
                    // Janitor stations skip evaluation and feed 1, leaving their real score to the
                    // tool pass.
                    case JanitorStation:
                        shouldBeEvaluated = false;
                        break;
                    case HouseFlockObject house:
                        if (house.assignedDuck != duckAI)
                        {
                            flockUtilityObject.SetScore(0);
                            // This continue moves to the next utility item in the foreach, so a
                            // house not assigned to this duck is set to 0 and never evaluated.
                            continue;
                        }
                        if (!house.isBuildingSiteActive && TimeManager.instance.currentTime == TimeManager.DayPart.Night)
                        {
                            // A finished house belonging to this duck is set to 5 at night,
                            // without evaluation.
                            flockUtilityObject.SetScore(5);
                            continue;
                        }
                        break;
                }

                // The last argument flags the current task target, which the block's evaluation
                // receives along with the value.
                float score = shouldBeEvaluated ? utilityBlock.EvaluateUtility(utilityItem, attributeDifference, flockObject == taskTarget) : 1;

                flockUtilityObject.UpdateScore(score);
            }
        }
    }

    /// <summary>
    /// A fine toilet keeps the need value; any other state gives 0 when the duck already holds a
    /// plunger and 999 otherwise.
    /// </summary>
    private static float GetToiletValue(ToiletFlockObject toiletFlockObject, float initialValue, DuckAI duckAI)
    {
        if (toiletFlockObject.state == ToiletFlockObject.State.Fine)
        {
            return initialValue;
        }

        if (duckAI.cropTool != null && duckAI.cropTool.type == Tool.ToolType.Plunger)
        {
            return 0;
        }

        return 999;
    }

    /// <summary>
    /// Only construction objects are scored here, by construction time; every item in the block
    /// applies, with no check of the item's own need.
    /// </summary>
    private static void AddConstructionScore(FlockUtilityObject flockUtilityObject, UtilityBlock utilityBlock, AIDuckInteractable taskTarget, bool printDebugLogs)
    {
        foreach (UtilityItem utilityItem in utilityBlock.utilityItems)
        {
            if (printDebugLogs)
            {
                Debug.Log($"-------------- {utilityItem.need} ------------------ ");
            }

            if (flockUtilityObject.flockObject.GetFlockNeed() == FlockNeed.Construction)
            {
                float time = flockUtilityObject.flockObject.GetConstructionTime();
                float score = utilityBlock.EvaluateUtility(utilityItem, time, flockUtilityObject.flockObject == taskTarget);

                flockUtilityObject.UpdateScore(score);

                if (printDebugLogs)
                {
                    Debug.Log($"FlockItem {flockUtilityObject.flockObject.name} Value {time} Score {score}");
                }
            }
        }
    }

    /// <summary>
    /// Material counts are per item type; Food counts all crops together. Both are reread from the
    /// inventory on each call.
    /// </summary>
    private static List<(FlockNeed, float)> GetInventoryCounts()
    {
        List<(FlockNeed, float)> inventoryItems = new();

        InventoryItem[] materialItems = Inventory.GetItems().Where(x => x is MaterialItem).ToArray();
        InventoryItem[] crops = Inventory.GetItems().Where(x => x is Crop).ToArray();

        inventoryItems.Add((FlockNeed.Gold, materialItems.Count(x => x.id == InventoryItem.ItemType.Gold)));
        inventoryItems.Add((FlockNeed.Hardwood, materialItems.Count(x => x.id == InventoryItem.ItemType.Hardwood)));
        inventoryItems.Add((FlockNeed.Lumber, materialItems.Count(x => x.id == InventoryItem.ItemType.Lumber)));
        inventoryItems.Add((FlockNeed.Ruby, materialItems.Count(x => x.id == InventoryItem.ItemType.Ruby)));
        inventoryItems.Add((FlockNeed.Flower, materialItems.Count(x => x.id == InventoryItem.ItemType.Flower)));
        inventoryItems.Add((FlockNeed.Sunflower, materialItems.Count(x => x.id == InventoryItem.ItemType.Sunflower)));

        inventoryItems.Add((FlockNeed.Food, crops.Length));
        return inventoryItems;
    }

    /// <summary>
    /// The caller's list is emptied before refilling, so any earlier contents, including those
    /// returned before, are discarded.
    /// </summary>
    private static void ConvertFlockToUtilityObjects(bool printDebugLogs, DuckAI duckAI, ref List<FlockUtilityObject> flockUtilityObjects, out bool hasStage)
    {
        if (printDebugLogs)
        {
            Debug.Log("--------- Conversion ----------");
        }

        flockUtilityObjects.Clear();
        hasStage = false;
        foreach (FlockObject flockObject in TheFlockManager.instance.constructionManager.spawnedFlockObjects)
        {
            FlockObject currentFlockObject = flockObject;
            // hasStage is set before the interactability filter, so a stage that cannot be
            // interacted with still counts.
            if (flockObject is StageFlockObject)
            {
                hasStage = true;
            }

            if (currentFlockObject is ResourceFlockObject resourceFlockObject)
            {
                if (printDebugLogs)
                {
                    resourceFlockObject.DebugCanInteract();
                }
            }

            AIDuckInteractable aiDuckInteractable = currentFlockObject;
            // A flock object is kept only when it can be interacted with, HasAssignedDuck returns
            // false for this duck, and its implicit bool check passes.
            if (aiDuckInteractable != null && aiDuckInteractable.canInteract && !aiDuckInteractable.HasAssignedDuck(duckAI) && flockObject)
            {
                FlockUtilityObject flockUtilityObject = new(aiDuckInteractable);

                if (printDebugLogs)
                {
                    Debug.Log( $"Utility {flockUtilityObject.flockObject.GetFlockNeed()}");
                }
                flockUtilityObjects.Add(flockUtilityObject);
            }
        }

        // Only talkative ducks get other ducks as candidates; any other duck stops after the flock
        // objects.
        if (duckAI is not TalkativeAIDuck currentTalkativeAIDuck)
        {
            return;
        }


        TalkativeAIDuck[] duckAIs = TheFlockManager.instance.duckAIs.OfType<TalkativeAIDuck>().ToArray();
        foreach (TalkativeAIDuck talkativeAIDuck in duckAIs)
        {
            if (talkativeAIDuck == currentTalkativeAIDuck)
            {
                continue;
            }

            // These checks compare the candidate duck's id, so a duck inside the training centre
            // or museum is not offered as a talk partner.
            if (TrainingCentre.insideDuck != null && TrainingCentre.insideDuck.id == talkativeAIDuck.GetDuck().id)
            {
                continue;
            }

            if (Museum.insideDuck != null && Museum.insideDuck.id == talkativeAIDuck.GetDuck().id)
            {
                continue;
            }

            // Bail if busy or assigned, unless they are already talking to this duck
            if ((talkativeAIDuck.IsBusy(false) || talkativeAIDuck.HasAssignedDuck(duckAI)) && talkativeAIDuck.GetTalkingDuck() != duckAI)
            {
                continue;
            }


            // Other ducks enter the list like any interactable and are scored by the same passes,
            // including the training pass.
            FlockUtilityObject flockUtilityObject = new(talkativeAIDuck);

            if (printDebugLogs)
            {
                Debug.Log( $"Utility {flockUtilityObject.flockObject.GetFlockNeed()}");
            }
            flockUtilityObjects.Add(flockUtilityObject);
        }
    }

    /// <summary>
    /// Adjusts the single candidate that is the current task's target: a directed task marks it
    /// through SetTaskAsDirected, while an undirected one feeds the personality's current-task
    /// multiplier.
    /// </summary>
    private static void AddFlatValues(DuckTask duckTask, List<FlockUtilityObject> flockUtilityObjects, UtilityPersonality utilityPersonality, bool printDebugLogs)
    {
        if (printDebugLogs)
        {
            Debug.Log("-------------- Flat ------------------");
        }

        // The truth check on the target also returns early when it is null, leaving every score
        // unchanged.
        if (duckTask == null || !duckTask.target)
        {
            return;
        }

        foreach (FlockUtilityObject flockUtilityObject in flockUtilityObjects)
        {
            float score = 1;
            if (flockUtilityObject.flockObject == duckTask.target)
            {
                // Increase its score if its the last task ran or its a directed tasked
                if (duckTask.wasDirected)
                {
                    flockUtilityObject.SetTaskAsDirected();
                }
                else
                {
                    flockUtilityObject.UpdateScore(utilityPersonality.currentTaskMultiplier);
                }

                score = duckTask.wasDirected ? utilityPersonality.directTaskScore : utilityPersonality.currentTaskMultiplier;
            }

            if (printDebugLogs)
            {
                Debug.Log($"FlockItem {flockUtilityObject.flockObject.name} score {score}");
            }
        }
    }



    /// <summary>
    /// Applies the distance curve between the duck and each object, with the task-target flag.
    /// </summary>
    private static void AddDistance(DuckAI duckAI, FlockUtilityObject flockUtilityObject, UtilityPersonality utilityPersonality, AIDuckInteractable taskTarget, bool printDebugLogs)
    {
        if (printDebugLogs)
        {
            Debug.Log("-------------- Distance ------------------");
        }

        float distance = utilityPersonality.distanceUtility.EvaluateUtility(Vector3.Distance(flockUtilityObject.flockObject.transform.position, duckAI.GetTransform().position),  flockUtilityObject.flockObject == taskTarget);

        if (printDebugLogs)
        {
            Debug.Log($"FlockItem {flockUtilityObject.flockObject.name} score {distance} Distance {Vector3.Distance(flockUtilityObject.flockObject.transform.position, duckAI.GetTransform().position)}");
        }

        // Construction objects skip the distance factor and are scored by construction time alone
        // in AddConstructionScore.
        if (flockUtilityObject.flockObject.GetFlockNeed() != FlockNeed.Construction)
        {
            flockUtilityObject.UpdateScore(distance);
        }
    }
}
