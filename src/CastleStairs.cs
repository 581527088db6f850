/*
 * Gates travel from this area to Spring Meadows behind a stair climb that needs running level 3.
 * Awake clears the mud when the profile has more than one flock duck or has already climbed, and
 * Update clears it later if a second duck AI appears in the scene; the mudDeleted flag shared
 * between them makes sure this happens once. Click and DirectDuckClick pick between the world map,
 * direct travel and a climb attempt. AttemptClimb walks the first duck AI to the stairs, and
 * RunAnimation then plays the success sequence, which sets hasRunUpFlockStairs, opens the prize
 * chest and travels, or the failure sequence.
 */
using UnityEngine;
using Mivoza;

public class CastleStairs : AIDuckInteractable
{
    public GameObject[] muds;
    public GameObject alert;
    public Vector3 alertOffset;
    public GameObject preStairs;
    bool mudDeleted;
    public PrizeChest prizeChest;

    public override bool canInteract { get { return false; } }

    /// <summary>
    /// Point the duck is walked to before RunAnimation starts; the climb itself is offset from
    /// wherever the duck ends up, not from this value.
    /// </summary>
    Vector3 stairsBottom = new Vector3(2, 0, -18);

    void Awake()
    {
        // Same unlock test as Click and DirectDuckClick: a second flock duck or an earlier
        // successful climb removes the mud as the scene loads.
        if (SaveData.profile.flockDucks.Count > 1 || SaveData.profile.hasRunUpFlockStairs)
        {
            RemoveAllMud();
            alert.Deactivate();
        }
        // The tutorial hides the alert and pre-stairs whatever the progress, and Click and the
        // mouse hover handlers also return early while it runs.
        if (Tutorial.showTutorial)
        {
            alert.Deactivate();
            preStairs.Deactivate();
        }
    }

    void Start()
    {
        prizeChest.Init(new CurrencyItem(1, 3));
    }

    void RemoveAllMud()
    {
        // Setting the flag stops Update from calling this again on every later frame.
        mudDeleted = true;
        muds.DestroyAll();
        preStairs.Deactivate();
        alert.Deactivate();
    }

    public override void Click()
    {
        if (Tutorial.showTutorial)
            return;

        // Checks run in priority order: a beaten tournament champion offers the world map, an
        // unlocked staircase offers Spring Meadows, and otherwise the muddy climb is offered.
        if (SaveData.GetOverworldArea(WorldMap.Area.SpringMeadows).beatenTournamentChampion)
        {
            ContextMenu.Show(transform.position + Vector3.up, "Castle Stairs", ("Travel", OpenWorldMap));
            return;
        }
        if (SaveData.profile.flockDucks.Count > 1 || SaveData.profile.hasRunUpFlockStairs)
        {
            // The lambda calls TravelToSpringMeadows with no duck, so an empty main duck falls
            // back to the first flock duck.
            ContextMenu.Show(transform.position + Vector3.up, "Castle Stairs", ("Spring Meadows", () => { TravelToSpringMeadows(); }));
        }
        else
        {
            ContextMenu.Show(transform.position + Vector3.up, "Muddy Stairs", ("Run up", AttemptClimb));
        }
    }

    void OpenWorldMap()
    {
        AFK.instance.UpdateModel();
        WorldMap.SetOriginScene(Game.sceneName);
        Transition.ToScene("World Map");
    }

    void TravelToSpringMeadows(Duck duck = null)
    {
        // The arrival position and facing are stored before the scene switch so Spring Meadows can
        // place the duck there.
        Overworld.OverworldMainDuck.CacheLocation(new Vector3(1.6f, 0.6f, -19.38f), "Spring Meadows", DuckAnimation.Direction.SouthWest);
        // With no duck passed, only an empty mainDuck is filled, with flockDucks[0]. With a duck,
        // its id is looked up in flockDucks; a match becomes the main duck, and no match keeps the
        // current main duck unless it is empty. The fallback needs flockDucks to be non-empty.
        if (SaveData.profile.mainDuck == null && duck == null) SaveData.profile.mainDuck = SaveData.profile.flockDucks[0];
        else if (duck != null)
        {
            var existingDuck = SaveData.profile.flockDucks.Find(x => x.id == duck.id);
            if (existingDuck == null && SaveData.profile.mainDuck == null)
                SaveData.profile.mainDuck = SaveData.profile.flockDucks[0];
            else if (existingDuck != null)
                SaveData.profile.mainDuck = existingDuck;
        }
        Transition.ToScene("Spring Meadows", Transition.Type.wipeRight);
        AFK.instance.UpdateModel();
    }

