/*
 * Elevator minigame entrance. It is switched off once the desert's tournament ticket is held.
 * Otherwise hovering highlights the elevator, and a click opens the entry menu and walks the duck
 * to the cutscene avatar's spot. Enter hides the player duck and HUD inside a cut transition. A
 * timed cutscene then runs the elevator, moves the cutscene avatar onto it and sinks it before
 * calling the base Enter.
 */
using UnityEngine;
using Mivoza;
using static Mivoza.Co;

public class CrystalMineMinigameEntrance : MinigameEntrance
{
    public Vector3 cutsceneCameraPosition;
    public Vector3 cutsceneCameraRotationEuler;
    public Animator elevatorAnimator;
    public Avatar cutsceneDuckAvatar;
    public GameObject elevator;
    public AudioClip liftSound;
    
    bool hovered;
    bool entering;
    void Start()
    {
        cutsceneDuckAvatar.SetAppearance(Avatar.mainDuckAvatar.appearance);
        // The avatar stays hidden until Enter, but its position still serves as the walk target on
        // click.
        cutsceneDuckAvatar.gameObject.SetActive(false);

        entering = false;

        // With the ticket held, the collider is off and no mouse handlers are registered, so the
        // entrance can't be used.
        if (Inventory.ContainsItem(SpecialItem.TournamentTicketForArea(WorldMap.Area.CrystalDesert)))
        {
            GetComponent<Collider>().enabled = false;
            return;
        }

        Rigidbody rb = elevator.GetComponent<Rigidbody>();
        MouseEvents.OnMouseEnter(rb, () =>
        {
            if (Overworld.OverworldNpcManager.instance.dialogueInProgress || entering) return;
            hovered = true;
            elevator.GetComponentInChildren<DrawHighlight>().WhiteHighlight();
        }, LayerExtensions.GetLayerMask("NPC"));
        MouseEvents.OnMouseExit(rb, () =>
        {
            hovered = false;
            elevator.GetComponentInChildren<DrawHighlight>().RemoveWhiteHighlight();
        }, LayerExtensions.GetLayerMask("NPC"));
        MouseEvents.OnMouseUpAsAButton(rb, () =>
        {
            if (Overworld.OverworldNpcManager.instance.dialogueInProgress || entering) return;
            ContextMenu.Show(transform.position + popupLocalPosition, minigameLocationDisplayName, (enterButtonLabel, Enter));
            Overworld.OverworldDuckMovement.instance.SetDestination(cutsceneDuckAvatar.transform.position);
        }, LayerExtensions.GetLayerMask("NPC"));
    }

    protected override void Update()
    {
        // While dialogue or entry is in progress, each frame clears the hover state, the highlight
        // and any open menu before the base update.
        if (Overworld.OverworldNpcManager.instance.dialogueInProgress || entering)
        {
            hovered = false;
            elevator.GetComponentInChildren<DrawHighlight>().RemoveWhiteHighlight();
            ContextMenu.CloseMenu();
        }
        
        base.Update();
    }

    protected override void Enter()
    {
        // The collider is disabled and entering is set, which the mouse handlers and Update check,
        // so entry can't start twice.
        GetComponent<Collider>().enabled = false;
        entering = true;
        insideTrigger = false;
        Overworld.OverworldNpcManager.instance.dialogueInProgress = true;
        Destroy(ContextMenu.instance.gameObject);

        Transition.ToAction(() => {
            Overworld.OverworldMainDuck.instance.CachePosition();
            Overworld.OverworldDuckMovement.instance.gameObject.SetActive(false);
            OverworldHUD.instance.Hide();
            Overworld.OverworldDuckMovement.instance.ToggleMovement(false, true);
            CameraFinder.main.GetComponent<WorldCamera>().enabled = false;
            CameraFinder.main.transform.position = cutsceneCameraPosition;
            CameraFinder.main.transform.rotation = Quaternion.Euler(cutsceneCameraRotationEuler);
            
            DuckAnimation duckAnimator = cutsceneDuckAvatar.GetComponent<DuckAnimation>();
            cutsceneDuckAvatar.SetAppearance(Avatar.mainDuckAvatar.appearance);

            duckAnimator.Idle(DuckAnimation.Direction.NorthEast, DuckAnimation.IdleType.Breathe);
            cutsceneDuckAvatar.gameObject.SetActive(true);
            
            // The start position is captured after activation and used as the origin of the run
            // onto the elevator.
            Vector3 cutsceneDuckStartPosition = cutsceneDuckAvatar.transform.position; 

            elevatorAnimator.SetTrigger("TriggerHit");
            // Timeline after the trigger: the elevator pauses at 2.25 s, the duck runs for 1 s
            // from 2.35 s, and faces south-east at 3.35 s. The elevator resumes at 3.85 s, the
            // lift sound plays at 6.6 s, and the descent ends near 8.6 s.
            Co.Wait(2.25f).Then(() => elevatorAnimator.speed = 0)
                .Wait(0.1f).Then(() => duckAnimator.Run(DuckAnimation.Direction.NorthEast))
                .Animate(1, f =>
                {
                    // The target is 0.7 units above the elevator's current position, which is
                    // paused during this run.
                    cutsceneDuckAvatar.transform.position = ExtensionMethods.Lerp(f, cutsceneDuckStartPosition, elevatorAnimator.gameObject.transform.position + Vector3.up * 0.7f);
                }, Ease.Linear)
                .Then(() =>
                {
                    cutsceneDuckAvatar.transform.SetScaleX(1);
                    duckAnimator.Idle(DuckAnimation.Direction.SouthEast, DuckAnimation.IdleType.Breathe);
                    // Resetting the origin to the arrival point makes the descent start from on
                    // the elevator.
                    cutsceneDuckStartPosition = cutsceneDuckAvatar.transform.position;
                })
                .Wait(0.5f).Then(() => elevatorAnimator.speed = 1)
                .Wait(2.75f).Then(() => Mivoza.SFX.PlayClip(liftSound))
                .Animate(2, f =>
                {
                    // f runs from 0 to 1, so the avatar sinks 3 units in total over 2 s.
                    cutsceneDuckAvatar.transform.position = cutsceneDuckStartPosition - Vector3.up * (f * 3);
                }, Ease.In).Then(() =>
                {
                    // Dialogue input is released before the base Enter takes over.
                    Overworld.OverworldNpcManager.instance.dialogueInProgress = false;
                    base.Enter();
                });
        }, Transition.Type.cut);
    }
}
