/*
 * Runs a seed dispenser that a duck eats from, one seed per 1.333 s, while it stands on the first
 * work position and the shared save counter for this seed type is above zero. DuckInteract removes
 * a seed at once, then schedules a completion that raises hunger, gives Energy XP for super seed
 * and either calls DuckInteract again or sends the duck on. UnAssignDuck stops that pending
 * completion. Clicks work only in construction mode, and Update keeps the count label current.
 */
using UnityEngine;
using Mivoza;

public class FoodPipe : InteractiveFlockObject
{
    public bool superSeed;
    Co.Routine waitRoutine;
    public TMPro.TextMeshPro countText;

    /// <summary>
    /// Returns half of what GetXPGapAtLevel gives for Energy, so a gap of 200 gives 100 XP.
    /// </summary>
    public static float GetSuperSeedXP(Duck duck)
    {
        return duck.stats.GetXPGapAtLevel(Duck.Skill.Energy) * 0.5f;
    }

    protected override void DuckInteract(DuckAI duckAI, bool directed, int extraData = -1)
    {
        base.DuckInteract(duckAI, directed, extraData);

        // Being within 0.35 units counts as standing at the dispenser. Otherwise the duck shows a
        // thought and starts moving again without eating.
        if (Vector2.Distance(workPositions[0] + (Vector2Int)transform.position.ConvertToVector2Int(), duckAI.GetTransform().position.ConvertToVector2Int()) > 0.35f)
        {
            ((TalkativeAIDuck)duckAI).HaveThought(TalkativeAIDuck.ThoughtType.Cross, "I can't reach the seed dispenser");
            duckAI.movement.StartMoving(true);

            return;
        }

        // With no seeds of this type left, the duck is released instead of playing the eating
        // animation.
        if (seedCount <= 0)
        {
            UnAssignDuck();

            return;
        }

        duckAI.taskManager.StartAction(DuckAI.State.Seeding, directed, this);
        duckAI.StopAnimation();
        duckAI.avatar.duckAnimation.animator.Play(superSeed ? "EatSeedPurple" : "EatSeed", 0, 0);

        // The wait is stored so UnAssignDuck can stop it. If the wait is stopped, neither the
        // hunger gain nor the follow-up interaction happens.
        waitRoutine = Co.Wait(1.333f).Then(() =>
        {
            duckAI.duck.attributes.hunger += 0.1f;

            if (superSeed)
            {
                // The level is read before the XP is added, so the icon callback can tell a
                // level-up from a plain XP gain.
                int levelNumberVariable = duckAI.duck.stats.energy.level;

                float xpToAdd = FoodPipe.GetSuperSeedXP(duckAI.duck);

                duckAI.duck.stats.energy.xp += xpToAdd;

                GraphicsCache.GetSkillIcon(Duck.Skill.Energy, (skillIcon) =>
                {
                    if (duckAI.duck.stats.energy.level > levelNumberVariable)
                    {
                        print("Gained level!");

                        TrainingGame.CreateGainedLevelUI(duckAI.GetTransform().position, CanvasObjectSpawner.instance.GetComponent<Canvas>(), skillIcon, Duck.Skill.Energy);
                    }
                    else
                    {
                        print("Gained " + xpToAdd + " xp!");

                        TrainingGame.CreateGainedXpUI(xpToAdd, duckAI.GetTransform().position, CanvasObjectSpawner.instance.GetComponent<Canvas>(), skillIcon, Duck.Skill.Energy);
                    }
                });
            }

            duckAI.avatar.duckAnimation.enabled = true;

            // While hunger stays under 0.35 the duck eats again. Starting at 0.1, it goes to 0.2
            // and 0.3 (both eat again) and then to 0.4, which stops it after three seeds. Each
            // repeat checks distance and stock again.
            if (assignedDuck.GetDuck().attributes.hunger < 0.35f)
            {
                DuckInteract(assignedDuck, directed, extraData);
            }
            else
            {
                assignedDuck.movement.StartMoving(false);
            }
        });

        // The seed is taken when eating starts, not when the wait ends, so a stopped wait still
        // costs a seed.
        if (superSeed)
        {
            SaveData.profile.superSeedCount--;
        }
        else
        {
            SaveData.profile.basicSeedCount--;
        }
    }

    public override void UnAssignDuck()
    {
        // While a building site is involved, only the base release runs: the animation is not
        // restarted and the wait is not stopped.
        if (isBuildingSiteActive || (buildingSite && buildingSite.buildingSiteDuck))
        {
            base.UnAssignDuck();
            return;
        }

        assignedDuck.StartAnimation();
        base.UnAssignDuck();
        waitRoutine?.Stop();
    }

    void Update()
    {
        // Every dispenser of the same type shows the same shared counter, in red at zero.
        countText.text = seedCount.ToString();
        countText.color = seedCount == 0 ? Color.red : Color.white;
    }

    /// <summary>
    /// Reads the profile counter, so there is no per-dispenser stock.
    /// </summary>
    int seedCount => superSeed ? SaveData.profile.superSeedCount : SaveData.profile.basicSeedCount;

    public override void Click()
    {
        if (TheFlockManager.instance.state != TheFlockManager.State.Constructing)
        {
            return;
        }

        if (isBuildingSiteActive)
        {
            OpenConstructionEditMenu(transform.position + Vector3.up);

            return;
        }

        // Fill queues a SeedDispenser popup of the same seed type as this pipe.
        ContextMenu.Show(transform.position + Vector3.up, name, ("Fill", () =>
        {
            PopupManager.AddToQueue(new SeedDispenser() { superSeed = superSeed });
        }),
        ("Edit", () =>
        {
            OpenEditMenu(transform.position + Vector3.up);
        }));
    }

    public override FlockNeed GetFlockNeed()
    {
        if (!isBuildingSiteActive)
        {
            return FlockNeed.Hunger;
        }
        else
        {
            return FlockNeed.Construction;
        }
    }
}
