/*
 * A well flock object that cannot be interacted with in the usual way. Clicking it shows an
 * upgrade context menu or its name. Each frame, Update positions and pulses a shared alert image.
 * The costly ShowAlert scan that decides the image's visibility runs only through Limiter every
 * hundred frames. Upgrade runs a timed sequence of sound, rumble, camera focus and zoom around a
 * supplied callback, holding TheFlockManager in the Animating state until it ends. Awake
 * overwrites instance, so the last well awakened is the one referenced.
 */
using System;
using UnityEngine;
using System.Linq;
using UnityEngine.UI;
using Mivoza;

public class Well : FlockObject
{
    public override bool canInteract => false;

    private bool showAlert;

    public static Well instance;

    /// <summary>
    /// The image belongs to TheFlockManager, not to this object.
    /// </summary>
    private Image alert => TheFlockManager.instance.newWellItemAlert;

    public Animator upgradeAnimator;

    public GameObject mesh;

    private void Awake()
    {
        base.Awake();

        instance = this;
    }

    /// <summary>
    /// Ignored outside Overworld, which includes the Animating state set by Upgrade. During the
    /// tutorial, clicks are also blocked once any house exists and the training centre is at level
    /// 2.
    /// </summary>
    public override void Click()
    {
        if (TheFlockManager.instance.state != TheFlockManager.State.Overworld)
            return;

        if (Tutorial.showTutorial)
        {
            bool atLeastOneHouseIsBuilt = ConstructionManager.instance.spawnedFlockObjects.Any(x => x is HouseFlockObject);
            bool canUpgradeToLvl2 = TrainingCentre.instance.GetLevel() == 2;

            if (atLeastOneHouseIsBuilt && canUpgradeToLvl2)
                return;
        }

        // The Build option is offered only when no building site is active; otherwise the menu
        // shows just the name.
        if (!isBuildingSiteActive)
        {
            ContextMenu.Show(transform.position + Vector3.up * 2f, "Upgrade Well", ("Build", TheFlockManager.instance.OpenUpgradeMenu));
        }
        else
        {
            ContextMenu.Show(transform.position, name);
        }
    }

    protected override void Start()
    {
        base.Start();

        GetComponentInChildren<DrawHighlight>().Subscribe();
    }

    void Update()
    {
        // Converts a world point offset (0.75, 1) from the well into canvas coordinates each
        // frame.
        alert.transform.localPosition = alert.canvas.WorldToCanvasPosition(transform.position + new Vector3(0.75f, 1f));

        Limiter.DoEveryHundredFrames(delegate { showAlert = ShowAlert(); });

        alert.gameObject.SetActive(showAlert);

        // Pulses between 0.9 and 1.1 at 5 rad/s on real time, so timescale changes don't affect
        // it.
        alert.transform.SetScaleXYZ(1f + Mathf.Sin(Time.realtimeSinceStartup * 5f) * 0.1f);
    }

    /// <summary>
    /// Returns true at the first scriptable whose state is UpgradeAvailable or Locked and whose
    /// alert is not hidden. Returns false during the tutorial or when no scriptable matches.
    /// </summary>
    private bool ShowAlert()
    {
        if (Tutorial.showTutorial)
            return false;

        FlockObjectScriptable[] allFlockObjectScriptables = TheFlockManager.instance.allFlockObjectsScriptables.flockObjectScriptables;
        foreach (var flockObjectScriptable in allFlockObjectScriptables)
        {
            UpgradeItem upgradeItem = UpgradeManager.CreateUpgradeItem(flockObjectScriptable);
            bool buildingIsSpawned = UpgradeManager.TryFindSpawnedBuilding(flockObjectScriptable, out FlockObject flockObject);
            bool hideAlert = UpgradeManager.HideAlert(flockObjectScriptable, buildingIsSpawned);
            UpgradeManager.UpgradeItemState upgradeItemState = UpgradeManager.CalculateUpgradeItemState(upgradeItem, flockObjectScriptable, flockObject);

            if(upgradeItemState is UpgradeManager.UpgradeItemState.UpgradeAvailable or UpgradeManager.UpgradeItemState.Locked)
            {
                if(hideAlert == false)
                {
                    return true;
                }
            }
        }

        return false;
    }

    public override void MouseEnter()
    {
        GetComponentInChildren<DrawHighlight>().WhiteHighlight();
    }

    public override void MouseExit()
    {
        GetComponentInChildren<DrawHighlight>().RemoveWhiteHighlight();
    }

    /// <summary>
    /// With useTrueLevel false, the result is one below the base level, floored at 1. For example,
    /// base 3 gives 2 and base 1 gives 1.
    /// </summary>
    public override int GetLevel(bool useTrueLevel = true)
    {
        if (useTrueLevel)
            return base.GetLevel();

        return Mathf.Max(base.GetLevel() - 1, 1);
    }

    public override void DirectDuckClick()
    {
        TheFlockManager.instance.OpenUpgradeMenu();
    }

    /// <summary>
    /// Timeline: the sound plays at 0.4 s, the music dips over 0.5 s, then a quiet rumble. After 1
    /// s, a loud rumble, shake and building focus follow, then the zoom runs from 0 to 1 over 2 s.
    /// </summary>
    public void Upgrade(Action upgradeAction)
    {
        Co.Wait(0.4f).Then(() => SFX.PlayClip(TheFlockManager.instance.wellUpgradeSound));

        upgradeAnimator.Play("WellUpgrade");

        FlockCamera.instance.FocusDuck(transform);

        TheFlockManager.instance.SetState(TheFlockManager.State.Animating);

        Co.Animate(0.5f, f => Music.Dip(f.Lerp(1f, 0f)), Co.Ease.Linear).Then(() => RumbleManager.Custom(RumbleManager.quiet, 1f)).Wait(1f).Then(() =>
        {
            RumbleManager.Custom(RumbleManager.loud, 3f);
            CameraShaker.Shake().SetSettings(allowCameraMovement: false, 2f, 20f, 0.5f, 1f, 13f, false);
            FlockCamera.instance.FocusBuilding(transform);
        }).Animate(2f, f => FlockCamera.instance.zoom = f, Co.Ease.Linear).Then(() =>
        {
            // upgradeAction runs at the peak. The animator is detached so hiding the mesh doesn't
            // affect it; it is destroyed 2 s later.
            upgradeAction.Invoke();
            mesh.SetActive(false);
            upgradeAnimator.transform.parent = null;
        }).Wait(2f).Then(() =>
        {
            Destroy(upgradeAnimator.gameObject);
            TheFlockManager.instance.ResetState();
            // After 1.5 s, the Dip value ramps from 0 to 1 over 0.5 s, reversing the earlier dip.
            Co.Wait(1.5f).Animate(0.5f, Music.Dip, Co.Ease.Linear);
        });
    }
}
