using System;
using System.Collections.Generic;
using UnityEngine;
using Mivoza;

/// <summary>
/// A flock duck that has thoughts and chats: other ducks can walk up to it and talk, teaching it
/// and befriending it as they go.
/// </summary>
public class TalkativeAIDuck : DuckAI
{
    public enum ThoughtType
    {
        Amazed,
        Angry,
        Bad,
        ChatWithDuck,
        Chopping,
        Confused,
        Cross,
        Delicious,
        Distress,
        Farming,
        Good,
        Greet,
        Heartbroken,
        Inaccessible,
        Joy,
        Mining,
        Music,
        SevereNeglect,
        Strong,
        Tick,
        Toilet,
        Trapped,
        TrashBall,
        Weather,
        ZZZ
    }

    public enum ThoughtPositivity
    {
        Negative,
        Neutral,
        Positive
    }

    const float chatLength = 6f;
    const float thoughtCooldown = 3f;

    /// <summary>
    /// Other ducks leave a busy duck alone; the time runs down each frame.
    /// </summary>
    public bool isBusy => busyTime > 0;

    float busyTime;
    float nextThoughtTime;
    DuckAI partner;
    Co.Routine chatRoutine;

    protected override void Update()
    {
        base.Update();
        busyTime = Mathf.Max(0, busyTime - Time.deltaTime);
    }

    public void SetIsBusy(float seconds)
    {
        busyTime = seconds;
    }

    /// <summary>
    /// Thoughts closer together than the cooldown are dropped unless checkCooldown is false. Every
    /// thought kept goes to the duck's thought list; showBubble also shows it above the duck.
    /// </summary>
    public override void HaveThought(ThoughtType thoughtType, string customText = null, bool showBubble = true, bool checkCooldown = true)
    {
        if (checkCooldown && Time.time < nextThoughtTime)
        {
            return;
        }

        nextThoughtTime = Time.time + thoughtCooldown;
        duck.thoughts.AddThought(new Duck.Thought
        {
            time = SaveData.profile.gameTime,
            type = thoughtType,
            customThought = customText != null,
            customText = customText
        });

        if (showBubble && CanvasObjectSpawner.instance)
        {
            CanvasObjectSpawner.instance.SpawnThoughtBubble(duckAISpeech.GetThoughtSprite(thoughtType), GetThoughtLocation(), 2f);
        }
    }

    public bool CanHaveDecorationBoost()
    {
        return isDuckVisible && state != State.Sleeping && !isBusy;
    }

    /// <summary>
    /// Each thing said cheers or saddens the listeners a little, builds friendship both ways, and
    /// teaches each listener experience in a skill this duck is better at.
    /// </summary>
    public void Teach(List<TalkativeAIDuck> listeners, ThoughtPositivity thoughtPositivity)
    {
        foreach (var listener in listeners)
        {
            var learner = listener.GetDuck();
            learner.attributes.AddHappiness(thoughtPositivity switch
            {
                ThoughtPositivity.Positive => 0.02f,
                ThoughtPositivity.Negative => -0.02f,
                _ => 0f
            });
            duck.AddFriendship(learner.id, 0.01f);
            learner.AddFriendship(duck.id, 0.01f);

            if (Duck.Stats.GetAllBetterSkills(duck.stats, learner.stats, out var skills))
            {
                var skill = skills.Random();
                learner.stats.GetStat(skill).xp += Mathf.CeilToInt(duck.stats.GetLevel(skill) / 10f);
            }
        }
    }

    /// <summary>
    /// The duck in a chat with this one, whether this one speaks or listens.
    /// </summary>
    public DuckAI GetTalkingDuck()
    {
        return partner;
    }

    public void StartTalking(Action<ThoughtPositivity> action)
    {
        duckAISpeech.StartTalking(action);
    }

    public override FlockNeed GetFlockNeed()
    {
        return FlockNeed.Speaking;
    }

    /// <summary>
    /// Another duck walks up to this one to chat; on arrival it speaks and this one listens.
    /// </summary>
    public override void AIDuckInteract(DuckAI duckAI, bool directed = false, int extraData = -1)
    {
        if (duckAI is not TalkativeAIDuck speaker)
        {
            duckAI.movement.StartMoving(true);
            return;
        }

        speaker.movement.StartMoving(new[] { movement.GetOldGridPosition() }, directed, () => Chat(speaker, directed), this, extraData);
    }

    void Chat(TalkativeAIDuck speaker, bool directed)
    {
        speaker.taskManager.StartAction(State.Speaking, directed, this);
        taskManager.StartAction(State.Listening, false, speaker);
        speaker.LookAt(GetTransform().position);
        LookAt(speaker.GetTransform().position);
        speaker.duckAISpeech.SetTalkingDuck(this);
        speaker.duckAISpeech.StartTalking();
        speaker.chatRoutine = Co.Wait(chatLength).Then(speaker.EndChat);
    }

    void EndChat()
    {
        if (partner is TalkativeAIDuck listener)
        {
            listener.HaveThought(ThoughtType.ChatWithDuck, null, false);
            listener.SetIsBusy(chatLength * 2);
        }

        HaveThought(ThoughtType.ChatWithDuck, null, false);
        SetIsBusy(chatLength * 2);
        movement.StartMoving(true);
    }

    /// <summary>
    /// The partner is the duck chatting with this one, whichever side of the chat it is on.
    /// </summary>
    public override void SetAssignedDuck(DuckAI duckAI)
    {
        partner = duckAI;
    }

    public override DuckAI GetAssignedDuck()
    {
        return partner;
    }

    public override bool HasAssignedDuck(DuckAI duckAI = null)
    {
        if (duckAI && partner == duckAI)
        {
            return false;
        }

        return partner;
    }

    /// <summary>
    /// The partner left the chat, so this duck stops talking or listening and moves on.
    /// </summary>
    public override void UnAssignDuck()
    {
        if (!partner)
        {
            return;
        }

        partner = null;
        chatRoutine?.Stop();
        if (state is State.Listening or State.Speaking)
        {
            movement.StartMoving(true);
        }
    }
}
