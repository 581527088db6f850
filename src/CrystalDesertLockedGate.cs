/*
 * Controls the three-lock desert gate. An opened gate is posed open at start. Otherwise Start
 * wires hover highlighting, plus an Unlock menu that opens on a click or on walking inside. It
 * then matches key items 19, 20 and 21 against the recorded desert keys. A newly found Archery or
 * balloon key is recorded and plays its lock's unlock cutscene; recorded keys just hide their
 * lock. TryUnlock walks the duck to a nav-mesh point before the gate and opens it only when all
 * three key items are held.
 */
using System.Collections.Generic;
using UnityEngine;
using Mivoza;
using static Overworld.OverworldDuckMovement;
using static Mivoza.Co;

public class CrystalDesertLockedGate : MonoBehaviour
{
    public GameObject insideTrigger;
    public Transform leftGate, rightGate;
    public List<DrawHighlight> gateHighlighters;
    public List<GameObject> locks;
    public UnityEngine.AI.NavMeshObstacle gateBlocker;
    public TournamentBuilding tournamentBuilding;
    /// <summary>
    /// Offset from the gate's position; GetFrontOfGateDestination snaps it to the nav mesh to give
    /// the duck's walk target.
    /// </summary>
    public Vector3 frontOfGateLocal;
    /// <summary>
    /// Camera pose shared by the lock cutscene and TryUnlock.
    /// </summary>
    public Vector3 tryOpenCameraPos;
    public Vector3 tryOpenCameraRotationEuler;
    public ParticleSystem poofParticles;
    public AudioClip unlockSound;
    
    bool nearGate;

    void Start()
    {
        nearGate = false;
        
        if (SaveData.profile.hasOpenedCrystalDesertGate)
        {
            // TryUnlock turns each gate at 200 degrees per second for 0.5 s, about 100 degrees, so
            // this reproduces the opened pose.
            leftGate.Rotate(Vector3.up, 100);
            rightGate.Rotate(Vector3.up, -100);
            gateBlocker.enabled = false;
            locks.ForEach(l => l.SetActive(false));
            return;
        }

        // The tournament building stays disabled until TryUnlock opens the gate.
        tournamentBuilding.enabled = false;
        
        Rigidbody rb = GetComponent<Rigidbody>();
        MouseEvents.OnMouseEnter(rb, () =>
        {
            if (Overworld.OverworldNpcManager.instance.dialogueInProgress || SaveData.profile.hasOpenedCrystalDesertGate) return;
            gateHighlighters.ForEach(h => h.WhiteHighlight());
        });
        MouseEvents.OnMouseExit(rb, () =>
        {
            if (Overworld.OverworldNpcManager.instance.dialogueInProgress || SaveData.profile.hasOpenedCrystalDesertGate) return;
            gateHighlighters.ForEach(h => h.RemoveWhiteHighlight());
        });
        MouseEvents.OnMouseUpAsAButton(rb, () =>
        {
            if (Overworld.OverworldNpcManager.instance.dialogueInProgress || SaveData.profile.hasOpenedCrystalDesertGate) return;
            // Walking starts at once, so the duck heads for the gate while the menu is showing.
            Overworld.OverworldDuckMovement.instance.SetDestination(GetFrontOfGateDestination());
            ContextMenu.ShowWithoutCloseButton(transform.position + Vector3.up * 2, "Locked Gate", ("Unlock", TryUnlock));
        }, LayerExtensions.GetLayerMask("NPC"));
        
        // Entering the inside trigger offers the same menu without a click. Leaving it closes
        // whatever context menu is open.
        CollisionHelper.OnTriggerEnter(insideTrigger, other =>
        {
            if (!other.gameObject.CompareTag("Player") || SaveData.profile.hasOpenedCrystalDesertGate) return;
            nearGate = true;
            ContextMenu.ShowWithoutCloseButton(transform.position + Vector3.up * 2, "Locked Gate", ("Unlock", TryUnlock));
        });
        CollisionHelper.OnTriggerExit(insideTrigger, other =>
        {
            if (other.gameObject.CompareTag("Player")) ContextMenu.CloseMenu();
        });

        // Locks are checked in index order: 0 is Archery with item 19, 1 is Valley with item 20, 2
        // is HotAirBalloon with item 21.
        if (Inventory.ContainsItem(new SpecialItem(19)))
        {
            if (SaveData.profile.collectedCrystalDesertKeys.Contains(SaveData.Profile.CrystalDesertKeyType.Archery))
            {
                locks[0].SetActive(false);
            }
            else
            {
                // The first load after item 19 is gained records the key and plays lock 0's
                // cutscene. Later loads take the branch above and only hide the lock.
                SaveData.CollectCrystalDesertKey(SaveData.Profile.CrystalDesertKeyType.Archery);
                PlayGateUnlock(0);
            }
        }
        if (Inventory.ContainsItem(new SpecialItem(20)))
        {
            if (SaveData.profile.collectedCrystalDesertKeys.Contains(SaveData.Profile.CrystalDesertKeyType.Valley))
            {
                locks[1].SetActive(false);
            }
            else
            {
                // No cutscene here: CrystalDesertValleyKey calls PlayGateUnlock(1) itself when it
                // is picked up.
                SaveData.CollectCrystalDesertKey(SaveData.Profile.CrystalDesertKeyType.Valley);
            }
        }
        if (Inventory.ContainsItem(new SpecialItem(21)))
        {
            if (SaveData.profile.collectedCrystalDesertKeys.Contains(SaveData.Profile.CrystalDesertKeyType.HotAirBalloon))
            {
                locks[2].SetActive(false);
            }
            else
            {
                SaveData.CollectCrystalDesertKey(SaveData.Profile.CrystalDesertKeyType.HotAirBalloon);
                PlayGateUnlock(2);
            }
        }
    }

