/*
 * Drives the interim news studio cutscene, in which rosebud reads one line per NextDialogue call
 * and the scene then moves on. A normal visit reads the AreaInfo entry for the current area. Each
 * of its text lines holds a command and a spoken line separated by '|', and the commands switch
 * the text style or advance the news window picture. After a tournament, static flags set before
 * the scene loads make Awake pick a random winner announcement and show the winning team's
 * headshots instead. Each shown line starts its voice clip after a short delay, stopping the
 * previous one.
 */
using System;
using System.Collections.Generic;
using Mivoza;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using System.Linq;
using UnityEngine.Events;
using PrizeRevealScene;

public class InterimCutscene : NewsCutscene
{
    /// <summary>
    /// Per-area script: line n of textAsset goes with voice clip n, and sprites are used in order,
    /// one per "Next" command. Every line must contain a '|', since the getters take the parts on
    /// either side of it.
    /// </summary>
    [Serializable]
    public class AreaInfo
    {
        public WorldMap.Area area;

        public TextAsset textAsset;

        public int dialogueLineCount => textAsset.text.Split('\n').Length;

        public Sprite[] sprites;

        public VoiceClip[] voiceClips;

        public string GetDialogueLine(int id)
        {
            return textAsset.text.Split('\n')[id].Split('|')[1];
        }
        public string GetDialogueCommand(int id)
        {
            return textAsset.text.Split('\n')[id].Split('|')[0];
        }

        /// <summary>
        /// Builds one voice clip per text line, choosing each from its length relative to the
        /// shortest and longest lines, so voiceClips indexes match dialogue line ids.
        /// </summary>
        public void AutoSetVoices()
        {
            string[] contents = textAsset.text.Split('\n');
            int minLength = contents.Min(l => l.Length);
            int maxLength = contents.Max(l => l.Length);
            voiceClips = new VoiceClip[contents.Length];
            List<AudioClip> disableIfShort = new List<AudioClip>();
            for (int i = 0; i < voiceClips.Length; i++)
            {
                voiceClips[i] = VoiceClip.GetAutoClip(VoiceClip.Character.Rosebud, contents[i].Length, minLength, maxLength, disableIfShort);
            }
        }

    }


    public AreaInfo[] areaInfos;
    /// <summary>
    /// First throws if no entry matches the current area, so areaInfos needs one for every area
    /// that can load this scene.
    /// </summary>
    private AreaInfo areaInfo => areaInfos.First(a => a.area == SaveData.profile.currentArea);
    public static bool isPostTournament;
    public static bool playerWonTournament;
    private bool _isPostTournament;
    private bool _playerWonTournament;

    public TextAsset[] winnerAnnouncements;
    private TextAsset winnerAnnouncement;
    public VoiceClip[] winnerVoiceClips;

    public Image newsWindow;
    public GameObject areaNameContainer;

    public GameObject tournamentTeam;
    public GameObject poison;
    public Sprite regionBackground, cereal;

    private int spriteId = 0;

    private Dialogue.TextStyle textStyle;

    /// <summary>
    /// The static flags are copied into instance fields and cleared at once, so they apply to this
    /// load only; whoever opens the scene must set them before it starts.
    /// </summary>
    void Awake()
    {
        if (playerWonTournament)
        {
            _playerWonTournament = true;
            playerWonTournament = false;
        }
        if (isPostTournament)
        {
            isPostTournament = false;
            _isPostTournament = true;
            winnerAnnouncement = winnerAnnouncements.Random();
            tournamentTeam.Activate();
            // Each child RawImage gets the headshot of the duck at the same index, so the winning
            // team needs at least as many ducks as there are images; the texture is set later in a
            // callback.
            RawImage[] images = tournamentTeam.GetComponentsInChildren<RawImage>();
            for (int i = 0; i < images.Length; i++)
            {
                var i1 = i;
                RawImage image = images[i1];
                AvatarImage.GetDuckHeadShot(Tournament.winningTeam.ducks[i1].appearance, texture =>
                {
                    image.texture = texture;
                });
            }
        }
        else
        {
            newsWindow.gameObject.Deactivate();
        }
    }

    private AudioSource currentVoiceClip;

