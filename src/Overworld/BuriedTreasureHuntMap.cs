/*
 * Runs the middle stage of the hunt, tracked by the shared save counter
 * quackbeardsCoveTreasureHuntProgress. Digging is possible only at 2, while special items 15 and
 * 17 are both held. Digging sets the counter to 3, and opening the revealed chest sets it to 4 and
 * grants special item 14, which leaves the final stage ready to dig. Awake restores chest
 * visibility, lid pose and trigger states from the counter and wires trigger callbacks to the
 * diggable and openable flags. Update re-checks the item requirement, routes Select presses to the
 * dig or open action, and handles hovering over and clicking the chest.
 */
using Overworld;
using System.Linq;
using UnityEngine;
using UnityEngine.AI;
using Mivoza;

namespace Overworld
{
    public class BuriedTreasureHuntMap : MonoBehaviour
    {
        public GameObject chest;
        public GameObject shovelObject;
        public ParticleSystem digParticles;
        public GameObject smokeParticles;

        public Vector3 playerDigPosition;

        DrawHighlight chestHighlight;
        GameObject chestLid;
        Collider digTrigger;
        Collider chestOpenTrigger;

        /// <summary>
        /// True only while the player is inside the dig trigger at counter 2.
        /// </summary>
        public bool diggable { get; private set; }
        /// <summary>
        /// True only while the player is inside the chest trigger at counter 3.
        /// </summary>
        bool openable;

        void Awake()
        {
            chestHighlight = chest.GetComponent<DrawHighlight>();
            chestLid = chest.GetChild(0);
            digTrigger = GetComponent<Collider>();
            chestOpenTrigger = chest.GetComponent<Collider>();

            shovelObject.SetActive(false);
            // Counter 2 or lower shows no chest, 3 shows it closed, and 4 or more shows it open.
            var chestShouldBeActive = SaveData.profile.quackbeardsCoveTreasureHuntProgress >= 3;
            var chestShouldBeOpened = SaveData.profile.quackbeardsCoveTreasureHuntProgress >= 4;
            chest.SetActive(chestShouldBeActive);
            // The trigger is on only at counter 2 with both items 15 and 17 held; otherwise the
            // spot does nothing.
            digTrigger.enabled = SaveData.profile.quackbeardsCoveTreasureHuntProgress == 2 && Inventory.GetItem<SpecialItem>(15) != null && Inventory.GetItem<SpecialItem>(17) != null; //map + clue
            chestOpenTrigger.enabled = chestShouldBeActive && !chestShouldBeOpened;

            if (chestShouldBeOpened)
            {
                // Matches the lid angle the opening animation reaches.
                chestLid.transform.Rotate(Vector3.right, -120);
            }

            //Listen for when player enters trigger and offer digging when player is near the spot
            digTrigger.gameObject.OnTriggerEnter(
                (coll) =>
                {
                    if (!coll.gameObject.CompareTag("Player")) return;

                    // The counter is checked again at entry, so after digging has begun no menu
                    // appears.
                    if (SaveData.profile.quackbeardsCoveTreasureHuntProgress == 2) //puzzle solved, ready to dig
                    {
                        diggable = true;
                        ContextMenu.ShowWithoutCloseButton(
                            transform.position + Vector3.up * 1.5f,
                            "Shady Spot",
                            ("Dig", UnearthChest)
                        );
                    }
                }
            );

            digTrigger.gameObject.OnTriggerExit(
                (coll) =>
                {
                    if (coll.gameObject.CompareTag("Player"))
                    {
                        // Unlike the first stage, leaving here does not close an open Dig menu.
                        diggable = false;
                    }
                }
            );

            chestOpenTrigger.gameObject.OnTriggerEnter(
                (coll) =>
                {
                    if (!coll.gameObject.CompareTag("Player")) return;

                    if (SaveData.profile.quackbeardsCoveTreasureHuntProgress == 3)
                    {
                        openable = true;
                    }
                }
            );

            chestOpenTrigger.gameObject.OnTriggerExit(
                (coll) =>
                {
                    if (coll.gameObject.CompareTag("Player"))
                    {
                        openable = false;
                    }
                }
            );
        }

        void Update()
        {
            // Polled each frame so the trigger turns on as soon as both items are held; nothing
            // here turns it off.
            if (Inventory.GetItem<SpecialItem>(17) != null && Inventory.GetItem<SpecialItem>(15) != null  //clue + map
                && SaveData.profile.quackbeardsCoveTreasureHuntProgress == 2)
            {
                digTrigger.enabled = true;
            }

            var rightClickDown = GameInputManager.GetKeyDown(GameInputManager.Control.Select);
            if (diggable && rightClickDown)
            {
                UnearthChest();
            }
            if (openable && rightClickDown)
            {
                OpenChest();
            }

            ProcessChestClicks();
        }

