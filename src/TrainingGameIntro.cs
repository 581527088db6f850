/*
 * Shows the start popup of a training game. It looks up the JSON entry for the game's skill and
 * pro mode, fills in title, stage, controls and description, loads the skill icon and a preview
 * video, and freezes time. Start, or the Select control, closes the popup, sets time back to
 * normal and marks the game as playing. Exit, or Cancel, returns to the flock scene, or in a
 * speedrun asks first whether to give up the run.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.Events;
using UnityEngine.Video;
using UnityEngine.AddressableAssets;
using Mivoza;
using UnityEngine.ResourceManagement.AsyncOperations;
using static Mivoza.ResourcesCache;
using static Mivoza.Co;
using static Mivoza.Game;
using static Mivoza.Transition;
using static Mivoza.ExtensionMethods;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

public class TrainingGameIntro : PopupManager.Popup
{
    public TrainingGame trainingGame;
    public override void Show()
    {
        prefabName = "TrainingGameIntro";
        base.Show();
        // Depends on the prefab's text order: shadow title, title, stage, controls, description.
        window.GetComponentsInChildren<TextMeshProUGUI>().Extract(out TextMeshProUGUI beginnerLabelShadow, out TextMeshProUGUI beginnerLabel, out TextMeshProUGUI partLabel, out TextMeshProUGUI controls, out TextMeshProUGUI skillDescription);

        // `First` throws if no entry matches both the skill and pro mode.
        TrainingGameInfo info = JsonUtility.FromJson<TrainingGameInfos>(LoadTextAsset("TrainingGameInfo").text).trainingGameInfos.First((TrainingGameInfo info) => info.skill == trainingGame.skill && info.pro == trainingGame.pro);

        beginnerLabel.text = ParseName(info.name);
        beginnerLabelShadow.text = beginnerLabel.text;
        beginnerLabel.color = Duck.GetSkillColour(trainingGame.skill);
        // Stages are stored from 0, so stage 0 shows as "PART 1".
        partLabel.text = "PART " + (trainingGame.gameLevel + 1);
        // `controls` needs one entry per stage, indexed 0 to 4 by `gameLevel`.
        controls.text = ParseInstructions(info.controls[trainingGame.gameLevel]);
        skillDescription.text = info.instructions;

        window.GetComponentsInChildren<RawImage>().Extract(out RawImage skillIconShadow, out RawImage skillIcon);
        GraphicsCache.GetSkillIcon(TrainingGame.instance.skill, (texture2D) => skillIconShadow.texture = skillIcon.texture = texture2D);
        
        // Runs on unscaled time because time is frozen a few lines later.
        Mivoza.Co.Wait(.1f).Then(() =>
        {
            window.GetComponentInChildren<RopeAnimationUI>().AnimateIn(1, 5);
        }).Unscaled();
        Game.CreateEventSystem();
        Time.timeScale = 0;
        window.GetComponentsInChildren<ButtonMivoza>().Extract(out ButtonMivoza start, out ButtonMivoza exit);
        start.onClick.AddListener(StartGame);
        exit.onClick.AddListener(delegate
        {
            if (SpeedrunEvent.speedrunning)
            {
                PopupManager.AddToQueue(new TwoButtonTitle
                {
                    title = "Give up?",
                    message = "Exiting will abandon your current run",
                    rightButtonLabel = "Yep.",
                    leftButtonLabel = "No, no!",
                    leftButtonAction = () => ToScene(Game.sceneName),
                    rightButtonAction = () =>
                    {
                        Time.timeScale = 1f;
                        ToScene("Title Screen");
                        SpeedrunEvent.speedrunning = false;
                    }
                });
                PopupManager.Close(false);
            }
            else
            {
                Time.timeScale = 1;
                ToScene("The Flock");
            }
        });
        // The preview key is the skill name, "Pro" or "Beginner", "Preview" and the stage number,
        // e.g. "…Beginner" + "Preview2" for stage 2.
        Addressables.LoadAssetAsync<VideoClip>(trainingGame.skill.ToString() + (trainingGame.pro ? "Pro" : "Beginner") + "Preview" + trainingGame.gameLevel).Completed += (AsyncOperationHandle<VideoClip> handle) => {
            VideoPlayer componentInChildren = window.GetComponentInChildren<VideoPlayer>();
            componentInChildren.clip = handle.Result;
            componentInChildren.Play();
        };
        window.Update(delegate {
            if (GameInputManager.GetKeyDown(GameInputManager.Control.Select))
            {
                StartGame();
            }
            if (GameInputManager.GetKeyDown(GameInputManager.Control.Cancel))
            {
                exit.onClick.Invoke();
            }
        });
    }
    /// <summary>
    /// The `playing` guard stops a button press and the Select key from starting the game twice.
    /// Setting `playing` enables `AddXp` and the HUD rope animations.
    /// </summary>
    static void StartGame()
    {
        if (TrainingGame.instance.playing) return;
        PopupManager.Close(false);
        Time.timeScale = 1f;
        TrainingGame.instance.playing = true;
    }
    /// <summary>
    /// Strips the mode prefix, e.g. "Pro X" becomes "X".
    /// </summary>
    string ParseName(string name) => name.Replace("Beginner ", "").Replace("Pro ", "");
    string ParseInstructions(string input)
    {
        string action = "<sprite=1>";
        string movement = "<sprite=0>";
        string mouse = "<sprite=2>";
        
        // Turns action, movement and mouse placeholders, lower or capitalised, into sprite tags 1,
        // 0 and 2.
        return input.Replace("<action>", action).Replace("<Action>", action).Replace("<movement>", movement).Replace("<Movement>", movement).Replace("<mouse>", mouse).Replace("<Mouse>", mouse);
    }

    [Serializable]
    public class TrainingGameInfos
    {
        public TrainingGameInfo[] trainingGameInfos;
    }
    
    [Serializable]
    public class TrainingGameInfo
    {
        public Duck.Skill skill;
        public bool pro;
        public string name;
        public string[] controls;
        public string instructions;
    }
}
