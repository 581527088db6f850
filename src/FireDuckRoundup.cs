/*
 * Plays a one-shot fire duck scene after the scene is reloaded and ends it by adding that duck to
 * the recruit queue. Trigger caches the player's location and sets a static flag that outlives the
 * reload. On Start the fire duck replaces another NPC, the flag is cleared, and dialogue, movement
 * and the HUD are locked. Once the dialogue finishes, a transition back into the same scene
 * restores the NPCs and pushes the recruit.
 */
using UnityEngine;
using Mivoza;

public class FireDuckRoundup : MonoBehaviour
{
    /// <summary>
    /// Static, so it survives the scene reload; the first AttemptCutscene that sees it consumes it.
    /// </summary>
    private static bool triggered;
    private static Vector3 playerCutscenePosition
    {
        get
        {
            return new Vector3(-0.08f, 1.35f, -7.05f);
        }
    }
    
    public Overworld.OverworldNpcDuck fireDuck;
    public GameObject npcToHide;

    private void Start()
    {
        AttemptCutscene();
    }

    public void ForceCutscene()
    {
        Trigger();
        Application.LoadLevel(Application.loadedLevelName);
    }

    private void AttemptCutscene()
    {
        fireDuck.gameObject.SetActive(triggered);
        npcToHide.gameObject.SetActive(!triggered);
        
        Debug.Log("Start");
        
        if (!triggered)
        {
            return;
        }
        
        triggered = false;
        
        Overworld.OverworldNpcManager.instance.dialogueInProgress = true;
        Dialogue.canExit = false;
        
        Overworld.OverworldDuckMovement.instance.ToggleMovement(false, true);
        OverworldHUD.instance.Hide();
        
        // The first wait passes at once because the flag was just set; the second waits until
        // something ends the dialogue and clears it.
        Co.WaitUntil(() => Overworld.OverworldNpcManager.instance.dialogueInProgress)
            .WaitUntil(() => !Overworld.OverworldNpcManager.instance.dialogueInProgress)
            .Then(() =>
            {
                Dialogue.canExit = true;
                Transition.targetScene = Game.sceneName;
                
                Transition.ToAction(() =>
                {
                    fireDuck.gameObject.SetActive(false);
                    npcToHide.gameObject.SetActive(true);
                    
                    RecruitQueue.Push(new RecruitQueue.RecruitQueueDuck
                    {
                        duck = fireDuck.duck,
                        areaRaceId = -1
                    }, true);
                });
            });
    }

    public static void Trigger()
    {
        Overworld.OverworldMainDuck.CacheLocation(playerCutscenePosition, "Volcano Centre", DuckAnimation.Direction.SouthEast);
        Overworld.OverworldMainDuck.CacheDuckBeingRaced(3);
        triggered = true;
    }

    private void OnDrawGizmos()
    {
        Gizmos.color = Color.yellow;
        Gizmos.DrawSphere(playerCutscenePosition, 0.1f);
    }
}