    void Update()
    {
        // More than one duck AI means a second duck joined during this scene, so the mud goes away
        // without a reload.
        if (!mudDeleted && TheFlockManager.instance.duckAIs.Count > 1)
        {
            RemoveAllMud();
        }
    }

    public override void DirectDuckClick()
    {
        // Once unlocked, the focussed duck is passed along so it becomes the main duck.
        if (SaveData.profile.flockDucks.Count > 1 || SaveData.profile.hasRunUpFlockStairs)
            TravelToSpringMeadows(TheFlockManager.instance.focussedDuck.GetDuck());
        else AttemptClimb();
    }

    void AttemptClimb()
    {
        FlockHUD.instance.Hide();
        // The climb always uses duckAIs[0], not the focussed duck.
        DuckAI duck = TheFlockManager.instance.duckAIs[0];
        // Stopped keeps decision making from steering the duck during the scripted walk and
        // animation.
        duck.decisionMaking.state = DecisionMaking.AIState.Stopped;
        duck.movement.MoveToEntrance(stairsBottom, RunAnimation, this);
        FlockCamera.instance.FocusStairs();

        DuckAIAnimationControl animationControl = duck.GetComponent<DuckAIAnimationControl>();
        // The speed is captured before any boost so it can be restored afterwards.
        float previousSpeed = animationControl.runSpeed;

        // A duck starting at x > 10 gets its runSpeed multiplied by 10 after 0.2 s, until a
        // fixed-step check sees x < 10, and then it is restored. For example, a speed of 2 becomes
        // 20 only for that stretch.
        if (duck.GetTransform().position.x > 10)
        {
            print("TRY2");
            Co.Wait(0.2f).Then(() =>
            {
                animationControl.runSpeed *= 10;
                print("Speeding up");
            }).WaitUntilFixed(() => { return duck.GetTransform().position.x < 10; })
                .Then(() =>
                {
                    animationControl.runSpeed = previousSpeed;
                    print("Slowing down");
                });
        }
    }