    protected override void NextDialogue()
    {
        print("calling nextdialogue");
        if(Game.sceneName != "Interim News Studio")
            return;

        rosebud.lookingAtCamera = true;
        if(_isPostTournament)
        {
            NextDialoguePostTournament();
            return;
        }
        // Past the last line, the cutscene ends and the race scene loads.
        if (currentDialogue >= areaInfo.dialogueLineCount)
        {
            DnnTransition.ToScene("Race", true);
            Dialogue.EndImmediately();
            return;
        }
        // A "SetTextStyleSingle" line shows nothing: it picks the style for the next spoken line
        // and recurses straight into it. Text longer than four characters gives Small, so "Big" (3
        // characters) gives Big; the reset at the end of this method limits the style to that one
        // line.
        if (areaInfo.GetDialogueCommand(currentDialogue) == "SetTextStyleSingle")
        {
            if (areaInfo.GetDialogueLine(currentDialogue).Length > 4)
            {
                textStyle = Dialogue.TextStyle.Small;
            }
            else
            {
                textStyle = Dialogue.TextStyle.Big;
            }

            print("LINE: " + areaInfo.GetDialogueLine(currentDialogue));

            

            currentDialogue++;
            print("Set text style to " + textStyle);
            NextDialogue();
            return;
        }
        // Each "Next" command shows the following sprite from areaInfo.sprites. It is counted by
        // spriteId, not by line number, so sprites needs one entry per "Next" line. The window
        // scales in from zero only the first time it appears.
        if(areaInfo.GetDialogueCommand(currentDialogue)=="Next")
        {
            if (!newsWindow.gameObject.activeSelf)
            {
                newsWindow.gameObject.Activate();
                newsWindow.transform.SetScaleXYZ(0);
                Co.Animate(0.2f, f => { newsWindow.transform.SetScaleXYZ(f);}, Co.Ease.Out);
            }
            newsWindow.sprite = areaInfo.sprites[spriteId];
            areaNameContainer.Deactivate();
            if (newsWindow.sprite == regionBackground)
            {
                areaNameContainer.Activate();
                foreach (var nameTextMeshPro in areaNameContainer.GetComponentsInChildren<TMPro.TextMeshProUGUI>())
                {
                    nameTextMeshPro.text = WorldMap.GetAreaName(SaveData.profile.currentArea);
                }
            }

            poison.Deactivate();
            if (newsWindow.sprite == cereal)
            {
                poison.Activate();
                // The poison object waits 4 seconds, then slides over 3 seconds from local y 640
                // down to -90.
                Co.Wait(4).Animate(3, f =>
                {
                    poison.transform.SetLocalPosY(f.Lerp(640, -90));
                });
            }

            spriteId++;
        }
        
        ShowDialogueNewsRoom(areaInfo.GetDialogueLine(currentDialogue), rosebud, textStyle);
        
        currentDialogue++;

        // currentDialogue is read when the 0.3 second delay ends; subtracting one undoes the
        // increment above to reach the clip of the line just shown.
        Co.Wait(0.3f).Then(() =>
        {
            if(currentVoiceClip)
                currentVoiceClip.Stop();
            currentVoiceClip = areaInfo.voiceClips[currentDialogue-1].Play();
        });

        textStyle = Dialogue.TextStyle.Normal;
    }

    /// <summary>
    /// Follows the same flow for the winner announcement, filling in &lt;team_name&gt; and
    /// &lt;area_name&gt;. winnerVoiceClips is indexed by line, so it must be at least as long as
    /// the longest announcement. Past the end, a win sets returnToTournament and goes to the prize
    /// reveal; otherwise the scene goes back to the tournament.
    /// </summary>
    void NextDialoguePostTournament()
    {
        int dialogueLength = winnerAnnouncement.text.Split('\n').Length;
        if (currentDialogue >= dialogueLength)
        {
            print($"current dialogue: {currentDialogue} dialogueLength: {dialogueLength}");
            if (_playerWonTournament)
            {
                PrizeRevealManager.returnToTournament = true;
                DnnTransition.ToScene("Prize Reveal", true);
            }
            else
            {
                DnnTransition.ToScene("Tournament", true);
            }
            Dialogue.EndImmediately();
            return;
        }
        string line = winnerAnnouncement.text.Split('\n')[currentDialogue].Split('|')[1];
        line = line.Replace("<team_name>", Tournament.winningTeam.teamName);
        line = line.Replace("<area_name>", WorldMap.GetAreaName(SaveData.profile.currentArea));
        ShowDialogueNewsRoom(line, rosebud, textStyle);
        currentDialogue++;
        print("CD: " + currentDialogue);

        Co.Wait(0.3f).Then(() =>
        {
            if (currentVoiceClip)
                currentVoiceClip.Stop();
            currentVoiceClip = winnerVoiceClips[currentDialogue - 1].Play();
        });
    }

    /// <summary>
    /// The skipping flag makes repeated skip presses do nothing; the destinations match those
    /// reached at the end of the dialogue.
    /// </summary>
    protected override void SkipAction()
    {
        if (skipping)
            return;
        skipping = true;
        Dialogue.EndImmediately();
        if (_isPostTournament)
        {
            if (_playerWonTournament)
            {
                PrizeRevealManager.returnToTournament = true;
                Transition.ToScene("Prize Reveal");
            }
            else
            {
                Transition.ToScene("Tournament");
            }
            
        }
        else
        {
            Transition.ToScene("Race");
        }
    }
}
