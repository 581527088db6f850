/*
 * Runs the first stage of the hunt, tracked by the shared save counter
 * quackbeardsCoveTreasureHuntProgress. Digging is possible only at 0, and only while special items
 * 15 and 16 are both in the inventory. Digging sets the counter to 1, and opening the revealed
 * chest sets it to 2 and grants special item 17. Awake restores the chest's visibility, lid pose
 * and trigger states from the counter, and subscribes trigger callbacks that raise or clear
 * diggable and openable. Update polls the item requirement, routes Select presses, and handles
 * hovering over and clicking the chest.
 */
using Overworld;
using System.Linq;
using UnityEngine;
using UnityEngine.AI;
using Mivoza;


namespace Overworld
{
    public class BuriedTreasureHuntClue : MonoBehaviour
    {
        public GameObject chest;
        public GameObject shovelObject;
        public ParticleSystem digParticles;
        public GameObject smokeParticles;

        public Vector3 playerDigPosition;

        GameObject chestLid;
        Collider digTrigger;
        Collider chestOpenTrigger;
        DrawHighlight chestHighlight;

        /// <summary>
        /// True only while the player is inside the dig trigger at counter 0.
        /// </summary>
        public bool diggable { get; private set; }
        /// <summary>
        /// True only while the player is inside the chest trigger at counter 1.
        /// </summary>
        bool openable;
        /// <summary>
        /// Set by the first OpenChest call, so later calls from the Select key, a click or arrival
        /// at the chest return at once.
        /// </summary>
        bool opened;

