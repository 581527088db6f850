/*
 * House building where one assigned duck sleeps. Each frame Update checks whether that duck is
 * inside and, if so, hides it, shows the closed icon, refills its sleep need and, at night, pays
 * crystal feathers on a timer up to a per-duck daily cap. A duck directed here in the daytime
 * wakes once fully rested. While the house is a building site, assignment, clicks and needs defer
 * to the base construction logic. Otherwise assignment wakes any current sleeper and tells the
 * construction manager about the change. LateUpdate floats a recruit icon over empty houses while
 * recruits are queued, and ChangeHouse swaps this building for another house prefab with a scale
 * animation.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.Serialization;
using Mivoza;

namespace The_Flock
{
    public class HouseFlockObject : InteractiveFlockObject
    {
        // Used to revert to the previous house when this one is destroyed
        public FlockObjectScriptable previousHouse;

        private Vector3 oldDuckPosition;
        /// <summary>
        /// True while the assigned duck sleeps inside, hidden. DuckInteract sets it;
        /// InternalWakeUpDuck clears it, and so does Update when the duck's task stops targeting
        /// this house.
        /// </summary>
        internal bool isDuckInHouse;
        /// <summary>
        /// Night seconds counted since the last feather payout. It resets to 0 during the day and
        /// after each payout interval.
        /// </summary>
        private float timer;
        public ParticleSystem sleepy;


        public FlockPath path;
        public Transform menuPoint;
        public GameObject houseHighlight;

        public Sprite open;
        public Sprite closed;
        public Sprite maskOpen;
        public Sprite maskClosed;
        public AudioClip closeSound;
        public Renderer iconRenderer;


        private OverheadIcon overheadIcon;
        public Sprite recruitOverheadSprite;
        /// <summary>
        /// Static, so all houses share it. It holds the hash code of the house whose Recruit option
        /// was chosen last.
        /// </summary>
        public static int houseRecruitSelection;
        
        
        private bool once = false;
        
        /// <summary>
        /// Base number of feathers per night for this house's id.
        /// </summary>
        private int crystalFeatherGeneration => AFK.HouseCrystalGeneration(id);

        /// <summary>
        /// Rounded up after the profile multiplier is applied, so a base of 3 with multiplier 1.5
        /// gives ceil(4.5) = 5.
        /// </summary>
        public int maxCrystalFeatherGeneration =>
            Mathf.CeilToInt(crystalFeatherGeneration * SaveData.CrystalFeatherMultiplier());

        // Update is called once per frame

        protected void Update()
        {
            // need to watch houses specifically for tents
            // but i should watch duck house specifically
            if (id == 2)
                SaveData.profile.upgradedToFancyTent = true;
            
            // Ids 2 and 4 set profile flags every frame while the house exists. Nothing here ever
            // sets them back to false.
            if (id == 4)
                SaveData.profile.upgradedToFancyHouse = true;
            
            
            // With no duck, or with the duck outside, the open textures show and the particles
            // stop. Nothing below runs, so there is no sleep refill and no payout.
            if (!assignedDuck || !isDuckInHouse)
            {
                iconRenderer.material.SetTexture("_image", open.texture);
                iconRenderer.material.SetTexture("_Mask", maskOpen.texture);

                sleepy.Stop();

                return;
            }

            // If the duck's current task no longer targets this house, the duck is shown again and
            // marked outside. The rest of this frame still runs.
            if (!assignedDuck.taskManager.currentTask.target || assignedDuck.taskManager.currentTask.target != this)
            {
                assignedDuck.SetDuckVisibility(true);
                isDuckInHouse = false;
            }


            // Outside night, a duck that was directed here and is fully rested (sleepiness at
            // least 1) is woken and sent off.
            if (TimeManager.instance.currentTime != TimeManager.DayPart.Night)
            {
                if ((assignedDuck.GetDuck().attributes.sleepiness >= 1) && assignedDuck.taskManager.IsTaskDirected())
                {
                    WakeUpDuck();
                    return;
                }
            }

            // Sleep refills on every frame the duck is inside, at night or by day.
            SleptFor(Time.deltaTime);

            // The closed icon and the close sound fire only on frames where the particles are not
            // yet playing. Starting the particles stops this block from repeating every frame.
            if (!sleepy.isPlaying)
            {
                iconRenderer.material.SetTexture("_image", closed.texture);
                iconRenderer.material.SetTexture("_Mask", maskClosed.texture);
                DuckAnimation.PlayFlockClip(closeSound, gameObject);
                sleepy.Play();
            }

            // only if night, if the time of day is night this will work otherwise it wont
            if (TimeManager.instance.currentTime == TimeManager.DayPart.Night)
                timer += Time.deltaTime;
            else
                timer = 0;

            // Payout interval is night length divided by the cap, times 0.7. A 100 s night with a
            // cap of 5 pays every 14 s of night, so five payouts fit in 70 s. The timer resets by
            // day, so payouts happen only at night.
            if (timer <= (TimeManager.instance.GetNightLength() / maxCrystalFeatherGeneration) * 0.7f)
                return;

            timer = 0;


            // The cap counts feathers already recorded today for this duck. Once it is reached,
            // every interval ends here and nothing is added.
            if (SaveData.profile
                    .FindDuckFeatherGeneration(assignedDuck.GetDuck().id).totalCrystalFeathersGeneratedToday >=
                maxCrystalFeatherGeneration)
            {
                if (!once)
                {
                    once = true;
                }

                return;
            }


            // give him some crystal feathers
            ItemGained.Create(1, ItemGained.ItemType.CrystalFeathers, transform.position);
            // Adds one feather to the inventory. The next line records it against the duck's daily
            // total, which the cap check above reads.
            Inventory.AddItem(CurrencyItem.CrystalFeathers(1));

            SaveData.profile.AddCrystalFeather(1, assignedDuck.GetDuck().id);
        }


        /// <summary>
        /// Adds time divided by night length, so a whole night of sleep adds exactly 1. With a 120
        /// s night, a 0.02 s frame adds about 0.000167.
        /// </summary>
        private void SleptFor(float time)
        {
            // as in, increase their sleep need, will return the sleeping duck to full sleepiness by end of the night
            assignedDuck.AddNeedData(FlockNeed.Sleep, 1 / TimeManager.instance.GetNightLength() * time);
        }

        /// <summary>
        /// Unlike the base, clears only the building site's builder and leaves assignedDuck set.
        /// RemoveDuck or reassignment clears the sleeper.
        /// </summary>
        public override void UnAssignDuck()
        {
            if (buildingSite)
                buildingSite.buildingSiteDuck = null;
        }

        /// <summary>
        /// While under construction, the base treats the duck as a builder. Otherwise any duck
        /// sleeping here is shown and marked outside before being replaced.
        /// </summary>
        public override void SetAssignedDuck(DuckAI duck)
        {
            // if it's a building, assign at the start
            if (isBuildingSiteActive)
            {
                base.SetAssignedDuck(duck);
                return;
            }


            // if there's a sleeping duck in here, should be woken up
            if (assignedDuck && (isDuckInHouse))
            {
                InternalWakeUpDuck();
            }


            // True only when a different duck was already assigned. An empty house, or the same
            // duck again, gives false.
            var isReassign = assignedDuck && assignedDuck != duck;

            assignedDuck = duck;

            // Runs after assignedDuck holds the new duck, and the house is saved afterwards.
            TheFlockManager.instance.constructionManager.UnAssignDuckFromOtherHouses(duck,this, isReassign);
            SaveFlockObject();
        }

        /// <summary>
        /// Sends off only a duck that is inside, unlike the base, which sends off any assigned
        /// duck. Outside construction, the focussed duck is then directed here.
        /// </summary>
        public override void DirectDuckClick()
        {
            // if duck is currently in house, make him leave
            if (assignedDuck && isDuckInHouse)
            {
                assignedDuck.movement.StartMoving(false);
            }

            if (isBuildingSiteActive)
            {
                base.DirectDuckClick();
            }
            else
                DuckInteractionSetup(TheFlockManager.instance.focussedDuck, true);
        }

        /// <summary>
        /// Clears only the reference. isDuckInHouse and the duck's visibility stay as they were.
        /// </summary>
        public void RemoveDuck()
        {
            assignedDuck = null;
        }


        /// <summary>
        /// Runs when a duck arrives. In the daytime a directed, rested duck (sleepiness 0.9 or
        /// more, a lower bar than the 1.0 wake check in Update) refuses and walks away. Otherwise
        /// the duck starts Sleeping, is hidden and is marked inside. The sleepiness and directed
        /// checks read assignedDuck, while the thought and walk-off use duckAI.
        /// </summary>
        protected override void DuckInteract(DuckAI duckAI, bool directed, int extraData = -1)
        {
            base.DuckInteract(duckAI, directed, extraData);


            // don't go to sleep when duck is not sleepy
            if (TimeManager.instance.currentTime != TimeManager.DayPart.Night)
            {
                if ((assignedDuck.GetDuck().attributes.sleepiness >= 0.9f) && assignedDuck.taskManager.IsTaskDirected())
                {
                    ((TalkativeAIDuck) duckAI).HaveThought(TalkativeAIDuck.ThoughtType.Cross,
                        "I'm not sleepy so why would I go to bed");
                    duckAI.movement.StartMoving(true);
                    return;
                }
            }


            assignedDuck.taskManager.StartAction(DuckAI.State.Sleeping, directed, this);

            assignedDuck.SetDuckVisibility(false);
            isDuckInHouse = true;
        }


        /// <summary>
        /// Undirected, so the daytime refusal never applies. The duck is not moved here.
        /// </summary>
        public void SetDuckToFallAsleep()
        {
            DuckInteract(assignedDuck, false);
        }


        /// <summary>
        /// Shows the duck and marks it outside without starting any movement. SetAssignedDuck uses
        /// this when replacing a sleeper.
        /// </summary>
        private void InternalWakeUpDuck()
        {
            assignedDuck.SetDuckVisibility(true);
            isDuckInHouse = false;
        }

        /// <summary>
        /// Full wake-up: marks the duck busy, gives it a 20% chance of a bad-dream thought that
        /// costs 0.3 happiness, then sends it moving. The cast assumes assignedDuck is a
        /// TalkativeAIDuck.
        /// </summary>
        public void WakeUpDuck()
        {
            InternalWakeUpDuck();
            ((TalkativeAIDuck) assignedDuck).SetIsBusy(1f);

            // randomly think about dreams
            if (UnityEngine.Random.Range(0f, 1f) < 0.2f)
            {
                if (assignedDuck as TalkativeAIDuck is { } aiDuck)
                {
                    aiDuck.HaveThought(TalkativeAIDuck.ThoughtType.Bad, "I had such a horrible dream", false, false);
                    aiDuck.GetDuck().attributes.AddHappiness(-0.3f);
                }
            }

            assignedDuck.movement.StartMoving(true);
        }

        /// <summary>
        /// Puts the duck on the first work position and straight to sleep without any walking.
        /// GetWorkPositions must return at least one entry.
        /// </summary>
        public void TeleportDuckToSleep()
        {
            if (!assignedDuck)
                return;

            assignedDuck.GetTransform().position = GetWorkPositions()[0].worldPosition;
            DuckInteract(assignedDuck, false);
        }

        public void FindDuck()
        {
            TheFlockManager.instance.SetDuckMenuActive(true, assignedDuck);
        }

        public override FlockNeed GetFlockNeed()
        {
            return isBuildingSiteActive ? FlockNeed.Construction : FlockNeed.Sleep;
        }

        /// <summary>
        /// Asking about the duck already assigned returns false. Any other query returns whether
        /// any duck is assigned, using Unity's object-to-bool conversion.
        /// </summary>
        public override bool HasAssignedDuck(DuckAI duckAI = null)
        {
            if (isBuildingSiteActive)
                return base.HasAssignedDuck(duckAI);

            if (duckAI && assignedDuck == duckAI)
                return false;

            return assignedDuck;
        }


        /// <summary>
        /// Does nothing outside the Idle state or during the tutorial. A building site gets the
        /// construction menu and an occupied house gets the house menu. An empty house shows
        /// Recruit and Edit when recruits are queued, and Assign and Edit otherwise.
        /// </summary>
        public override void Click()
        {
            if (TheFlockManager.instance.state != TheFlockManager.State.Idle)
                return;
            if (Tutorial.showTutorial)
                return;


            if (isBuildingSiteActive)
                base.Click();
            else if (assignedDuck)
                ContextMenuHouse.Show(menuPoint.position, this);
            else if (SaveData.profile.recruitmentQueue.Count > 0)
            {
                ContextMenu.Show(menuPoint.position, "Empty House", ("Recruit", (() =>
                {
                    // Records which house asked, by hash code, before the recruit window is
                    // queued.
                    houseRecruitSelection = GetHashCode();
                    HUD.RemoveAlertFromButton(HUD.ButtonType.Recruits);
                    PopupManager.AddToQueue(new Recruitment.RecruitWindow());
                })), ("Edit", (() => { OpenEditMenu(Vector3.zero); })));
            }
            else
            {
                ContextMenu.Show(menuPoint.position, "Empty House", ("Assign", SwapDuckButton), ("Edit",
                    (() => { OpenEditMenu(Vector3.zero); })));
            }
        }


        /// <summary>
        /// Waits until the context menu is gone, then sets MenuOpen, locks the camera and opens the
        /// duck chooser over all flock ducks, with AssignDuck as the pick handler. A background
        /// click closes the chooser. On close, Idle state and camera controls return after 3
        /// frames, and the chooser's parent canvas is destroyed once the chooser instance is gone.
        /// </summary>
        public void SwapDuckButton()
        {
            Co.WaitUntil(() => !ContextMenuBase.instance).Then(() =>
            {
                TheFlockManager.instance.SetState(TheFlockManager.State.MenuOpen);
                FlockCamera.instance.disableControls = true;


                DuckChooser.Open().InitEquippedItems(SaveData.profile.flockDucks.ToArray(), AssignDuck);
                DuckChooser.instance.onClose = ( ( ) =>
                {
                    Co.WaitForFrames( 3 ).Then( ( ) =>
                                                {
                                                    TheFlockManager.instance.SetState( TheFlockManager.State.Idle );
                                                    FlockCamera.instance.disableControls = false;
                                                    TheFlockManager.instance.ClearBackgroundClicker();
                                                    GameObject canvasParent = DuckChooser.instance.transform.parent.gameObject;
                                                    Co.WaitUntil( () => !DuckChooser.instance ).Then( ( ) =>
                                                                                                      {
                                                                                                          Destroy( canvasParent );
                                                                                                      } );
                                                } );
                } );
                TheFlockManager.instance.UseBackgroundClicker( ( ) =>
                {
                    DuckChooser.instance.Close();
                } );
            });
        }

        private void AssignDuck(Duck duck)
        {
            // Single throws unless exactly one DuckAI has this duck's id.
            var duckAI = TheFlockManager.instance.duckAIs.Single(x => x.GetDuck().id == duck.id);
            SetAssignedDuck(duckAI);
        }

        /// <summary>
        /// Demolish asks for confirmation first. Confirming refunds the building, plays the sound
        /// and, when previousHouse is set, downgrades to that house.
        /// </summary>
        public override void OpenConstructionEditMenu(Vector3 startPoint)
        {
            ContextMenu.Show(startPoint, name, () => !isBuildingSiteActive, ("Move",
                () => { TheFlockManager.instance.constructionManager.AttemptToMoveBuilding(gameObject); }), ("Demolish",
                () =>
                {
                    PopupManager.AddToQueue(new BuildingDestroyPopUp(true, false)
                    {
                        rightButtonAction = () =>
                        {
                            TheFlockManager.instance.constructionManager.RefundBuilding(this);
                            PlayDemolishSound();
                            
                            if (previousHouse != null)
                            {
                                DownGradeHouse();
                            }
                        }
                    });
                }));
        }


        /// <summary>
        /// Uses the second entry (index 1) of previousHouse's levels, so that array must have at
        /// least two levels.
        /// </summary>
        public void DownGradeHouse()
        {
            ChangeHouse(previousHouse.itemLevels[1].flockObjectPrefab);
        }

        /// <summary>
        /// Spawns the new prefab at this house's position, rotation and grid, flattened to 0.01
        /// height with its mesh hidden, and hands it the current duck. The camera focuses it for 1
        /// s. This house then shrinks over 0.4 s and is deleted, while the new one is shown and
        /// grows back over 0.6 s with elastic easing.
        /// </summary>
        public void ChangeHouse(GameObject newHousePrefab)
        {
            var go = FlockObjectSpawner.SpawnBuilding(newHousePrefab, position, transform.rotation, 1,
                newHousePrefab.GetComponent<FlockObject>().id, true, true,
                sourceGridName: currentGrid, playSpawnSound: true);

            FlockCamera.instance.FocusBuilding(go.transform);
            Co.Wait(1).Then(() => { FlockCamera.instance.ReturnToFreeCamera(); });

            go.transform.SetScaleY(0.01f);
            var flockObject = go.GetComponent<HouseFlockObject>();
            flockObject.MeshRenderVisible(false);
            flockObject.SetAssignedDuck(assignedDuck);
            flockObject.PlaySmoke();

            // Max(0.01f) keeps both Y scales at 0.01 or above, never exactly zero.
            Co.Animate(0.4f, f => { transform.SetScaleY((1 - f).Max(0.01f)); }, Co.Ease.In)
                .Then(() =>
                {
                    TheFlockManager.instance.constructionManager.DeleteBuilding(this);
                    flockObject.MeshRenderVisible(true);
                }).Animate(0.6f, f => { flockObject.transform.SetScaleY(f.Max(0.01f)); }, Co.Ease.OutElastic);
        }

        /// <summary>
        /// Ignores the startPoint and canDelete passed in. Deletion is allowed only when houses
        /// outnumber flock ducks: 4 houses for 4 ducks blocks it, 5 houses for 4 ducks allows it.
        /// The menu always opens at menuPoint.
        /// </summary>
        public override void OpenEditMenu(Vector3 startPoint = default, bool canDelete = true,
            string cantDeleteMessage = "")
        {
            var ducks = SaveData.profile.flockDucks.Count;
            var houses = TheFlockManager.instance.GetFlockObjectCount<HouseFlockObject>();

            canDelete = houses > ducks;
            base.OpenEditMenu(menuPoint.position, canDelete, "Cant delete, too few houses");
        }

        /// <summary>
        /// The highlight is suppressed during the tutorial, but MouseExit hides it regardless.
        /// </summary>
        public override void MouseEnter()
        {
            if (Tutorial.showTutorial)
                return;
            
            houseHighlight.SetActive(true);
        }

        public override void MouseExit()
        {
            houseHighlight.SetActive(false);
        }


        #region OVERHEAD TEXT WHEN DUCKS GO TO SLEEP


        /// <summary>
        /// Skips the first 0.1 s after a level load. After that, shows or hides the recruit icon
        /// over this house.
        /// </summary>
        private void LateUpdate()
        {
            // duh fuq the game start, it's before everything's loaded!
            if (Time.timeSinceLevelLoad < 0.1f)
                return;
            
            // The icon needs queued recruits, no duck, a finished building, a free camera, idle
            // flock and construction states and no popup. recruitTimer advances only while all of
            // these hold. When they fail without the icon showing, the timer keeps its value
            // rather than resetting.
            if (SaveData.profile.recruitmentQueue.Count > 0 && !assignedDuck && !showingRecruitMessage &&
                !isBuildingSiteActive &&
                FlockCamera.instance.state == FlockCamera.State.Free &&
                TheFlockManager.instance.state == TheFlockManager.State.Idle &&
                ConstructionManager.instance.state == ConstructionManager.State.None &&
                !PopupManager.popupShowing)
            {
                recruitTimer += Time.deltaTime;
                if (recruitTimer > 1f)
                {
                    // Hides any previous icon first so this house shows at most one.
                    if (overheadIcon)
                    {
                        overheadIcon.Hide();
                    }

                    overheadIcon = OverheadIcon.Show(menuPoint.position, recruitOverheadSprite);
                    overheadIcon.scale = 0.5f;
                    overheadIcon.icon.transform.SetScaleXYZ(1.5f);
                    showingRecruitMessage = true;
                    recruitTimer = 0;
                }
            }

            // Once showing, the icon is hidden and the timer reset as soon as any showing
            // condition fails.
            if (showingRecruitMessage &&
                (SaveData.profile.recruitmentQueue.Count == 0 || assignedDuck || isBuildingSiteActive ||
                 ConstructionManager.instance.state != ConstructionManager.State.None ||
                 FlockCamera.instance.state != FlockCamera.State.Free || PopupManager.popupShowing ||
                 TheFlockManager.instance.state != TheFlockManager.State.Idle))
            {
                showingRecruitMessage = false;
                if (overheadIcon)
                {
                    overheadIcon.Hide();
                }

                recruitTimer = 0;
            }
        }

        /// <summary>
        /// Hides the icon so it does not remain on screen after the house is destroyed.
        /// </summary>
        private void OnDestroy()
        {
            if (overheadIcon)
            {
                overheadIcon.Hide();
            }
        }

        /// <summary>
        /// Written only in LateUpdate; tracks whether this house's recruit icon is up.
        /// </summary>
        private bool showingRecruitMessage;
        private float recruitTimer;

        #endregion
    }
}
