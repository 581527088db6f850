/*
 * Runs the news-studio cutscene in one of three modes: the pre-race intro, the post-race outro,
 * and the ending broadcast. NextDialogue picks the mode from two static flags, with ending checked
 * before outro. Each mode's method branches on the inherited currentDialogue counter and then
 * increments it, so each call advances exactly one step. The intro's final step sets up the race
 * globals and sets outro, so the next load of this scene plays the outro instead. The
 * ShowDialogueNewsRoom override plays a voice clip for every line shown, and Update sways the
 * spotlights.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using Mivoza;
using Random = UnityEngine.Random;

public class IntroCutscene : NewsCutscene
{
    public NewsCutscene.Anchor fruitflop;
    public Transform[] spotlights;
    public Transform tv;

    /// <summary>
    /// Static, so it keeps its value across scene loads. It is reset to 0 only on the intro's first
    /// line. The intro shows six lines and plays clips 0 to 5. The outro does not reset it, so its
    /// three lines play clips 6, 7 and 8 of voiceClips.
    /// </summary>
    static int voiceClipId;
    public VoiceClip[] voiceClips;
    /// <summary>
    /// Indexed by endingVoiceClipId, which starts at 0 on each load. The ending's six lines use
    /// entries 0 to 5.
    /// </summary>
    public VoiceClip[] endingVoiceClips;
    public float spotlightRotation;
    public float spotlightSpeed;

    /// <summary>
    /// Static because it has to survive the trip to the race scene and back. Once set, later loads
    /// of this cutscene play the outro until it finishes or is skipped.
    /// </summary>
    static bool outro;
    /// <summary>
    /// Public and static, and checked before outro. It is cleared only after the ending's final
    /// fade or a skip, right before the credits transition.
    /// </summary>
    public static bool ending;

    /// <summary>
    /// The source of the line currently being voiced. It is stopped before the next clip starts so
    /// that two lines never overlap.
    /// </summary>
    AudioSource currentVoiceClip;

    /// <summary>
    /// Hides every child of tv and then enables only the child at screenId, so the screen index
    /// follows the children's order under tv.
    /// </summary>
    void ChangeTV(int screenId)
    {
        foreach (var t in tv.GetChildren())
            t.gameObject.Deactivate();

        tv.GetChild(screenId).gameObject.Activate();
    }

    protected override void NextDialogue()
    {
        base.NextDialogue();

        if (ending)
        {
            ShowNextDialogueEnding();
            return;
        }

        if (outro)
        {
            ShowNextDialogueOutro();
            return;
        }

        ShowNextDialogue();
    }

    void ShowNextDialogue()
    {
        // Outside this scene the method returns before the increment, so the intro sequence never
        // advances anywhere else.
        if (Game.sceneName != "Intro News Studio") return;

        string playerName;
        // With an empty flock there is no main duck to read, so the literal "Player" is used
        // instead.
        if (SaveData.profile.flockDucks.Count > 0)
            playerName = SaveData.profile.mainDuck.name;
        else
            playerName = "Player";


        if (currentDialogue == 0)
        {
            voiceClipId = 0;
            ShowDialogueNewsRoom("Welcome to today’s special coverage of the Adventure District grand open *race* on DNN. I’m *Fruitflop*", fruitflop);
            fruitflop.lookingAtCamera = true;
        }

        if (currentDialogue == 1)
        {
            ShowDialogueNewsRoom("And I’m *Rosebud.* We’ve had a bit of pre-race drama, haven’t we, Fruitflop?", rosebud);
            rosebud.lookingAtCamera = true;
            // Staggered timers: Rosebud looks away after 2 seconds and Fruitflop after 3, both
            // without waiting for the line to finish.
            Co.Wait(2).Then(() => rosebud.lookingAtCamera = false);
            Co.Wait(3).Then(() => fruitflop.lookingAtCamera = false);
        }

        if (currentDialogue == 2)
        {
            ShowDialogueNewsRoom("That’s right! The favourite to win, *Marco,* has had to *bow out* of the race for what he calls “family reasons”", fruitflop);
            ChangeTV(1);
            fruitflop.lookingAtCamera = false;
            rosebud.lookingAtCamera = false;
        }

        if (currentDialogue == 3)
        {

            ShowDialogueNewsRoom("The last minute replacement racer is a newly hatched duck called *" + playerName + "*. " +
            "Racing against 3 veterans of the sport, how do you fancy *" + playerName + "’s* chances?", rosebud);
            ChangeTV(2);
            rosebud.lookingAtCamera = true;
            Co.Wait(3).Then(() => rosebud.lookingAtCamera = false);
        }

        if (currentDialogue == 4)
        {
            ShowDialogueNewsRoom("*" + playerName + "* will certainly have to surprise us if they want to win that *grand prize* of an all expenses paid trip to *Featherhaven Island!*", fruitflop);
            ChangeTV(3);
        }

        if (currentDialogue == 5)
        {
            ShowDialogueNewsRoom("It looks like the racers are *ready,* let’s watch!", rosebud);
            rosebud.lookingAtCamera = true;
            Co.Wait(1).Then(() => fruitflop.lookingAtCamera = true);
        }

        if (currentDialogue == 6)
        {

            // The race globals are set before the transition so the Race scene can read them when
            // it loads. Setting outro here means the next time this cutscene loads, NextDialogue
            // goes to ShowNextDialogueOutro.
            Race.raceName = "IntroCutsceneRace";
            SaveData.profile.currentArea = WorldMap.Area.NewsRoom;
            Race.enemyDucks = new List<Duck>() { new Duck() };
            Dialogue.speakerHighlightColour = fruitflop.colour;
            DnnTransition.ToScene("Race", false);
            outro = true;
        }

        currentDialogue++;
    }

    void ShowNextDialogueOutro()
    {
        string playerName;
        if (SaveData.profile.flockDucks.Count > 0)
            playerName = SaveData.profile.mainDuck.name;
        else
            playerName = "Player";


        if (currentDialogue == 0)
        {
            ShowDialogueNewsRoom("Wow! What an *incredible* race!", rosebud);
        }
        if (currentDialogue == 1)
        {

            ShowDialogueNewsRoom("Who would have thought our new favourite hatchling, *"+ playerName + "*, would take the win?!", fruitflop);
            ChangeTV(2);
        }
        
        if (currentDialogue == 2)
        {
            ShowDialogueNewsRoom("Congratulations to *"+ playerName +"*, we hope you enjoy your *prize* of a trip to *Featherhaven Island!*", rosebud);
            rosebud.lookingAtCamera = true;
            Co.Wait(1).Then(() => fruitflop.lookingAtCamera = true);
        }

        if (currentDialogue == 3)
        {
            // Fades musicDipAmount linearly from 0.25 to 0 over half a second; for example, at f =
            // 0.5 it is 0.125. Only after the fade are outro cleared and the flyover scene loaded.
            Co.Animate(0.5f, (f) => musicDipAmount = f.Lerp(0.25f, 0f), Co.Ease.Linear)
            .Then(() =>
            {
                Tutorial.showTutorial = true;
                outro = false;
                DnnTransition.ToScene("Intro Flyover");
                Dialogue.EndImmediately();
            });

        }


        currentDialogue++;
    }

    void ShowNextDialogueEnding()
    {
        string playerName;
        if (SaveData.profile.flockDucks.Count > 0)
            playerName = SaveData.profile.mainDuck.name;
        else
            playerName = "Player";

        if (currentDialogue == 0)
        {
            ShowDialogueNewsRoom("We interrupt your regularly scheduled programming to bring you this *breaking news* from *Featherhaven Island*", rosebud);
            rosebud.lookingAtCamera = true;
            ChangeTV(4);
        }
        if (currentDialogue == 1)
        {
            ShowDialogueNewsRoom("The source of the recent *volcanic activity* has been discovered, it was none other than the *Fire Duck!*", fruitflop);
            fruitflop.lookingAtCamera = true;
            ChangeTV(5);
        }
        if (currentDialogue == 2)
        {
            ShowDialogueNewsRoom("This *hot piece of duck* has been dominating the racing scene for years, but many racers have complained about his controversial *floating in the air* technique", rosebud);
        }
        if (currentDialogue == 3)
        {
            fruitflop.lookingAtCamera = false;
            ShowDialogueNewsRoom("Hold on *Rosebud,* I’m just getting some news now, it seems the *Fire Duck* has been defeated!", fruitflop);
            ChangeTV(4);
        }
        if (currentDialogue == 4)
        {
            fruitflop.lookingAtCamera = true;
            rosebud.lookingAtCamera = false;
            ShowDialogueNewsRoom("Our new *champion* is none other than our favourite racer, *" + playerName +"*!", fruitflop);
            ChangeTV(2);

        }
        if (currentDialogue == 5)
        {
            rosebud.lookingAtCamera = true;
            ShowDialogueNewsRoom("Wow, that’s unbelievable! I guess "+ playerName + " is the new owner of the *champion crown.* I’m sure it will suit them well! ", rosebud);
        }
        if (currentDialogue == 6)
        {
            // Uses the same half-second music fade as the outro. Clearing ending before loading
            // the credits means a later load of this cutscene no longer takes the ending branch.
            Co.Animate(0.5f, (f) => musicDipAmount = f.Lerp(0.25f, 0f), Co.Ease.Linear)
           .Then(() =>
           {
               ending = false;
               DnnTransition.ToScene("Credits");
               Dialogue.EndImmediately();
           });
        }
        currentDialogue++;

    }

    /// <summary>
    /// After the base shows the text, the voice clip starts 0.3 seconds later. The ending uses its
    /// own array and index. Both indices advance inside the delayed callback, not when the line is
    /// shown.
    /// </summary>
    protected override void ShowDialogueNewsRoom(string dialogue, Anchor anchor, Dialogue.TextStyle textStyle = Dialogue.TextStyle.Normal)
    {
        base.ShowDialogueNewsRoom(dialogue, anchor, textStyle);

        if (ending)
        {
            Co.Wait(0.3f).Then(() =>
            {
                if (currentVoiceClip)
                {
                    currentVoiceClip.Stop();
                }
                currentVoiceClip = endingVoiceClips[endingVoiceClipId].Play();
                endingVoiceClipId++;
            });
            return;
        }


        Co.Wait(0.3f).Then(() =>
        {
            if (currentVoiceClip)
            {
                currentVoiceClip.Stop();
            }
            currentVoiceClip = voiceClips[voiceClipId].Play();
            voiceClipId++;
        });
    }


    int endingVoiceClipId;

    /// <summary>
    /// Each spotlight's angle is sin(time × spotlightSpeed + i) × spotlightRotation, so its index
    /// offsets the phase by one radian. With speed 1 and rotation 20 at time 0, spotlight 0 sits at
    /// 0 and spotlight 1 at about 16.8.
    /// </summary>
    protected override void Update()
    {
        base.Update();

        fruitflop.Update();

        for (int i = 0; i < spotlights.Length; i++)
        {
            var t = spotlights[i];
            int index = i;
            t.SetRotation(Mathf.Sin(Time.timeSinceLevelLoad * spotlightSpeed + index) * spotlightRotation);
        }
    }

    /// <summary>
    /// Skipping the ending bypasses base.SkipAction and runs the same fade-then-credits sequence as
    /// the ending's last step. Any other skip clears outro first, so the outro is not still pending
    /// the next time the scene loads.
    /// </summary>
    protected override void SkipAction()
    {
        if (ending)
        {
            Co.Animate(0.5f, (f) => musicDipAmount = f.Lerp(0.25f, 0f), Co.Ease.Linear)
            .Then(() =>
            {
                ending = false;
                DnnTransition.ToScene("Credits");
                Dialogue.EndImmediately();
            });
            return;
        }
        else
        {
            outro = false;
            base.SkipAction(); 
        }
    }
}