    /// <summary>
    /// Draws a red sphere in the editor at the nav-mesh point the duck walks to.
    /// </summary>
    void OnDrawGizmos()
    {
        Gizmos.color = Color.red;
        Gizmos.DrawSphere(GetFrontOfGateDestination(), 0.1f);
    }
    
    Vector3 GetFrontOfGateDestination()
    {
        UnityEngine.AI.NavMeshHit navMeshHit;
        // Searches for the nearest nav-mesh point within 2 units of the offset position.
        UnityEngine.AI.NavMesh.SamplePosition(transform.position + frontOfGateLocal, out navMeshHit, 2, UnityEngine.AI.NavMesh.AllAreas);
        return navMeshHit.position;
    }

    /// <summary>
    /// Cutscene for one lock. It suspends the HUD, duck movement, camera follow and dialogue-gated
    /// input, and frames the gate. It then animates, poofs and hides the lock, and a curtain
    /// transition restores control.
    /// </summary>
    public void PlayGateUnlock(int lockIndex)
    {
        OverworldHUD.instance.Hide();
        WorldCamera.instance.moveOnLoadRoutine?.Stop();
        // Stopping the move-on-load routine again one frame later also covers a routine started
        // after this call in the same frame. Movement is disabled in that same later step.
        Co.WaitOneFrame().Then(() =>
        {
            Overworld.OverworldDuckMovement.instance.ToggleMovement(false, true);
            WorldCamera.instance.moveOnLoadRoutine?.Stop();
        });
        WorldCamera.instance.enabled = false;
        // The gate's mouse handlers check this flag, so hover and clicks are ignored while the
        // cutscene runs.
        Overworld.OverworldNpcManager.instance.dialogueInProgress = true;
        
        CameraFinder.main.transform.position = tryOpenCameraPos;
        CameraFinder.main.transform.rotation = Quaternion.Euler(tryOpenCameraRotationEuler);
            
        // Timeline: the lock animator starts at 0.5 s, poof and sound play at 1.833 s, the lock
        // hides at 2.5 s, and then the curtain transition runs.
        Mivoza.Co.Wait(0.5f).Then(() =>
        {
            locks[lockIndex].GetComponent<Animator>().enabled = true;
        }).Wait(1.333f).Then(() =>
        {
            poofParticles.transform.position = locks[lockIndex].transform.position;
            poofParticles.Play();
            Mivoza.SFX.PlayClip(unlockSound);
        }).Wait(0.667f).Then(() =>
        {
            locks[lockIndex].SetActive(false);
        }).Then(() => Transition.ToAction(() =>
            {
                OverworldHUD.instance.StopHiding();
                Overworld.OverworldDuckMovement.instance.ToggleMovement(true);
                WorldCamera.instance.enabled = true;
                Overworld.OverworldNpcManager.instance.dialogueInProgress = false;
                locks[lockIndex].SetActive(false);
            }, Transition.Type.curtains
        ));
    }