        void Awake()
        {
            chestHighlight = chest.GetComponent<DrawHighlight>();
            chestLid = chest.GetChild(0);
            digTrigger = GetComponent<Collider>();
            chestOpenTrigger = chest.GetComponent<Collider>();

            shovelObject.SetActive(false);
            // Counter 0 shows no chest, 1 shows it closed, and 2 or more shows it open.
            var chestShouldBeActive = SaveData.profile.quackbeardsCoveTreasureHuntProgress >= 1;
            var chestShouldBeOpened = SaveData.profile.quackbeardsCoveTreasureHuntProgress >= 2;
            chest.SetActive(chestShouldBeActive);
            // Without both items 15 and 16 the trigger stays off, so walking over the spot does
            // nothing.
            digTrigger.enabled = SaveData.profile.quackbeardsCoveTreasureHuntProgress == 0 && Inventory.GetItem<SpecialItem>(15) != null && Inventory.GetItem<SpecialItem>(16) != null; //map + shovel
            chestOpenTrigger.enabled = chestShouldBeActive && !chestShouldBeOpened;

            if (chestShouldBeOpened)
            {
                // Puts the lid at the angle the opening animation reaches.
                chestLid.transform.Rotate(Vector3.right, -120);
            }

            //Listen for when player enters trigger and offer digging when player is near the spot
            digTrigger.gameObject.OnTriggerEnter(
                (coll) =>
                {
                    if (!coll.gameObject.CompareTag("Player")) return;

                    // The counter is checked again at entry, so a finished dig offers no menu.
                    if (SaveData.profile.quackbeardsCoveTreasureHuntProgress == 0) //puzzle solved, ready to dig
                    {
                        diggable = true;
                        ContextMenu.ShowWithoutCloseButton(
                            transform.position + Vector3.up * 1.5f,
                            "Sandy Spot",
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
                        // Leaving the spot also closes the Dig menu, so its entry cannot be used
                        // from elsewhere.
                        ContextMenuBase.CloseMenu();
                    }
                }
            );

            chestOpenTrigger.gameObject.OnTriggerEnter(
                (coll) =>
                {
                    if (!coll.gameObject.CompareTag("Player")) return;

                    if (SaveData.profile.quackbeardsCoveTreasureHuntProgress == 1)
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
            // Polled each frame so the dig trigger turns on as soon as both items are held,
            // without a scene reload; it is only ever turned on here, never off.
            if (Inventory.GetItem<SpecialItem>(16) != null && Inventory.GetItem<SpecialItem>(15) != null  //map + shovel
                && SaveData.profile.quackbeardsCoveTreasureHuntProgress == 0)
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
            // Editor aid: marks where the duck will stand to dig, if a NavMesh point lies within 5
            // units.
            if (NavMesh.SamplePosition(playerDigPosition, out var buriedNavHit, maxDistance: 5f, ~0))
            {
                Gizmos.color = Color.green;
                Gizmos.DrawSphere(buriedNavHit.position, 0.2f);
            }
        }

        void ProcessChestClicks()
        {
            // Hover and click handling stops once the chest is hidden or already opened.
            if (!chest.activeSelf || SaveData.profile.quackbeardsCoveTreasureHuntProgress >= 2) return;

            // Cast a ray from the camera through the mouse position
            var ray = Mivoza.CameraFinder.main.ScreenPointToRay(Input.mousePosition);
            //create a hit variable that will store the return value(s) from our raycast
            var hits = Physics.RaycastAll(ray);

            // RaycastAll returns every collider on the ray, so objects in front of the chest do
            // not block it.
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
                            // This OpenChest does not check openable, so arrival opens the chest
                            // even if its trigger was never entered.
                            OverworldDuckMovement.instance.SetDestinationAndPerformAction(navHit.position, onArrive: OpenChest);
                        }
                    }
                    // Returning keeps the highlight on while the cursor stays over the chest.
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
            SaveData.profile.quackbeardsCoveTreasureHuntProgress = 1;

            OverworldDuckMovement.instance.AutoMovement();
            NavMesh.SamplePosition(playerDigPosition, out var hit, 5f, ~0);
            // Walking starts once the context menu has closed.
            Co.WaitUntil(() => !ContextMenu.isShowing).Then(() =>
            {
                OverworldDuckMovement.instance.SetDestination(hit.position);
            });
            // Waits until the duck is within 1 unit of the snapped dig point, then freezes
            // movement.
            Co.WaitUntil(() => Vector3.Distance(OverworldDuckMovement.instance.rb.position, hit.position) < 1)
            .Then(() =>
            {
                OverworldDuckMovement.instance.ToggleMovement(false, instantAnim: true);
            })
            .Wait(0.2f)
            .Then(() =>
            {
                // The dig faces the chest as seen from the configured dig point, while the
                // expression below uses the NavMesh-snapped point; the two differ only when
                // snapping moved the point.
                OverworldDuckMovement.instance.duckAnimation.Dig(LocalExtensions.GetDirection(chest.transform.position - playerDigPosition, 2f));
                shovelObject.SetActive(true);
                digParticles.Play();
            })
            .Wait(5.5f)
            .Then(() =>
            {
                shovelObject.SetActive(false);
                chest.SetActive(true);
                // Awake left this trigger off at counter 0; the player must still enter it, or
                // click the chest, to open it.
                chestOpenTrigger.enabled = true;
                Instantiate(smokeParticles).transform.position = OverworldDuckMovement.instance.rb.position;
                OverworldDuckMovement.instance.duckAnimation.ExpressionHappy(LocalExtensions.GetDirection(chest.transform.position - hit.position, 2f),
                    () =>
                    {
                        // Control returns once the happy expression finishes.
                        OverworldDuckMovement.instance.ToggleMovement(true, instantAnim: true);
                    }
                );
            });
        }

        void OpenChest()
        {
            if (opened) return;
            opened = true;

            openable = false;
            chestOpenTrigger.enabled = false;
            // Recorded before the lid animation and the popups run.
            SaveData.profile.quackbeardsCoveTreasureHuntProgress = 2; //completed the first puzzle

            Inventory.AddItem(new SpecialItem(17));
            Co.Animate(
                0.5f,
                f =>
                {
                    // About deltaTime × 240 degrees per call; over 0.5 s of frames this sums to
                    // roughly the 120 degrees Awake uses for an opened chest.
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
                    new NewThing().InitItem(new SpecialItem(17))
                );
                // After the new-item popup, an inventory view focused on item 17 is queued.
                PopupManager.AddToQueue(new InventoryUI
                {
                    focusItem = new SpecialItem(17)
                });
            })
            ;
        }
    }
}