    void RunAnimation()
    {
        // A Start progression event is sent on every attempt, followed by Complete or Fail below.
        GameAnalyticsSDK.GameAnalytics.NewProgressionEvent(GameAnalyticsSDK.GAProgressionStatus.Start, "Muddy stairs");
        DuckAI duck = TheFlockManager.instance.duckAIs[0];
        Vector3 startPos = duck.GetTransform().position;
        Animator duckAnimator = duck.avatar.GetComponent<Animator>();
        // The 180° Y rotation and the negative X scale point the duck up the stairs; the animation
        // callbacks reapply the scale on every frame.
        duck.GetTransform().rotation = Quaternion.Euler(0, 180, 0);
        duck.GetComponent<DuckAIAnimationControl>().forcedAnimation = true;
        duckAnimator.CrossFadeInFixedTime("Run", 0.1f);
        duck.avatar.transform.SetScaleX(-1);

        // Success needs running level 3 or more, matching the level named in the failure popup.
        if (duck.GetDuck().stats.running.level >= 3)
        {
            GameAnalyticsSDK.GameAnalytics.NewProgressionEvent(GameAnalyticsSDK.GAProgressionStatus.Complete, "Muddy stairs");
            SaveData.profile.hasRunUpFlockStairs = true;
            // Success takes about 9 s: a 5 s climb to start + (-4, 2), 1 s hop, a 2 s run to start
            // + (-8, 2), 1 s wait, then travel.
            Co.Animate(5, (f) =>
            {
                duck.GetTransform().position = f.Lerp(startPos, startPos + new Vector3(-4, 2));
                duck.avatar.transform.SetScaleX(-1);
            }, Co.Ease.OutSoft).Then(() =>
            {
                duckAnimator.CrossFadeInFixedTime("ResultsHop", 0.1f);
            }).Wait(1).Then(() =>
            {
                duckAnimator.CrossFadeInFixedTime("Run", 0.1f);
                // The chest opens from its own chain 1 s into the final run, so it does not delay
                // the movement.
                Co.Wait(1).Then(() => { prizeChest.Open(1, false); });
            }).Animate(2, (f) => { duck.GetTransform().position = f.Lerp(startPos + new Vector3(-4, 2), startPos + new Vector3(-8, 2)); }, Co.Ease.Linear)
                .Wait(1)
                .Then(() => { TravelToSpringMeadows(); });
        }
        else
        {
            GameAnalyticsSDK.GameAnalytics.NewProgressionEvent(GameAnalyticsSDK.GAProgressionStatus.Fail, "Muddy stairs");
            // A separate chain strains the duck at 1 s and hurts it at 3 s, running alongside the
            // movement chain below.
            Co.Wait(1).Then(() => { duck.avatar.ForceStraining(2); })
              .Wait(2).Then(() => { duck.avatar.Hurt(1); });

            // The duck climbs partway to start + (-2.5, 1.25) over 3 s, then falls back to start
            // over 1 s.
            Co.Animate(3, (f) =>
            {
                duck.GetTransform().position = f.Lerp(startPos, startPos + new Vector3(-2.5f, 1.25f));
                duck.avatar.transform.SetScaleX(-1);
            }, Co.Ease.Out).Then(() =>
            {
                duckAnimator.CrossFadeInFixedTime("FallForwards", 0.1f);
            }).Animate(1, (f) =>
            {
                duck.GetTransform().position = f.Lerp(startPos + new Vector3(-2.5f, 1.25f), startPos);
            }, Co.Ease.InOut).Then(() =>
            {
                FlockCamera.instance.ReturnToFreeCamera(0.3f);
                duckAnimator.CrossFadeInFixedTime("IdleBreatheBack", 0.2f);
            }).Wait(0.2f).Then(() =>
            {
                // Undoes what AttemptClimb and RunAnimation changed: forced animation, hidden HUD
                // and the Stopped AI state.
                duck.GetComponent<DuckAIAnimationControl>().forcedAnimation = false;
                FlockHUD.instance.StopHiding();
                duck.decisionMaking.state = DecisionMaking.AIState.Running;
                duck.movement.StartMoving(false);
                duck.avatar.frontSilhouette.container.Activate();
                duck.avatar.backSilhouette.container.Activate();
                PopupManager.AddToQueue(new SingleButtonNoTitle()
                {
                    message = "You need level 3 running to make it up these stairs!",
                    buttonLabel = "Okay"
                });
                InGameTrainer.instance.bubbleText.text = "Time for more running training!";
            });
        }
    }

    public override void MouseEnter()
    {
        if (Tutorial.showTutorial)
            return;

        GetComponentInChildren<DrawHighlight>().WhiteHighlight();
    }

    public override void MouseExit()
    {
        if (Tutorial.showTutorial)
            return;

        GetComponentInChildren<DrawHighlight>().RemoveWhiteHighlight();
    }

    void LateUpdate()
    {
        if (!alert.activeInHierarchy) return;
        // The alert is a UI element placed each frame over the world point transform.position +
        // alertOffset, converted to canvas coordinates.
        alert.transform.localPosition = ExtensionMethods.WorldToCanvasPosition(alert.GetComponentInParent<Canvas>(), transform.position + alertOffset);
        // Pulses between scale 0.9 and 1.1 at sin(5t), on real time, so it keeps moving whatever
        // the time scale.
        alert.transform.SetScaleXYZ(1 + Mathf.Sin(Time.realtimeSinceStartup * 5) * 0.1f);
        // Only the image is hidden while the stairs camera or a dialogue is active, so the object
        // stays active and keeps being positioned.
        alert.GetComponent<UnityEngine.UI.Image>().enabled = FlockCamera.instance.state != FlockCamera.State.Stairs && !Dialogue.InProgress();
    }
}
