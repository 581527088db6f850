/*
 * Drives a timed construction overlay on a flock object. A child BuildingSite is shown while
 * building, a UITimer shows the countdown and progress, and the FlockObject is told when
 * construction starts and finishes. LoadBuildTimer must run before ConstructionStarted, because a
 * zero build time turns the start into a no-op. While construction runs, Update advances
 * buildTimer only while the assigned duck is in its Building state, scales it by the hammer
 * upgrade grade, and saves the flock object every frame.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Mivoza;


[System.Obsolete]
public class BuildingSiteControl : MonoBehaviour
{    
    UITimer uiTimer;

    BuildingSite buildingSiteManager;

    float buildingSiteY;             //set on Awake. This is the value that the local position of buildingSite will be set to when it's active.

    float buildTimer = 0;

    float buildingSiteTime;

    GameObject buildingSite;

    FlockObject flockObject;

    bool constructionOnGoing = false;

    public DuckAI buildingSiteDuck { get; set; }

    private void Awake()
    {

        buildingSite = GetComponentInChildren<BuildingSite>(true).gameObject;
        flockObject = GetComponent<FlockObject>();
        buildingSiteY = buildingSite.transform.localPosition.y;
        uiTimer = buildingSite.GetComponentInChildren<UITimer>(true);
        buildingSiteManager = GetComponentInChildren<BuildingSite>(true);
    }

    // Start is called before the first frame update
    private void Start()
    {
        
        SetBuildingSiteActive(false);

    }

    public void LoadBuildTimer()
    {
        // Reads the build time of the current level's entry. The index is the level minus one, so
        // the level must be at least 1.
        buildingSiteTime = flockObject.linkedFlockData.itemLevels[flockObject.GetLevel(true) - 1].GetBuildTime();
    }

    // Update is called once per frame
    private void Update()
    {
        // Every frame, passes buildingSiteY to SetLocalPosY while the site is active in the
        // hierarchy, and -9999 otherwise.
        buildingSite.transform.SetLocalPosY(buildingSite.activeInHierarchy ? buildingSiteY : -9999);

        if (constructionOnGoing)
        {
            // Progress is 0 with no assigned duck, or while that duck is in any other state, so
            // building pauses rather than resets.
            var multiplier = buildingSiteDuck && buildingSiteDuck.state == DuckAI.State.Building ? 1 : 0;
            AbstractUpgrade.UpgradeGrade gradeHammer = SaveData.profile.theFlock.GetAbstractUpgrade(AbstractUpgrade.UpgradeType.Hammer).grade;

            float gradeMultiplier = gradeHammer switch
            {
                AbstractUpgrade.UpgradeGrade.Rusty => 1,
                AbstractUpgrade.UpgradeGrade.Hardwood => 1.25f,
                AbstractUpgrade.UpgradeGrade.Gold => 1.5f,
                _ => 1,
            };
            // For example, with a Gold hammer, a building duck and a 0.02 s frame, buildTimer
            // grows by 0.03.
            buildTimer += Time.deltaTime * multiplier * gradeMultiplier;
            float remaining = buildingSiteTime - buildTimer;
            // For example, a remaining time of 3725 gives 1 hour, 2 minutes and 5 left over, so
            // the hours format is used.
            float hours = Mathf.Floor(remaining / 3600);
            float minutes = Mathf.Floor((remaining - 3600 * hours) / 60);
            float seconds = (remaining - 3600 * hours - 60 * minutes).Max(1);
            float progress = buildTimer / buildingSiteTime;
            flockObject.SaveFlockObject();
            if (hours > 0)
            {
                uiTimer.UpdateTimer(string.Format("{0:00}h {1:00}m {2:00}s", hours, minutes, seconds), progress);
            }
            else if (minutes > 0)
            {
                uiTimer.UpdateTimer(string.Format("{0:00}m {1:00}s", minutes, seconds), progress);
            }
            else
            {
                uiTimer.UpdateTimer(string.Format("{0:00}s", seconds), progress);
            }
            // Finishing clears constructionOnGoing and hides the site before buildTimer goes back
            // to 0.
            if (buildTimer > buildingSiteTime)
            {
                ConstructionFinished();
                buildTimer = 0;
            }
        }
    }
    public List<Material> GetMaterials()
    {
        // Renderer.materials returns per-renderer material instances; only those with a _Color
        // property are kept.
        return buildingSite.GetComponentInChildren<Renderer>(true).materials.Where(x => x.HasColor("_Color")).ToList();
    }

    private void ConstructionFinished()
    {
        constructionOnGoing = false;
        SetBuildingSiteActive(false);
        flockObject.ConstructionFinished();

        if (buildingSiteDuck && buildingSiteDuck.taskManager.currentTask.wasDirected)
        {
            buildingSiteDuck.movement.StartMoving(false);
        }
    }

    public void ConstructionStarted()
    {
        // buildingSiteTime stays 0 until LoadBuildTimer runs, so a start before that does nothing.
        if (buildingSiteTime <= 0)
        {
            return;
        }
        constructionOnGoing = true;
        flockObject.ConstructionStarted();
    }

    public void SetBuildingSiteActive(bool value)
    {
        buildingSite.SetActive(value);
    }

    public GridPosition[] GetBuildingSitePositions(AIGrid currentGrid)
    {
        return buildingSiteManager.GetGridPositions(currentGrid);
    }

    public void AssignDuckToBuild(DuckAI duck)
    {
        // A duck assigned while nothing is under construction is ignored.
        if (constructionOnGoing)
        {
            duck.GetComponent<DuckAI>().LookAt(gameObject.transform.position);
            buildingSiteDuck = duck;
        }
    }

    public bool IsBuildingSiteActive()
    {
        return constructionOnGoing;
    }

    public float GetBuildTimer()
    {
        return buildTimer;
    }

    public bool IsBuildTimerActive()
    {
        // Within 0.8 s of the build time, the timer is reset to 0 here, so a nearly finished build
        // also returns true.
        if (buildTimer >= buildingSiteTime - 0.8f)
        {
            buildTimer = 0;
        }
        return buildTimer == 0;
    }

    public void SetBuildTimer(float buildTimeRemaining)
    {
        // Reads the build time directly, so this works before LoadBuildTimer. For example, a build
        // time of 600 with 200 remaining gives buildTimer 400.
        buildTimer = flockObject.linkedFlockData.itemLevels[flockObject.GetLevel(true) - 1].GetBuildTime() - buildTimeRemaining;
    }

    public float BuildTimeRemaining()
    {
        // Clamped so that running past the build time reports 0, not a negative value.
        return (buildingSiteTime - buildTimer).Clamp(0, buildingSiteTime);
    }
}
