/*
 * Shows race commentary from a static queue, one comment at a time, using the Dialogue system and
 * a commentator portrait. Update shows the head comment only when readyToContinue is set and that
 * comment's condition, if it has one, holds. readyToContinue is set again two seconds after
 * Dialogue reports a finished sentence. The conditions read race ducks by fixed index and the
 * whirlpool's state. The portrait pops in on the first comment, swaps sprites with a shrink and
 * regrow when the expression changes, and shrinks away on hide.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Mivoza;

public class IntroRace : MonoBehaviour
{
    public Image commentator;
    public Sprite[] expressionSprites;

    /// <summary>
    /// Text, portrait expression, and an optional gate. upper places both the bubble and the
    /// portrait near the top of the screen rather than the bottom.
    /// </summary>
    public class Comment
    {
        public string comment;
        public Expression expression;
        public Func<bool> condition;
        public bool upper;

        public Comment(string comment, Expression expression, bool upper, Func<bool> condition = null)
        {
            this.upper = upper;
            this.comment = comment;
            this.expression = expression;
            this.condition = condition;
        }
    }

    /// <summary>
    /// Comments are removed from the front as they are shown. Because the list is static and
    /// initialised once, it is not refilled when this component is created again.
    /// </summary>
    static List<Comment> commentQueue = new List<Comment>()
    {
        new Comment("Good afternoon and welcome to the *race!*" ,          Expression.Intro, true     ),

        new Comment("Today we have a *newly hatched* racer, Let’s see how they do!",          Expression.Happy, true     ),

        new Comment("*Amelia* taking the lead choosing to *fly* for this section, a wise decision", Expression.Serious, false, () => ameliaStartsToFly),

        new Comment("Then again, maybe not! THAT looks like it hurt!"                         , Expression.Nervous, false, () => ameliaDies),

        new Comment("Just *3 ducks* left in the race now as we approach *Ribbon River...*"    , Expression.Serious, false ),

        new Comment("Looks like *Marina* is taking the water route"                           , Expression.Happy, true    , () => marinaStartsToSwim),

        new Comment("Oo-err! That can’t be good! *Marina*, our very own *swimming* expert, is out of the race as well - what a disaster!", Expression.Nervous, false   , () => marinaDies),

        new Comment("Only *2 ducks remain!* That ticket to *Featherhaven Island* is within their grasp!", Expression.Happy, false ),

        new Comment("*Pogo* makes a wild *jump* onto a very *precarious looking* bridge!"     , Expression.Nervous, false    , () => pogoStartsToJump),

        new Comment("*UNBELIEVABLE!* WHAT A STAGGERING TURN OF EVENTS! That’s some serious *bad luck!*", Expression.Shouting, false, () => pogoDies),

        new Comment("With the *unfortunate loss* of our other contenders, *<player>* is home free", Expression.Happy, false)
    };
    /// <summary>
    /// Fixed race slots: index 2 is read as Amelia, 3 as Marina and 1 as Pogo. Marina's exit is
    /// read from the whirlpool rather than her dead flag.
    /// </summary>
    static bool ameliaStartsToFly => Race.instance.raceDucks[2].state    == RaceDuck.State.Flying;
    static bool ameliaDies        => Race.instance.raceDucks[2].dead     == true;
    static bool marinaStartsToSwim => Race.instance.raceDucks[3].state    == RaceDuck.State.Swimming;
    static bool marinaDies        => Whirlpool.instance.sucked == true;
    static bool pogoStartsToJump   => Race.instance.raceDucks[1].state    == RaceDuck.State.Jumping;
    static bool pogoDies          => Race.instance.raceDucks[1].dead     == true;
    int currentDialogue;
    public VoiceClip[] voiceClips;
    static string playerName;

    int voiceClipId;
    bool showingComment;
    /// <summary>
    /// Starts true so the first, unconditional comment appears on the first Update.
    /// </summary>
    bool readyToContinue = true;
    Expression currentExpression = Expression.None;

    void Start()
    {
        playerName = SaveData.profile.mainDuck.name;
        readyToContinue = true;
        Dialogue.canvasSortOrder = 1;
        Dialogue.scale = 1;
        Dialogue.SetTextStyle(Dialogue.TextStyle.Normal);
        Dialogue.SetName("Fruitflop");
        // Each finished sentence waits two seconds and then re-arms Update for the next comment.
        Dialogue.OnSentenceCompleted += () => Co.Wait(2).Then(OnDialogueFinished);
    }

    void OnDialogueFinished()
    {
        readyToContinue = true;
    }


    void ShowComment(Comment comment)
    {
        // Viewport (0.75, 0.85) for upper comments and (0.75, 0.12) for lower ones, converted to
        // screen pixels.
        var dialogueTargetPos = CameraFinder.main.ViewportToScreenPoint(new Vector3(0.75f, comment.upper ? 0.85f : 0.12f));
        print(comment);
        print(comment.comment);

        // The "<player>" token is replaced with the main duck's name read in Start.
        string showComment = comment.comment.Replace("<player>", playerName);

        var dialogueTargetOffset = new Vector2(0, comment.upper ? 0.35f : -0.38f);
        print(showComment);
        print(dialogueTargetOffset);
        print(dialogueTargetPos);
        Dialogue.ShowSimple(showComment, dialogueTargetOffset, 800, dialogueTargetPos);

     
        // Forces a fixed text speed for commentary; OnDestroy sets it back to -1.
        Dialogue.overrideTextSpeed = 1;
        Co.Wait(0.3f).Then(() =>
        {
            // One clip per comment shown, in queue order, so voiceClips needs at least as many
            // entries as there are comments.
            voiceClips[voiceClipId].Play();
            voiceClipId++;
        });

        commentator.transform.SetLocalPosY(comment.upper ? 415 : -385);
        // When nothing is on screen, the sprite is set at once and the portrait scales from 0 to 1
        // with an elastic ease.
        if (!showingComment)
        {
            commentator.sprite = expressionSprites[(int)comment.expression];
            currentExpression = comment.expression;
            Co.Animate(0.4f, (f) => commentator.transform.SetScaleXYZ(f), Co.Ease.OutElastic);
        }

        // When a comment is already showing, the portrait is swapped only if the expression
        // differs: it shrinks, changes sprite, then regrows. With the same expression, only the
        // text and the portrait's height change.
        if (currentExpression != comment.expression && showingComment)
        {
            Co.Animate(0.3f, (f) => commentator.transform.SetScaleXYZ(1 - f), Co.Ease.In)
            .Then(() =>
            {
                commentator.sprite = expressionSprites[(int)comment.expression];
                currentExpression = comment.expression;
            })
            .Animate(0.4f, (f) => commentator.transform.SetScaleXYZ(f), Co.Ease.OutElastic);
        }

        showingComment = true;
    }

    void HideComment()
    {
        // Hiding twice is a no-op. Resetting currentExpression to None after shrinking means the
        // next comment sets its sprite fresh.
        if (!showingComment) return;
        showingComment = false;
        Dialogue.Close();
        print("HIDING COMMENT");
        Co.Animate(0.3f, (f) => commentator.transform.SetScaleXYZ(1 - f), Co.Ease.In)
            .Then(() => currentExpression = Expression.None);
    }

    void Update()
    {
        if (readyToContinue)
        {
            // If the head comment's condition is not met, the current bubble is hidden and the
            // queue waits. For example, after "Just 3 ducks left" and its two-second delay, the
            // bubble closes until Marina starts swimming. An empty queue also hides the bubble.
            if (commentQueue.Count == 0 || (commentQueue[0].condition != null && !commentQueue[0].condition.Invoke()))
            {
                HideComment();
                return;
            }

            // The comment is removed as it is shown. readyToContinue stays false until that
            // sentence completes and two more seconds pass.
            if (commentQueue[0].condition == null || commentQueue[0].condition())
            {
                print(2);
                ShowComment(commentQueue.RemoveAtAndGet(0));
                readyToContinue = false;
            }
        }
    }

    void OnDestroy()
    {
        Dialogue.overrideTextSpeed = -1;
    }

    public enum Expression { Happy, Intro, Nervous, Serious, Shouting, None }
}
