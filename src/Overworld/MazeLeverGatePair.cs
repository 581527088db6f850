/*
 * Lets the player open one maze gate by pulling its lever, and keeps that gate open across
 * sessions. Whether the gate is open is read live from the saved profile's opened-gate set, so
 * that set is the only record of it. Awake sets the scene to match the saved state. While the gate
 * is closed, trigger callbacks on the lever track whether the player is in range. Update
 * highlights the lever and, on Select or a click on the lever, calls ActivateLever. ActivateLever
 * records the gate as opened and animates the handle and gate while player movement is paused.
 */
namespace Overworld;

using UnityEngine;
using Mivoza;

public class MazeLeverGatePair : MonoBehaviour
{
    public int id;
    public GameObject lever;
    public GameObject leverHandle;
    public GameObject gate;
    public float gateRotation = -70;
    /// <summary>
    /// Key into the saved opened-gate set; two pairs sharing an id open and close together.
    /// </summary>
    bool gateOpen => SaveData.profile.mazeGatesOpened.Contains(id);
    Collider leverTriggerArea;
    DrawHighlight leverHighlight;
    bool insideLeverTriggerArea;
    public AudioClip leverSound;

    void Awake()
    {
        leverTriggerArea = lever.GetComponent<Collider>();
        leverHighlight = lever.GetComponent<DrawHighlight>();
        // An already-open gate gets no trigger, so the icon and highlight never appear for it.
        leverTriggerArea.enabled = !gateOpen;
        insideLeverTriggerArea = false;
        if (!gateOpen)
        {
            CollisionHelper.OnTriggerEnter(lever, other =>
            {
                if (other.gameObject.CompareTag("Player"))
                {
                    // The flag is set inside the texture callback, so the player counts as in
                    // range only once the icon can be shown.
                    GraphicsCache.GetBlockedObjectiveIcon(0, texture =>
                    {
                        insideLeverTriggerArea = true;
                        // The predicate turns true when the player leaves or the lever fires,
                        // which ends the overhead icon.
                        OverworldHUD.instance.ShowOverheadIcon(texture, () => !insideLeverTriggerArea, false);
                    });
                }
            });
            CollisionHelper.OnTriggerExit(lever, other =>
            {
                if (other.gameObject.CompareTag("Player"))
                {
                    insideLeverTriggerArea = false;
                }
            });
        }
        else
        {
            // Puts an already-open gate directly into the end pose that ActivateLever reaches by
            // animation: handle turned 60 degrees and gate turned by gateRotation.
            leverHandle.transform.Rotate(Vector3.right * 60);
            gate.transform.Rotate(Vector3.up * gateRotation);
        }
    }

    void Update()
    {
        if (insideLeverTriggerArea)
            leverHighlight.WhiteHighlight();
        else
            leverHighlight.RemoveWhiteHighlight();

        if (gateOpen || !insideLeverTriggerArea)
        {
            return;
        }
        if (GameInputManager.GetKeyDown(GameInputManager.Control.Select))
        {
            ActivateLever();
        }
        else if (GameInputManager.GetKeyUp(GameInputManager.Control.LeftMouse) && !OverworldNpcManager.instance.dialogueInProgress)
        {
            // A click counts only if some hit along the ray belongs to the lever's own rigidbody,
            // so clicking nearby scenery does nothing.
            var hits = Physics.RaycastAll(CameraFinder.main.ScreenPointToRay(Input.mousePosition));
            foreach (var hit in hits)
            {
                if (hit.rigidbody && hit.rigidbody == lever.GetComponent<Rigidbody>())
                {
                    ActivateLever();
                }
            }
        }
    }

    void ActivateLever()
    {
        // Saving first makes gateOpen true at once, so Update's early return blocks a second
        // activation during the animation.
        SaveData.profile.mazeGatesOpened.Add(id);
        leverTriggerArea.enabled = false;
        insideLeverTriggerArea = false;
        leverHighlight.RemoveWhiteHighlight();
        OverworldHUD.instance.Hide();
        OverworldDuckMovement.instance.ToggleMovement(false, idle: true);
        Mivoza.Co.
        Wait(1).
        Then(() => SFX.PlayClip(leverSound)).
        Animate(1, f =>
        {
            // The step is scaled by frame time, so if Animate runs it each frame for its one
            // second the handle turns about 60 degrees and the gate about gateRotation in total.
            leverHandle.transform.Rotate(Vector3.right, 60 * Time.deltaTime);
            gate.transform.Rotate(Vector3.up, gateRotation * Time.deltaTime);
        }, Mivoza.Co.Ease.InOut).
        Then(() =>
        {
            OverworldHUD.instance.StopHiding();
            // Movement comes back only after the animation ends, so the player cannot walk through
            // a half-open gate.
            OverworldDuckMovement.instance.ToggleMovement(true);
        });
    }
}
