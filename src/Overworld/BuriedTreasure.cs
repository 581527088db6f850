/*
 * Runs the last dig of a three-stage treasure hunt, tracked by the shared save counter
 * quackbeardsCoveTreasureHuntProgress. This stage acts only at 4, when the spot is ready to dig;
 * it moves the counter to 5 when digging begins and to 6 when the chest is opened, which grants
 * the area's tournament ticket. Awake rebuilds the chest, lid and triggers from the saved counter,
 * and registers trigger callbacks that raise or clear the diggable and openable flags as the
 * player enters or leaves. Update turns a Select press or a click on the chest into UnearthChest
 * or OpenChest, and each of those checks its flag first, so repeated input acts only once.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.AI;
using Mivoza;


namespace Overworld
{
    public class BuriedTreasure : MonoBehaviour
    {
        /// <summary>
        /// Object revealed by digging; its first child serves as the lid, and it carries the
        /// highlight and the open trigger collider.
        /// </summary>
        public GameObject chest;
        public GameObject shovelObject;
        public ParticleSystem digParticles;
        public GameObject smokeParticles;
        public OverworldNpcDuck mapNpc;
        public OverworldNpcDuck shovelNpc;

        /// <summary>
        /// Point the duck walks to before digging; at runtime and in the gizmo it is snapped to the
        /// nearest NavMesh point within 5 units.
        /// </summary>
        public Vector3 playerDigPosition;

        /// <summary>
        /// True only while the player is inside the dig trigger at counter 4; cleared on exit and
        /// when digging starts.
        /// </summary>
        public bool diggable { get; private set; }
        DrawHighlight chestHighlight;
        GameObject chestLid;
        Collider digTrigger;
        Collider chestOpenTrigger;
        /// <summary>
        /// True only while the player is inside the chest trigger at counter 5; OpenChest returns
        /// at once without it.
        /// </summary>
        bool openable;

        void Awake()
        {
            chestHighlight = chest.GetComponent<DrawHighlight>();
            chestLid = chest.GetChild(0);
            digTrigger = GetComponent<Collider>();
            chestOpenTrigger = chest.GetComponent<Collider>();

            shovelObject.SetActive(false);
            // Thresholds map the counter to scene state: at 4 the chest is hidden and digging is
            // allowed, at 5 it is shown closed, and at 6 or more it is shown open; below 4
            // everything stays hidden and disabled.
            var chestShouldBeActive = SaveData.profile.quackbeardsCoveTreasureHuntProgress >= 5;
            var chestShouldBeOpened = SaveData.profile.quackbeardsCoveTreasureHuntProgress >= 6;
            chest.SetActive(chestShouldBeActive);
            digTrigger.enabled = SaveData.profile.quackbeardsCoveTreasureHuntProgress == 4;
            chestOpenTrigger.enabled = chestShouldBeActive && !chestShouldBeOpened;

            if (chestShouldBeOpened)
            {
                // Puts the lid at the angle the opening animation reaches, so a reloaded scene
                // shows the same open pose.
                chestLid.transform.Rotate(Vector3.right, -120);
            }

            //Listen for when player enters trigger and offer digging when player is near the spot
            digTrigger.gameObject.OnTriggerEnter(
                (coll) =>
                {
                    if (!coll.gameObject.CompareTag("Player")) return;

                    // The counter is read again at entry time, so entering after the dig has
                    // started offers no menu.
                    if (SaveData.profile.quackbeardsCoveTreasureHuntProgress == 4) //puzzle solved, ready to dig
                    {
                        diggable = true;
                        // The Dig entry calls UnearthChest, which pressing Select while diggable
                        // is true also reaches.
                        ContextMenu.ShowWithoutCloseButton(
                            transform.position + Vector3.up * 1.5f,
                            "Sunny Spot",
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
                        diggable = false;
                    }
                }
            );

            chestOpenTrigger.gameObject.OnTriggerEnter(
                (coll) =>
                {
                    if (!coll.gameObject.CompareTag("Player")) return;

                    if (SaveData.profile.quackbeardsCoveTreasureHuntProgress == 5)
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

        void Start()
        {
            // Diagnostics: logs the counter and the ticket count, then the id of every special
            // item held.
            print(SaveData.profile.quackbeardsCoveTreasureHuntProgress.ToString() + " " + Inventory.GetCount(SpecialItem.TournamentTicketForArea(WorldMap.Area.QuackbeardsCove)).ToString());
            foreach (var item in Inventory.GetItems().Where(i => i is SpecialItem))
            {
                item.print("ID " + (item as SpecialItem).id);
            }

            //Integrity check
            if (SaveData.profile.quackbeardsCoveTreasureHuntProgress == 6 && Inventory.GetCount(SpecialItem.TournamentTicketForArea(WorldMap.Area.QuackbeardsCove)) == 0) //supposed to have the tournament ticket by now
            {
                // A save at counter 6 with no ticket is given one here; this runs only when the
                // count is exactly zero, so a player who already holds one gets no second copy.
                print("Integrity check - giving tournament ticket");
                Inventory.AddItem(SpecialItem.TournamentTicketForArea(WorldMap.Area.QuackbeardsCove));
            }
        }

        void Update()
        {
            // Switches the trigger on every frame at counter 4, in case the counter reached 4
            // after Awake left it off.
            if (SaveData.profile.quackbeardsCoveTreasureHuntProgress == 4)
            {
                digTrigger.enabled = true;
            }

            // Read once per frame and tested against both flags.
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
            // Editor aid: draws a green marker where the duck will stand to dig, or nothing when
            // no NavMesh point lies within 5 units.
            if (NavMesh.SamplePosition(playerDigPosition, out var buriedNavHit, maxDistance: 5f, ~0))
            {
                Gizmos.color = Color.green;
                Gizmos.DrawSphere(buriedNavHit.position, 0.2f);
            }
        }

        void ProcessChestClicks()
        {
            // Hover and click handling stops once the chest is hidden or the stage is complete.
            if (!chest.activeSelf || SaveData.profile.quackbeardsCoveTreasureHuntProgress >= 6) return;

            // Cast a ray from the camera through the mouse position
            var ray = Mivoza.CameraFinder.main.ScreenPointToRay(Input.mousePosition);
            //create a hit variable that will store the return value(s) from our raycast
            var hits = Physics.RaycastAll(ray);

            // RaycastAll returns every collider along the ray, so the chest is found even behind
            // other objects.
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
                            // When not yet openable, the duck walks to a NavMesh point about half
                            // a unit in front of the chest and calls OpenChest on arrival; that
                            // call succeeds only if entering the chest trigger has set openable by
                            // then.
                            OverworldDuckMovement.instance.SetDestinationAndPerformAction(navHit.position, onArrive: OpenChest);
                        }
                    }
                    // Returning here skips the highlight removal below, so the highlight stays on
                    // while the cursor is over the chest.
                    return;
                }
            }

            //player isn't looking at the chest, make sure no highlights are visible
            chestHighlight.RemoveWhiteHighlight();
        }

        public void UnearthChest()
        {
            // Whichever of the menu entry or the Select key runs first starts the dig; any later
            // call returns here.
            if (!diggable) return;
            diggable = false;
            digTrigger.enabled = false;
            // The counter advances before the animation, so a reload during the dig already shows
            // the closed chest of stage 5.
            SaveData.profile.quackbeardsCoveTreasureHuntProgress = 5;

            OverworldDuckMovement.instance.AutoMovement();
            NavMesh.SamplePosition(playerDigPosition, out var hit, 5f, ~0);
            // Walking starts only after the context menu has closed.
            Co.WaitUntil(() => !ContextMenu.isShowing).Then(() =>
            {
                OverworldDuckMovement.instance.SetDestination(hit.position);
            });
            // The chain waits until the duck is within 1 unit of the dig point, freezes its
            // movement, pauses 0.2 s, plays the dig for 5.5 s, and then reveals the chest.
            Co.WaitUntil(() => Vector3.Distance(OverworldDuckMovement.instance.rb.position, hit.position) < 1)
            .Then(() =>
            {
                OverworldDuckMovement.instance.ToggleMovement(false, instantAnim: true);
            })
            .Wait(0.2f)
            .Then(() =>
            {
                OverworldDuckMovement.instance.duckAnimation.Dig(LocalExtensions.GetDirection(chest.transform.position - hit.position, 2f));
                shovelObject.SetActive(true);
                digParticles.Play();
            })
            .Wait(5.5f)
            .Then(() =>
            {
                shovelObject.SetActive(false);
                chest.SetActive(true);
                // Awake disabled this trigger at counter 4; the player must still enter it to set
                // openable.
                chestOpenTrigger.enabled = true;
                Instantiate(smokeParticles).transform.position = OverworldDuckMovement.instance.rb.position;
                OverworldDuckMovement.instance.duckAnimation.ExpressionHappy(LocalExtensions.GetDirection(chest.transform.position - hit.position, 2f),
                    () =>
                    {
                        // Player control returns only when the happy expression finishes.
                        OverworldDuckMovement.instance.ToggleMovement(true, instantAnim: true);
                    }
                );
            });
        }

        void OpenChest()
        {
            if (!openable) return;

            openable = false;
            chestOpenTrigger.enabled = false;
            // Recorded before the lid animation and popup run.
            SaveData.profile.quackbeardsCoveTreasureHuntProgress = 6; //completed all steps of this treasure hunt minigame

            Inventory.AddItem(SpecialItem.TournamentTicketForArea(WorldMap.Area.QuackbeardsCove));
            Co.Animate(
                0.5f,
                f =>
                {
                    // Each call turns the lid by deltaTime × 240 degrees. If it runs every frame
                    // for the 0.5 s duration, the total is about 120 degrees, the same angle Awake
                    // gives an already opened chest.
                    chestLid.transform.Rotate(
                        Vector3.right,
                        Time.deltaTime * -240
                    );
                },
                Co.Ease.In
            )
            .Then(() =>
            {
                // The ticket popup is queued only after the lid animation ends.
                PopupManager.AddToQueue(
                    new NewThing().InitItem(SpecialItem.TournamentTicketForArea(WorldMap.Area.QuackbeardsCove))
                );
            })
            ;
        }
    }
}