    /// <summary>
    /// Walks the duck to the gate while easing the camera to the gate pose, then checks the keys
    /// and plays a happy or sad reaction. The gate opens only with all three keys. Three seconds
    /// after arrival, a curtain transition returns control and shows a popup if keys were missing.
    /// </summary>
    void TryUnlock()
    {
        OverworldHUD.instance.Hide();
        
        // The starting pose is captured so the 1-second Animate can blend from it to the gate
        // pose.
        Vector3 cameraStartPos = CameraFinder.main.transform.position;
        Vector3 cameraStartRotationEuler = CameraFinder.main.transform.rotation.eulerAngles;
        WorldCamera.instance.enabled = false;
        Animate(1, f =>
        {
            CameraFinder.main.transform.position = ExtensionMethods.Lerp(f, cameraStartPos, tryOpenCameraPos);
            CameraFinder.main.transform.rotation = Quaternion.Lerp(Quaternion.Euler(cameraStartRotationEuler), Quaternion.Euler(tryOpenCameraRotationEuler), f);
        });
        
        Overworld.OverworldDuckMovement.instance.AutoMovement();
        Overworld.OverworldDuckMovement.instance.SetDestinationAndPerformAction(GetFrontOfGateDestination(), () =>
        {
            Overworld.OverworldDuckMovement.instance.ToggleMovement(false);

            // This checks inventory items, not recorded desert keys; items 19, 20 and 21 must all
            // be held.
            bool unlockable = Inventory.ContainsItem(new SpecialItem(19)) &&
                              Inventory.ContainsItem(new SpecialItem(20)) &&
                              Inventory.ContainsItem(new SpecialItem(21));

            var animationDirection = DuckAnimation.Direction.SouthEast;
            Overworld.OverworldDuckMovement.instance.duckAnimation.Idle(animationDirection, DuckAnimation.IdleType.Breathe);
            // After a 1 s pause the duck reacts. The flag, blocker and gate-swing steps come after
            // the If on unlockable.
            Mivoza.Co.Wait(1f).Then(() =>
            {
                if (unlockable) Overworld.OverworldDuckMovement.instance.duckAnimation.ExpressionHappy(animationDirection, () => {});
                else Overworld.OverworldDuckMovement.instance.duckAnimation.ExpressionSad(animationDirection, () => {});
            }).If(() => unlockable).Then(() =>
            {
                tournamentBuilding.enabled = true;
                
                SaveData.profile.hasOpenedCrystalDesertGate = true;
                gateBlocker.enabled = false;
            }).Animate(0.5f, f =>
            {
                // Rotation scales with Time.deltaTime, not f, so each gate turns about 200 × 0.5 =
                // 100 degrees whatever the easing.
                leftGate.Rotate(Vector3.up * (Time.deltaTime * 200));
                rightGate.Rotate(Vector3.up * (Time.deltaTime * -200));
            }, Ease.In);
            // This separate 3 s wait starts when the duck arrives, alongside the chain above, so
            // the transition is timed from arrival.
            Mivoza.Co.Wait(3f).Then(() =>
            {
                Debug.Log("then");
                
                Transition.targetScene = Game.sceneName;
                Transition.ToAction(() =>
                {
                    WorldCamera.instance.enabled = true;
                    // Snapping puts the world camera straight back on its target from the cutscene
                    // pose.
                    WorldCamera.instance.SnapToTargetPositionAndRotation();
                    Overworld.OverworldDuckMovement.instance.ToggleMovement(true);
                    OverworldHUD.instance.StopHiding();

                    // Only a failed unlock queues the missing-keys popup.
                    if (!unlockable)
                    {
                        PopupManager.AddToQueue(new SingleButtonNoTitle
                        {
                            message = "You don't have all 3 keys you need to unlock this gate. Try looking around the desert for them!",
                            buttonLabel = "Oh..."
                        });
                    }
                }, Transition.Type.curtains);
            });
        });
    }
}
