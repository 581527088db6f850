/*
 * The enterable training centre building. Its static cameraInside and insideDuck survive scene
 * loads, so Start re-enters quickly when the camera was inside. Clicks offer Enter and, when the
 * building is upgradable, Upgrade; at level 1 it cannot be entered, clicked or hovered.
 * Construction and undoing an upgrade play squash-and-grow scale animations. At level 6 or above,
 * it queues a pro training popup once construction has finished.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using Mivoza;

public class TrainingCentre : EnterableFlockObject
{
    public static bool cameraInside = false;
    public static Duck insideDuck;

    public static TrainingCentre instance;

    private void Awake()
    {
        base.Awake();
        instance = this;

        TheFlockManager.instance.runningTrainerAlert.SetActive(false);
    }

    protected override void Start()
    {
        base.Start();

        if(cameraInside)
        {
            QuickEnter();
        }
    }

    public override void ConstructionStarted() {
        // Squashes the building to 1% height over 0.4, hides its mesh, then springs it back over
        // 0.6. Meanwhile isPickedUp is held true until no popup is showing.
        Mivoza.Co.Animate(0.4f, (float f) => transform.SetScaleY(Mathf.Max(1 - f, 0.01f)), Mivoza.Co.Ease.In)
        .Then(() => MeshRenderVisible(false))
        .Animate(0.6f, (float f) => transform.SetScaleY(Mathf.Max(f, 0.01f)), Mivoza.Co.Ease.OutElastic);
            Mivoza.Co.DoUntil(() => !Mivoza.PopupManager.popupShowing, () => isPickedUp = true)
        .Then(() => isPickedUp = false);

        if(level >= 6 && ConstructionManager.instance.finishedConstruction)
        {
            Mivoza.PopupManager.AddToQueue(new ProTrainingChooser{ trainingCentre = this });
        }
    }

    public override void EnterBuilding(DuckAI duckAI)
    {
        base.EnterBuilding(duckAI);
        cameraInside = true;
        // A null duck, as when Click runs outside the tutorial, leaves insideDuck unchanged.
        if(duckAI) insideDuck = duckAI.GetDuck();

        // Inside the building, the alert appears only during the tutorial.
        TheFlockManager.instance.runningTrainerAlert.SetActive(Tutorial.showTutorial);
    }

    public override bool CanEnter() => !isBuildingSiteActive && GetLevel() != 1;

    /// <summary>
    /// The false form reports one less, so a true level of 3 gives 2.
    /// </summary>
    public override int GetLevel(bool useTrueLevel = true)
    {
        if(useTrueLevel)
        {
            return base.GetLevel();
        }
        else 
        {
            return base.GetLevel() - 1;
        }
    }

    public override void Click()
    {
        if (TheFlockManager.instance.state != TheFlockManager.State.Regular) return;
        if (GetLevel() == 1) return;

        DuckAI trainerDuck = null;

        // In the tutorial the first flock duck enters as trainer; otherwise no duck does.
        if(Tutorial.showTutorial) trainerDuck = TheFlockManager.instance.duckAIs.FirstOrDefault();

        if (isBuildingSiteActive)
        {
            return;
        }

        List<(string, System.Action)> contextItems = new List<(string, System.Action)>
        {
            ("Enter", () => EnterBuilding(trainerDuck))
        };
        if (IsUpgradable())
        {
            contextItems = new List<(string, System.Action)>
            {
                ("Enter", () => EnterBuilding(trainerDuck)),
                ("Upgrade", OpenUpgradeMenuItem)
            };
        }

        ContextMenu.Show(transform.position, name, contextItems.ToArray());
    }

    public override void MouseEnter()
    {
        if(GetLevel() == 1) return;
        base.MouseEnter();
    }

    public void UndoUpgrade()
    {
        Debug.Log("UNDO UPGRADE");
        // level - 2 is the index of the previous level, which is passed on as level - 1; at level
        // 3 that is index 1 and level 2. It needs a level of at least 2.
        GameObject previousBuilding = linkedFlockData.itemLevels[level - 2].flockObjectPrefab;

        // The previous building starts flat and hidden, with smoke, while this one squashes. Only
        // after that is this one refunded and deleted, and the old one revealed and grown back.
        GameObject previousBuildingObject = FlockObjectSpawner.SpawnBuilding(previousBuilding, position, transform.rotation, level - 1, previousBuilding.GetComponent<FlockObject>().id, true, false, currentGrid, true, false);
        previousBuildingObject.transform.SetScaleY(0.01f);
        FlockObject previousFlockObject = previousBuildingObject.GetComponent<FlockObject>();
        previousFlockObject.MeshRenderVisible(false);
        previousFlockObject.PlaySmoke();

        Mivoza.Co.Animate(0.4f, (float f) => transform.SetScaleY(Mathf.Max(1 - f, 0.01f)), Mivoza.Co.Ease.In)
        .Then(() => 
        {
            ConstructionManager.instance.RefundBuilding(this);
            TheFlockManager.instance.constructionManager.DeleteBuilding(this);
            previousFlockObject.MeshRenderVisible(true);
        })
        .Animate(0.6f, (float f) => previousFlockObject.transform.SetScaleY(Mathf.Max(f, 0.01f)), Mivoza.Co.Ease.OutElastic);
    }
}
