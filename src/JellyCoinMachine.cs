/*
 * Flock object for the jelly coin minigame. Ducks walk to its entrance and the "JellyCoinMachine"
 * scene loads, while a player click offers Play, Edit and, if upgradable, Upgrade. A duck figure
 * appears after placement and hides on pickup, and its avatar turns sleepy at night. A shared
 * alert pulses over the machine whenever the profile holds jelly coins.
 */
using UnityEngine;
using Mivoza;

public class JellyCoinMachine : TwoDFlockObject
{
    public override bool canInteract => isBuildingSiteActive;
    
    /// <summary>
    /// Hidden on Awake and on pickup, and shown again when the machine is placed.
    /// </summary>
    public GameObject duckObject;
    
    public Avatar duckAvatar;
    
    /// <summary>
    /// A shared alert object taken from TheFlockManager rather than created here.
    /// </summary>
    GameObject alert;
    bool alertVisible;
    public Vector3 alertOffset;
    
    protected override void Awake()
    {
        base.Awake();
        duckObject.SetActive(false);
        duckAvatar.PlayIdleAnimation(Avatar.IdleAnimation.IdleBob, false);
        // The shared alert starts hidden, and LateUpdate decides each frame whether to show it.
        alert = TheFlockManager.instance.jellyCoinMachineAlert;
        alert.SetActive(false);
    }

    public override FlockNeed GetFlockNeed()
    {
        return FlockNeed.JellyCoin;
    }

    protected override void DuckInteractionSetup(DuckAI duckAI, bool directed, int extraData = -1)
    {
        if (isBuildingSiteActive)
        {
            base.DuckInteractionSetup(duckAI, directed, extraData);
            return;
        }
        Debug.Log("Move to entrace");
        // The first work position is used as the entrance, so at least one must exist.
        duckAI.movement.MoveToEntrance(GetWorkPositions()[0].worldPosition, () =>
        {
            DuckInteract(duckAI, directed, extraData);
        }, this);
    }

    protected override void DuckInteract(DuckAI duckAI, bool directed, int extraData = -1)
    {
        base.DuckInteract(duckAI, directed, extraData);
        // The scene loads only after the base interaction has run.
        Transition.ToScene("JellyCoinMachine");
    }

    public override void Click()
    {
        // Clicks are ignored unless the flock manager is in its Normal state.
        if(TheFlockManager.instance.state != TheFlockManager.State.Normal)
        {
            return;
        }
        if (isBuildingSiteActive)
        {
            base.Click();
            return;
        }

        (string, System.Action)[] options =
        {
            ("Play", () => { Transition.ToScene("JellyCoinMachine"); }),
            ("Edit", () =>
            {
                OpenEditMenu(transform.position + Vector3.up * 1f);
            })
        };
        // The options array is rebuilt with Upgrade added as a third entry.
        if (IsUpgradable())
        {
            options = new (string, System.Action)[]
            {
                ("Play", () => { Transition.ToScene("JellyCoinMachine"); }),
                ("Edit", () =>
                {
                    OpenEditMenu(transform.position + Vector3.up * 1f);
                }),
                ("Upgrade", OpenUpgradeMenuItem)
            };
        }
        ContextMenu.Show(transform.position, name, options);
    }

    public override void ObjectPickedUp()
    {
        base.ObjectPickedUp();
        duckObject.SetActive(false);
    }

    public override void ObjectPlaced(Vector3Int expectedPosition, bool forced = false, bool shake = true, bool showBuildPhase = false)
    {
        base.ObjectPlaced(expectedPosition, forced, shake, showBuildPhase);
        if (isBuildingSiteActive)
        {
            // On an active building site the figure appears after a 1 second wait, and otherwise
            // it appears at once.
            Co.Wait(1f).Then(() =>
            {
                duckObject.SetActive(true);
                duckObject.GetComponentInChildren<Animator>().Play("IdleBob");
            });
        }
        else
        {
            duckObject.SetActive(true);
            duckObject.GetComponentInChildren<Animator>().Play("IdleBob");
        }
        
    }
    
    public override void MouseEnter()
    {
        if (TheFlockManager.instance.state == TheFlockManager.State.ConstructionMode)
	        return;
        base.MouseEnter();
        duckAvatar.SetHighlight(true);
    }

    public override void MouseExit()
    {
        base.MouseExit();
        duckAvatar.SetHighlight(false);
    }

    /// <summary>
    /// Makes SleepyUntil fire once per night, and it is cleared as soon as the day part is no
    /// longer Night.
    /// </summary>
    bool nightChanged;
    protected void Update()
    {
        if (TimeManager.instance.currentTime == TimeManager.DayPart.Night)
        {
            if (nightChanged) return;

            // The avatar stays sleepy until the day part changes away from Night.
            duckAvatar.SleepyUntil(() => TimeManager.instance.currentTime != TimeManager.DayPart.Night);
            nightChanged = true;
        }
        else
        {
            nightChanged = false;
        }
    }

    void LateUpdate()
    {
        if (!gameObject.activeInHierarchy) return;

        // The coin check runs only every twentieth frame, while position and scale update every
        // frame.
        Limiter.DoEveryTwentyFrames(() =>
        {
            alertVisible = SaveData.profile.jellyCoins > 0;
        });

        // The alert is placed on its parent canvas at the machine's world position plus
        // alertOffset.
        alert.transform.localPosition = (Vector3)alert.GetComponentInParent<Canvas>().WorldToCanvasPosition(transform.position + alertOffset);
        // Scale swings between 0.9 and 1.1 at 5 radians per second of real time.
        alert.transform.SetScaleXYZ(1f + Mathf.Sin(Time.realtimeSinceStartup * 5f) * 0.1f );
        // Because && binds tighter than ||, a picked-up machine shows the alert whatever the other
        // conditions are.
        alert.SetActive(!Dialogue.InProgress() && alertVisible && buildingSite == null || isPickedUp);
    }
}
