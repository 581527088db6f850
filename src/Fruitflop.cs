/*
 * Runs a race commentator during tournament qualifiers that shows a face sprite, a dialogue line
 * and a voice clip. Update checks race progress each frame while readyToSpeak is set and passes a
 * matching QuoteGroup to Speak. Speak plays each group at most once, skips recently used lines and
 * clears readyToSpeak. Start makes every finished sentence call Close two seconds later, and Close
 * hides the dialogue and face and then sets readyToSpeak again, which lets the next line play.
 * Outside qualifiers the object destroys itself in Awake.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using Mivoza;
using UnityEngine.UI;

public class Fruitflop : MonoBehaviour
{
    /// <summary>
    /// Speak matches the group's emotion against emotionSprites to pick the face; with no match,
    /// the sprite is set to null.
    /// </summary>
    public enum Emotion
    {
        Intro,
        Happy,
        Nervous,
        Serious,
        Shouting
    }
    
    [System.Serializable]
    public class EmotionSprite
    {
        public Emotion emotion;
        public Sprite sprite;
    }

    /// <summary>
    /// A set of lines taken from a newline-separated text asset. voiceClips is indexed in parallel
    /// with the lines.
    /// </summary>
    [System.Serializable]
    public class QuoteGroup
    {
        public Emotion emotion;
        public TextAsset quotes;
        public VoiceClip[] voiceClips;
        /// <summary>
        /// Set by Speak, which then always skips this group.
        /// </summary>
        internal bool spoken;

        /// <summary>
        /// Returns a random line and its index; the index selects the voice clip. A final newline
        /// in the text adds an empty line that can be drawn.
        /// </summary>
        public (string quote, int id) GetQuote()
        {
            string[] lines = quotes.text.Split('\n');
            int randIndex = UnityEngine.Random.Range(0, lines.Length);
            string quote = lines[randIndex];

            return (quote, randIndex);
        }

        /// <summary>
        /// Rebuilds voiceClips with one clip per line. Each call passes the line's length, the
        /// shortest and longest line lengths, and one list shared across all lines.
        /// </summary>
        public void AutoSetVoices()
        {
            string[] lines = quotes.text.Split('\n');
            int shortestToLongest = lines.Min(l => l.Length);
            int longestToShortest = lines.Max(l => l.Length);

            voiceClips = new VoiceClip[lines.Length];

            List<AudioClip> alreadyGottenClips = new();

            for (int i = 0; i < voiceClips.Length; i++)
            {
                voiceClips[i] = VoiceClip.GetAutoClip(VoiceClip.Character.Fruitflop, lines[i].Length, shortestToLongest, longestToShortest, alreadyGottenClips);
            }
        }
    }

    public Image faceImage;
    public EmotionSprite[] emotionSprites;

    public QuoteGroup introQuotes;
    public QuoteGroup runningQuotes;
    public QuoteGroup swimmingQuotes;
    public QuoteGroup flyingQuotes;
    public QuoteGroup climbingQuotes;
    public QuoteGroup jumpingQuotes;
    public QuoteGroup balancingQuotes;
    public QuoteGroup finishQuotes;
    public QuoteGroup finishBigLeadQuotes;
    public QuoteGroup finishNailBiterQuotes;
    public QuoteGroup outOfEnergyQuotes;
    public QuoteGroup fallOffRopeQuotes;
    public QuoteGroup playerLosingQuotes;
    public QuoteGroup cheerToWinQuotes;
    public QuoteGroup jumpOntoShortcutQuotes;
    public QuoteGroup flyOntoShortcutQuotes;
    public QuoteGroup positionsQuotes;
    public QuoteGroup earlyPositionsQuotes;
    public QuoteGroup raceOverQuotes;

    /// <summary>
    /// Cleared by Speak and set again only by Start or by the end of Close's animation, so there is
    /// one line at a time.
    /// </summary>
    bool readyToSpeak;
    Duck.Skill skillToSpeakAbout;
    /// <summary>
    /// Every spoken line is added and none are removed.
    /// </summary>
    List<string> recentQuotes = new List<string>();

    bool raceFinished;
    bool chosenSkill;

    /// <summary>
    /// Set while the player rushes from behind; cheerToWinQuotes play once the player leads while
    /// still rushing.
    /// </summary>
    bool readyToTakeFirst;

    /// <summary>
    /// Sorts ducks by progress, highest first. Position 3 needs at least four race ducks, or the
    /// array index throws.
    /// </summary>
    string GetDuckName(int racePosition)
    {
        if (!Race.instance.loadedRace)
        {
            return "";
        }

        return Race.instance.raceDucks.OrderByDescending(r => r.GetCurrentProgress()).ToArray()[racePosition].duck.name;
    }

    string ParseQuote(string quote)
    {
        quote = quote.Replace("<player_name>", SaveData.profile.mainDuck.name);
        // The leader and the first-place duck both resolve to position 0.
        quote = quote.Replace("<leader_name>", GetDuckName(0));
        quote = quote.Replace("<first_name>", GetDuckName(0));
        quote = quote.Replace("<second_name>", GetDuckName(1));
        quote = quote.Replace("<third_name>", GetDuckName(2));
        quote = quote.Replace("<fourth_name>", GetDuckName(3));
        quote = quote.Replace("<area_name>", WorldMap.GetAreaName(SaveData.profile.currentArea));

        return quote;
    }

    void Speak(QuoteGroup quoteGroup)
    {
        if (quoteGroup.spoken || !readyToSpeak)
        {
            return;
        }

        quoteGroup.spoken = true;

        (string quote, int id) quoteInfo = ("", 0);

        // Draws up to 1000 times for a line not in recentQuotes. If every line was used recently,
        // the last draw is kept.
        for (int i = 0; i < 1000; i++)
        {
            quoteInfo = quoteGroup.GetQuote();

            if (!recentQuotes.Contains(quoteInfo.quote))
            {
                break;
            }
        }

        recentQuotes.Add(quoteInfo.quote);

        string quote = ParseQuote(quoteInfo.quote);

        faceImage.sprite = emotionSprites.FirstOrDefault(e => e.emotion == quoteGroup.emotion)?.sprite;
        Co.Animate(0.3f, (float f) => faceImage.transform.SetScaleXYZ(f), Co.Ease.OutElastic);

        // Intro lines place the portrait and dialogue low on screen; all others place them near
        // the top.
        bool offScreen = quoteGroup == introQuotes;

        faceImage.transform.parent.SetLocalPosY(offScreen ? -380 : 415);

        float dialoguePosX = 0.1f;

        Vector3 pos = CameraFinder.main.ViewportToScreenPoint(new Vector3(dialoguePosX, offScreen ? 0.12f : 0.85f));

        Vector2 imageOffset = new Vector2(-0.1f, offScreen ? -0.38f : 0.35f);

        Dialogue.ShowSimple(quote, imageOffset, 800, pos);
        Dialogue.overrideTextSpeed = 1;

        // The clip is chosen by line index, so voiceClips needs at least as many entries as the
        // text has lines.
        Co.Wait(0.3f).Then(() =>
        {
            quoteGroup.voiceClips[quoteInfo.id].Play();
        });

        readyToSpeak = false;
    }

    public static Fruitflop instance;

    void Awake()
    {
        // The instance is assigned before the qualifier check, so it is set even when the object
        // is then destroyed.
        instance = this;

        if (!Tournament.inQualifiers)
        {
            Destroy(gameObject);
        }

        // The face starts at zero scale and appears only when Speak animates it.
        faceImage.transform.SetScaleXYZ(0);
    }

    void Start()
    {
        Dialogue.canvasSortOrder = 1;
        Dialogue.scale = 1;
        Dialogue.SetTextStyle(Dialogue.TextStyle.Normal);
        Dialogue.SetName("Fruitflop");
        Dialogue.speakerHighlightColour = "17B3EB".HexToColor();

        // Called before the Close handler is added.
        Dialogue.ResetOnSentenceCompleted();

        Dialogue.OnSentenceCompleted += () =>
        {
            Co.Wait(2).Then(Close);
        };

        readyToSpeak = true;

        // The intro waits for any screen transition to finish, plus half a second.
        Co.WaitUntil(() => !Transition.transitioning).Wait(0.5f).Then(() =>
        {
            Speak(introQuotes);
        });
    }

    /// <summary>
    /// During a transition this returns without re-enabling readyToSpeak, so commentary stays off
    /// until something calls Close again.
    /// </summary>
    void Close()
    {
        if (Transition.transitioning)
        {
            return;
        }

        Dialogue.Close();

        // The face shrinks over 0.2 s, and after another 0.5 s the next line is allowed.
        Co.Animate(0.2f, (float f) => faceImage.transform.SetScaleXYZ(f.Lerp(1, 0)), Co.Ease.In).Wait(0.5f).Then(() =>
        {
            readyToSpeak = true;
        });
    }

    /// <summary>
    /// Every other state, Falling included, maps to Energy.
    /// </summary>
    Duck.Skill StateToSkill(RaceDuck.State state)
    {
        if (state == RaceDuck.State.Running)
        {
            return Duck.Skill.Running;
        }

        if (state == RaceDuck.State.Swimming)
        {
            return Duck.Skill.Swimming;
        }

        if (state == RaceDuck.State.Flying)
        {
            return Duck.Skill.Flying;
        }

        if (state == RaceDuck.State.Climbing)
        {
            return Duck.Skill.Climbing;
        }

        if (state == RaceDuck.State.Jumping)
        {
            return Duck.Skill.Jumping;
        }

        if (state == RaceDuck.State.Balancing)
        {
            return Duck.Skill.Balancing;
        }

        return Duck.Skill.Energy;
    }

    /// <summary>
    /// Public flags read each frame. Because a group speaks once, only the first time one is set
    /// leads to a line.
    /// </summary>
    public bool jumpingOntoShortcut, flyingOntoShortcut;

    /// <summary>
    /// Several Speak calls can happen in one frame, but the first that speaks clears readyToSpeak
    /// and later calls return early. That makes the order of the checks a priority order.
    /// </summary>
    void Update()
    {
        if (raceFinished)
        {
            return;
        }

        if (PopupManager.popupShowing || !Tournament.inQualifiers)
        {
            return;
        }

        if (readyToSpeak)
        {
            if (Race.instance.finishLine.winningDuckName != "")
            {
                Speak(raceOverQuotes);
                // Setting raceFinished stops all later commentary, even when raceOverQuotes was
                // already spoken or could not speak.
                raceFinished = true;
            }

            var player = Race.instance.playerDuck;

            var raceOrder = Race.instance.raceDucks.OrderByDescending(d => d.GetCurrentProgress()).ToArray();

            // Despite the names, distance and length come from raceOrder[0], the duck with the
            // most progress.
            var (playerDistance, raceLength) = raceOrder[0].GetTravelInfo();

            // Beyond 80% the gap to second place picks the line. With a length of 100, a lead of
            // 85 and second place at 84, the gap of 1 gives nail-biter lines. Second place at 70
            // gives a gap of 15 and big-lead lines. A gap from 2 to 10 gives finishQuotes.
            if (playerDistance / raceLength > 0.8f)
            {
                float distanceToSecond = playerDistance - raceOrder[1].GetTravelInfo().distanceTravelled;

                if (distanceToSecond < 2)
                {
                    Speak(finishNailBiterQuotes);
                }
                else if (distanceToSecond > 10)
                {
                    Speak(finishBigLeadQuotes);
                }
                else
                {
                    Speak(finishQuotes);
                }
            }

            if (player.state == RaceDuck.State.Falling)
            {
                Speak(fallOffRopeQuotes);
            }

            if (player.energy <= 0)
            {
                Speak(outOfEnergyQuotes);
            }

            if (player.rushing)
            {
                if (raceOrder[0] != player)
                {
                    readyToTakeFirst = true;
                }

                if (raceOrder[0] == player && readyToTakeFirst)
                {
                    Speak(cheerToWinQuotes);
                }
            }
            else
            {
                readyToTakeFirst = false;
            }

            if (jumpingOntoShortcut)
            {
                Speak(jumpOntoShortcutQuotes);
            }

            if (flyingOntoShortcut)
            {
                Speak(flyOntoShortcutQuotes);
            }

            // The later remarks are skipped in the last 20% and during the first 10 seconds after
            // the level loads.
            if (playerDistance / raceLength > 0.8f || Time.timeSinceLevelLoad < 10)
            {
                return;
            }

            // Index 3 is last only in a four-duck race, and this needs at least four ducks.
            if (player == raceOrder[3] && playerDistance > raceLength / 4)
            {
                Speak(playerLosingQuotes);
            }

            // Position lines play after 60%; early position lines play between 20% and 60%.
            if (playerDistance > raceLength * 0.6f)
            {
                Speak(positionsQuotes);
            }
            else if (playerDistance > raceLength * 0.2f)
            {
                Speak(earlyPositionsQuotes);
            }

            if (playerDistance > raceLength / 4)
            {
                // The skill is drawn once from this race's skillsInvolved. Its line plays only
                // while the player's state maps to that skill.
                if (!chosenSkill)
                {
                    skillToSpeakAbout = Race.instance.raceSettings.raceSettings[Race.id].skillsInvolved.Random();
                    chosenSkill = true;
                }

                Duck.Skill skillPlayerIsUsing = StateToSkill(player.state);

                if (skillToSpeakAbout == skillPlayerIsUsing)
                {
                    Speak(GetQuoteGroupBySkill(skillToSpeakAbout));
                }
            }
        }
    }

    /// <summary>
    /// Energy and any skill not listed fall through to balancingQuotes.
    /// </summary>
    QuoteGroup GetQuoteGroupBySkill(Duck.Skill skill)
    {
        if (skill == Duck.Skill.Running)
        {
            return runningQuotes;
        }

        if (skill == Duck.Skill.Swimming)
        {
            return swimmingQuotes;
        }

        if (skill == Duck.Skill.Flying)
        {
            return flyingQuotes;
        }

        if (skill == Duck.Skill.Climbing)
        {
            return climbingQuotes;
        }

        if (skill == Duck.Skill.Jumping)
        {
            return jumpingQuotes;
        }

        return balancingQuotes;
    }
}
