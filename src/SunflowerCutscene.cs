/*
 * Sets up the ravine after the crane mini game and plays its reward cutscene. A static play flag,
 * set when the mini game is won, makes Start schedule the cutscene and show the beach version of
 * the scene. If the player already owns the sunflower crowns, the beach version is shown without
 * the cutscene; otherwise the original layout is kept. The cutscene grants the crowns, so later
 * loads take the second branch.
 */
using UnityEngine;
using Mivoza;
using Co = Mivoza.Co;

public class SunflowerCutscene : MonoBehaviour
{
    public static bool play;
    Animator animator;
    public GameObject pat;
    public GameObject patBeach;
    public GameObject climbableVines;
    void Awake()
    {
        animator = GetComponent<Animator>();
        animator.enabled = false;
    }

    void Start()
    {
        if (play)
        {
            // The cutscene is scheduled half a second later, but the beach layout is switched on
            // right away.
            Co.Wait(0.5f).Then(PlayCutscene);
            
            pat.SetActive(false);
            patBeach.SetActive(true);
            climbableVines.SetActive(true);
        }
        else if (Inventory.ContainsItem(new SpecialItem(SpecialItemID.SunflowerCrowns)))
        {
            
            pat.SetActive(false);
            patBeach.SetActive(true);
            climbableVines.SetActive(true);
        }
        else 
        {
            
            climbableVines.SetActive(false);
            patBeach.SetActive(false);
            pat.SetActive(true);
        }
        
    }

    public void PlayCutscene()
    {
        // Clearing the flag first stops the cutscene from playing again when the scene reloads.
        play = false;
        animator.enabled = true;
        OverworldHUD.instance.Hide();
        Overworld.OverworldDuckMovement.instance.ToggleMovement(false, true);
        Overworld.OverworldNpcManager.instance.dialogueInProgress = true;
        // The world camera is disabled so the animator can drive the camera during the cutscene.
        GetComponent<WorldCamera>().enabled = false;
        animator.Play("Cutscene");
        Co.Wait(5.5f).Then(()=> 
        {
            
            Mivoza.Transition.ToAction(() =>
            {
                animator.enabled = false;
                
                GetComponent<WorldCamera>().enabled = true;
                // Once the camera has returned, the beach NPC starts its dialogue and the crowns
                // are added.
                GetComponent<WorldCamera>().Return(() =>
                {
                    patBeach.GetComponentInChildren<Overworld.OverworldNpcDuck>().StartDialogue();
                    Inventory.AddItem(new SpecialItem(SpecialItemID.SunflowerCrowns));
                    Co.WaitUntil(() => Dialogue.showing).Then(() => {
                        Dialogue.instance.bubble.exitButton.SetActive(false);
                        // Checks whether the beach NPC is left of the main duck on screen and
                        // picks the matching back-facing idle direction.
                        var flip = (Mivoza.CameraFinder.main.WorldToScreenPoint(patBeach.GetComponentInChildren<Avatar>().transform.position).x <
                            Mivoza.CameraFinder.main.WorldToScreenPoint(Overworld.OverworldMainDuck.instance.avatar.transform.position).x);
                        patBeach.GetComponentInChildren<DuckAnimation>().Idle(flip ? DuckAnimation.Direction.NearestLeftBack : DuckAnimation.Direction.NearestRightBack, patBeach.GetComponent<Overworld.OverworldNpc>().idleAnimationType);
                        patBeach.GetComponentInChildren<DuckAnimation>().ForceLastAnimation();
                    });
                });
            });    
        });
    }
}
