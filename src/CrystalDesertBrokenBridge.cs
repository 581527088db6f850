/*
 * Shows the desert bridge as broken or fixed, and plays its repair. The bridge counts as fixed
 * when the save flag is set or the current area is Sunflower Ravine. A bridge fixed at load loses
 * its blocker and snaps to the end of its animation. PlayBridgeFixCutscene animates the repair
 * and, four seconds later, saves the flag, enables the colliders and removes the blocker.
 */
using System.Collections.Generic;
using UnityEngine;
using Mivoza;

public class CrystalDesertBrokenBridge : MonoBehaviour
{
    public GameObject blocker;
    public List<GameObject> fixedBridgeColliders;
    public GameObject brokenBridge;
    public GameObject fixedBridge;
    public Animator bridgeAnimator;

    bool hasWonTournament => SaveData.GetOverworldArea(WorldMap.Area.CrystalDesert).beatenTournamentChampion;
    bool hasFixedBridge => SaveData.profile.hasFixedCrystalDesertBridge || SaveData.profile.currentArea == WorldMap.Area.SunflowerRavine;
    
    void Awake()
    {
        if (hasFixedBridge)
        {
            Destroy(blocker);
            
            brokenBridge.SetActive(false);
            fixedBridge.SetActive(true);
            bridgeAnimator.SetTrigger("FixBridgeInstant");
        }
        // These lines run in both cases; for a broken bridge they hide the fixed model and its
        // colliders.
        brokenBridge.gameObject.SetActive(!hasFixedBridge);
        fixedBridge.gameObject.SetActive(hasFixedBridge);
        fixedBridgeColliders.ForEach(c => c.SetActive(hasFixedBridge));
    }

    public void PlayBridgeFixCutscene()
    {
        // The highlight stays off until the four-second repair wait ends.
        fixedBridge.GetComponent<DrawHighlight>().enabled = false;
        fixedBridge.gameObject.SetActive(true);
        bridgeAnimator.SetTrigger("FixBridge");
        bridgeAnimator.speed = 1;
        Co.Wait(4).Then(() =>
        {
            fixedBridge.GetComponent<DrawHighlight>().enabled = true;

            SaveData.profile.hasFixedCrystalDesertBridge = true;
            fixedBridgeColliders.ForEach(c => c.SetActive(true));
            Destroy(blocker);
        });
    }
}
