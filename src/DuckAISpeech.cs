/*
 * Runs a duck's speech: it can wait for a partner duck to listen and then teach that duck each
 * thought it produces, and it supplies thought sprites and the anchor transforms for bubbles.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Mivoza;

public class DuckAISpeech : MonoBehaviour {
    
    [SerializeField] private Transform thoughtLocation;
    [SerializeField] private Transform speakLocation;
    [SerializeField] private Sprite[] thoughts;
    private DuckTalking duckTalking;
    private DateTime timeSinceLastThought;
    private float thoughtTimer;
    public TalkativeAIDuck talkingToOtherAIDuck;
    public TalkativeAIDuck duckAI;
    private bool talking = false;
    private Co.Routine waitingOnDuck;

    private void Awake() {
        duckTalking = GetComponentInChildren<DuckTalking>(true);
        duckAI = GetComponent<TalkativeAIDuck>();
    }

    /// <summary>
    /// Waits until the partner is Listening or cleared; a cleared partner, as after StopTalking,
    /// ends the wait without talking. The partner is read when each thought arrives and is passed
    /// as a one-item list.
    /// </summary>
    public void StartTalking() {
        waitingOnDuck = Co.WaitUntil(() => talkingToOtherAIDuck == null ||
                                           talkingToOtherAIDuck.state == DuckAI.State.Listening)
            .Then(() => {
                if (talkingToOtherAIDuck == null) return;
                duckTalking.StartTalking(thought => {
                     duckAI.Teach(new() {talkingToOtherAIDuck}, thought); 
                });
            });
    }
    /// <summary>
    /// Talks with a caller-given callback and no partner or wait.
    /// </summary>
    public void StartTalking(Action<TalkativeAIDuck.ThoughtPositivity> action) {
        duckTalking.StartTalking(action);
    }

    public void StopTalking() {
        // Cancels any pending wait so a cleared partner cannot start talking later.
        waitingOnDuck?.Stop();
        duckTalking.StopTalking();
        talkingToOtherAIDuck = null;
    }

    public void SetTalkingDuck(TalkativeAIDuck aiDuck) {
        talkingToOtherAIDuck = aiDuck;
    }

    public DuckAI GetTalkingDuck() {
        return talkingToOtherAIDuck;
    }

    /// <summary>
    /// The thought sprites are listed in ThoughtType order.
    /// </summary>
    public Sprite GetThoughtSprite(TalkativeAIDuck.ThoughtType thoughtType) {
        return thoughts[(int)thoughtType];
    }

    public Transform GetThoughtLocation() {
        return thoughtLocation;
    }
    
    public Transform GetSpeakLocation() {
        return speakLocation;
    }
}