        public void OnDrawGizmos()
        {
            // Editor aid marking the NavMesh point the duck will dig from, if one lies within 5
            // units.
            if (NavMesh.SamplePosition(playerDigPosition, out var buriedNavHit, maxDistance: 5f, ~0))
            {
                Gizmos.color = Color.green;
                Gizmos.DrawSphere(buriedNavHit.position, 0.2f);
            }
        }

        void ProcessChestClicks()
        {
            // Hover and click handling stops once the chest is hidden or the counter reaches 4.
            if (!chest.activeSelf || SaveData.profile.quackbeardsCoveTreasureHuntProgress >= 4) return;

            // Cast a ray from the camera through the mouse position
            var ray = Mivoza.CameraFinder.main.ScreenPointToRay(Input.mousePosition);
            //create a hit variable that will store the return value(s) from our raycast
            var hits = Physics.RaycastAll(ray);

            // RaycastAll finds the chest even when other colliders are in front of it.
            foreach (var hit in hits)
            {
                if (hit.transform == chest.transform) //pointing at the chest
                {
                    //let the player know they can click it
                    chestHighlight.WhiteHighlight();

                    if (GameInputManager.GetKeyUp(GameInputManager.Control.LeftMouse))
                    {
                        if (openable)
                        {
                            OpenChest();
                        }
                        else
                        {
                            //go to the chest
                            NavMesh.SamplePosition(chest.transform.position + chest.transform.forward * 0.5f, out var navHit, 2, ~0);
                            // Arrival calls OpenChest, which checks only the counter, so the chest
                            // opens without its trigger having been entered.
                            OverworldDuckMovement.instance.SetDestinationAndPerformAction(navHit.position, onArrive: OpenChest);
                        }
                    }
                    // Returning keeps the highlight on while hovering.
                    return;
                }
            }

            //player isn't looking at the chest, make sure no highlights are visible
            chestHighlight.RemoveWhiteHighlight();
        }

        public void UnearthChest()
        {
            // Whichever of the menu entry or the Select key runs first starts the dig; later calls
            // return here.
            if (!diggable) return;
            diggable = false;
            digTrigger.enabled = false;
            // Advanced before the animation, so a reload during the dig shows the closed chest.
            SaveData.profile.quackbeardsCoveTreasureHuntProgress = 3;

            OverworldDuckMovement.instance.AutoMovement();
            NavMesh.SamplePosition(playerDigPosition, out var hit, 5f, ~0);
            Co.WaitUntil(() => !ContextMenu.isShowing).Then(() =>
            {
                OverworldDuckMovement.instance.SetDestination(hit.position);
            });
            // This stage needs the duck within 0.7 units of the snapped point before it freezes,
            // closer than the other stages' 1 unit.
            Co.WaitUntil(() => Vector3.Distance(OverworldDuckMovement.instance.rb.position, hit.position) < 0.7f)
            .Then(() =>
            {
                OverworldDuckMovement.instance.ToggleMovement(false, instantAnim: true);
            })
            .Wait(0.2f)
            .Then(() =>
            {
                // Shovel and particles stay active for the 5.5 s wait that follows.
                OverworldDuckMovement.instance.duckAnimation.Dig(LocalExtensions.GetDirection(chest.transform.position - hit.position, 2f));
                shovelObject.SetActive(true);
                digParticles.Play();
            })
            .Wait(5.5f)
            .Then(() =>
            {
                shovelObject.SetActive(false);
                chest.SetActive(true);
                // Awake left this trigger off at counter 2; entering it at counter 3 sets
                // openable.
                chestOpenTrigger.enabled = true;
                Instantiate(smokeParticles).transform.position = OverworldDuckMovement.instance.rb.position;
                OverworldDuckMovement.instance.duckAnimation.ExpressionHappy(LocalExtensions.GetDirection(chest.transform.position - hit.position, 2f),
                    () =>
                    {
                        OverworldDuckMovement.instance.ToggleMovement(true, instantAnim: true);
                    }
                );
            });
        }

        void OpenChest()
        {
            // Guarded by the counter rather than a flag, so every call after the first returns
            // here.
            if (SaveData.profile.quackbeardsCoveTreasureHuntProgress >= 4) return;
            openable = false;
            chestOpenTrigger.enabled = false;
            SaveData.profile.quackbeardsCoveTreasureHuntProgress = 4; //completed 2 puzzles

            // Special item 14 is granted at once, before the lid animation.
            Inventory.AddItem(new SpecialItem(14));
            Co.Animate(
                0.5f,
                f =>
                {
                    // About deltaTime × 240 degrees per call, roughly 120 degrees over 0.5 s of
                    // frames, matching the pose Awake sets.
                    chestLid.transform.Rotate(
                        Vector3.right,
                        Time.deltaTime * -240
                    );
                },
                Co.Ease.In
            )
            .Then(() =>
            {
                PopupManager.AddToQueue(
                    new NewThing().InitItem(new SpecialItem(14))
                );
                // Queued after the new-item popup, opening the inventory focused on item 14.
                PopupManager.AddToQueue(new InventoryUI
                {
                    focusItem = new SpecialItem(14)
                });
            })
            ;
        }
    }
}
