/*
 * Builds the game's title screen and save-slot picker. Start counts the three save profiles, fills
 * the slot cards, lays out the new-game card, wires gamepad navigation between them and runs the
 * intro animation. The Play and Back buttons then switch between the main menu and the profile
 * picker through two guarded animations, and the state field records which view is active.
 * Per-frame Update handles typed input, the cancel key, hover scaling and the rotating starburst.
 * Choosing a slot or confirming a new game goes through LoadProfile, which makes that profile
 * active and then changes scene; deleting a profile reloads the scene.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UI.Notifications;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Mivoza;

/// <summary>
/// Scene controller that owns every title-screen element assigned in the Inspector and exposes its
/// handlers to UI buttons through the public methods.
/// </summary>
public class TitleScreen : MonoBehaviour
{
    /// <summary>
    /// One save-slot card. It is not a component, so its Update runs only when TitleScreen.Update
    /// calls it.
    /// </summary>
    [System.Serializable]
    public class SaveProfile
    {
        public GameObject gameObject;
        public Image avatarBg;
        public Image bottomBg;
        public RawImage avatar;
        public TextMeshProUGUI name;
        public TextMeshProUGUI progress;
        public Button binButton;
        public Button button;

        /// <summary>
        /// SmoothDamp's running velocity for this card's scale, kept separately for each card so
        /// the cards don't interfere with one another.
        /// </summary>
        float velocity;

        /// <summary>
        /// profileId is the real save slot (0 to 2), which can differ from this card's index in
        /// saveProfiles because initialised profiles are packed into the first cards.
        /// </summary>
        public void Init(SaveData.Profile profile, int profileId)
        {
            // An empty or missing profile hides the whole card instead of filling it.
            if (profile == null || !profile.isInitialised)
            {
                gameObject.Deactivate();
                return;
            }

            // Takes the flock duck with the lowest id; if that id is above zero, the card shows
            // the lowest-id retired duck instead.
            var duck = profile.flockDucks.OrderBy(d => d.id).First();

            if (duck.id > 0)
                duck = profile.retiredDucks.OrderBy(d => d.id).First();

            // The avatar starts invisible and fades in over 0.1 s once the headshot texture
            // arrives in the callback.
            avatar.SetAlpha(0);
            AvatarImage.GetDuckHeadShot(duck.appearance, t =>
                {
                    avatar.texture = t;
                    avatar.texture.wrapMode = TextureWrapMode.Clamp;
                    Co.Animate(0.1f, f => avatar.SetAlpha(f));    
                });

            name.text = duck.name;
            // Both listeners route through the static instance, so Awake must have run before a
            // card is clicked.
            button.onClick.AddListener(() => instance.LoadProfile(profile, "The Flock"));
            binButton.onClick.AddListener(() => instance.DeleteProfile(this, profileId));

            // A completion value of 0.456 becomes 45.6, rounds to 46 and shows as "46%".
            progress.text = (profile.GetCompletion() * 100).RoundToInt() + "%";
            // Cloning the material lets each card set its own outline colour without changing the
            // material the other cards share.
            avatar.material = new Material(avatar.material);
            // The outline sits halfway between white and the duck's body colour, and the avatar
            // background sits halfway between black and that colour.
            avatar.material.SetColor("_OutlineColor", 0.5f.Lerp(Color.white, duck.appearance.bodyColour));
            avatarBg.color = 0.5f.Lerp(Color.black, duck.appearance.bodyColour);
            bottomBg.color = duck.appearance.bodyColour;
            // Near-white bodies are darkened so the bar stays visible: a body of (0.9, 0.9, 0.9)
            // sums to 2.7, which is above 2.5, so each channel is lerped a quarter of the way to
            // black, giving 0.675.
            if (bottomBg.color.r + bottomBg.color.g + bottomBg.color.b > 2.5f)
                bottomBg.color = 0.25f.Lerp(bottomBg.color, Color.black);

        }

        /// <summary>
        /// Grows the card to 1.05 while its main or bin button holds the EventSystem selection and
        /// eases it back to 1 otherwise, with a 0.05 s smoothing time.
        /// </summary>
        public void Update()
        {
            var targetScale = new[] { button.gameObject, binButton.gameObject }.Contains(EventSystem.current.currentSelectedGameObject) ? 1.05f : 1f;
            var scale = Mathf.SmoothDamp(gameObject.transform.localScale.x, targetScale, ref velocity, 0.05f);
            gameObject.transform.SetScaleXYZ(scale);
        }
    }

    public enum State
    {
        MainMenu,
        SaveProfile,
        Setting
    }

    /// <summary>
    /// Set at the start of each transition, before its guard, so Update's cancel handling reads the
    /// view being moved to even when the animation is skipped.
    /// </summary>
    public State state;

    public AudioClip binSound;

    public SaveProfile[] saveProfiles;

    public GameObject newGame;

    public Transform profileContainer;

    public Image whiteCover;
    public Image starburst;
    public Image rainbow;
    public Image logo;
    public Image blackCover;
    public CanvasGroup play;
    public CanvasGroup settings;
    public CanvasGroup profiles;
    public CanvasGroup discord;

    public ButtonMivoza backToTitleButton;
    /// <summary>
    /// Guards stop repeated presses from starting a second overlapping transition while one is
    /// still running; each is cleared in that animation's final callback.
    /// </summary>
    bool animationToProfile;
    bool animatingToTitle;

    /// <summary>
    /// Set in Awake and used by the card listeners, which have no reference back to this component.
    /// </summary>
    public static TitleScreen instance;

    /// <summary>
    /// Asks for confirmation twice; choosing No or Cancel at either step hands selection back to
    /// that card's button.
    /// </summary>
    void DeleteProfile(SaveProfile saveProfile, int profileId)
    {
        PopupManager.AddToQueue(new TwoButtonTitle
        {
            title = "Delete Data",
            message = "Are you sure you want to delete this save data?",
            leftButtonLabel = "Yes",
            rightButtonLabel = "No",
            rightButtonAction = () => saveProfile.button.Select(),
            leftButtonAction = () => PopupManager.AddToQueue(new TwoButtonTitle
            {
                title = "Are you REALLY sure?",
                message = "Once you delete this save data you can never get it back!",
                rightButtonLabel = "Cancel",
                rightButtonAction = () => saveProfile.button.Select(),
                leftButtonLabel = "Delete",
                leftButtonAction = () =>
                {
                    // Deletes the save first and then closes the popup, so the rest of the
                    // sequence waits for the popup to clear before animating.
                    SaveData.DeleteProfile(profileId);
                    PopupManager.Close(false);

                    // Fades the music dip from 1 to 0 over 0.5 s, and it is raised again over 2 s
                    // after the reload.
                    Co.Animate(0.5f, f => Music.Dip(f.Lerp(1, 0)));
                    Co.WaitUntil(() => !PopupManager.popupShowing).Then(() =>
                    {
                        SFX.PlayClip(binSound);
                        // Slides the child of profiles at index profileId down by 500 units with
                        // ease-in while the bin sound plays.
                        Co.Animate(0.5f, f => profiles.transform.GetChild(profileId).SetLocalPosY(f.Lerp(0, -500)), Co.Ease.In);
                        Co.Wait(binSound.length).Then(() => {
                            // Reloading after the sound's length rebuilds the whole screen from
                            // the remaining saves instead of repacking the cards in place.
                            Game.ReloadScene();
                            Co.Animate(2, f => Music.Dip(f.Lerp(0f, 1)));
                        });
                    });
                }
            })
        });
    }

    /// <summary>
    /// The profile is assigned first so that the inventory, time, notification and AFK systems
    /// refreshed next all read the newly chosen save before the scene changes.
    /// </summary>
    void LoadProfile(SaveData.Profile profile, string nextScene)
    {
        SaveData.profile = profile;
        Inventory.ForceLoad();
        TimeManager.instance.ReloadSave();
        TimeManager.instance.pauseVisuals = false;
        NotificationsManager.instance.RefreshSaveProfile();
        TrainingCentre.insideDuck = null;
        AFK.instance.StartAfk();
        Transition.ToScene(nextScene);
    }

    /// <summary>
    /// Queues a confirmation popup whose Join action opens an external invite link; Cancel returns
    /// selection to Play.
    /// </summary>
    public void DiscordButton()
    {
        PopupManager.AddToQueue(new TwoButtonTitle
        {
            title = "Join our Discord",
            message = "Join the Duck Life Discord to keep updated on all the Duck Life games!",
            rightButtonLabel = "Join",
            leftButtonLabel = "Cancel",
            rightButtonAction = () => Application.OpenURL("https://discord.gg/INVITE_CODE"),
            leftButtonAction = () => play.GetComponent<ButtonMivoza>().Select()
        });
    }

    /// <summary>
    /// Resets every element to its hidden starting alpha, then runs a timed intro measured from the
    /// end of the black fade.
    /// </summary>
    void AnimateUI()
    {
        whiteCover.SetAlpha(1);
        logo.SetAlpha(0);
        play.alpha = 0;
        settings.alpha = 0;
        discord.alpha = 0;
        blackCover.SetAlpha(1);

        // Black fades out over 0.5 s, and after a further 0.25 s the remaining steps start
        // together and are staggered by their own waits.
        Co.Animate(0.5f, f => blackCover.SetAlpha(1 - f)).Wait(0.25f).Then(() =>
        {
            blackCover.gameObject.SetActive(false);
            // The menu buttons stay non-interactable until their own entrance begins, so input
            // can't reach a button that is still invisible.
            play.interactable = false;
            settings.interactable = false;
            discord.interactable = false;
            Co.Animate(1f, f => whiteCover.SetAlpha(1 - f));
            Co.Animate(3f, f =>
            {
                starburst.SetAlpha(f.Lerp(0, 0.06f));
                rainbow.SetAlpha(f.Lerp(0, 0.1f));
                rainbow.transform.SetScaleXYZ(f.Lerp(2, 1));
                transform.SetPosZ(f.Lerp(-7.5f, -10));
            }, Co.Ease.Out);
            Co.Wait(1.0f).Animate(2.0f, f =>
            {
                logo.transform.SetScaleXYZ(f.Lerp(0.5f, 1));
                logo.SetAlpha(f);
            }, Co.Ease.Out);
            // Play appears at 3 s and takes the selection, settings follows at 3.2 s and the
            // community button at 3.4 s, each fading in over 0.5 s.
            Co.Wait(3f).Then(() =>
            {
                play.interactable = true;
                play.GetComponent<ButtonMivoza>().SelectWithoutSound();
            }).Animate(0.5f, f =>
            {
                play.transform.SetLocalPosY(f.Lerp(-365, -265));
                play.alpha = f;
            }, Co.Ease.Out);
            Co.Wait(3.2f).Then(() => settings.interactable = true).Animate(0.5f, f =>
            {
                settings.transform.SetLocalPosY(f.Lerp(-515, -415));
                settings.alpha = f;
            }, Co.Ease.Out);
            Co.Wait(3.4f).Then(() => discord.interactable = true).Animate(0.5f, f =>
            {
                discord.alpha = f;
            }, Co.Ease.Out);
        });
    }

    /// <summary>
    /// Moves the logo up and shrinks it over 1 s, drops settings and the community button out, and
    /// then swaps Play for the profile row.
    /// </summary>
    void AnimateToProfileSelect()
    {
        state = State.SaveProfile;

        if (animationToProfile)
            return;

        animationToProfile = true;
        play.GetComponent<ButtonMivoza>().Quiet();

        Co.Animate(1, f =>
        {
            logo.transform.SetLocalPosY(f.Lerp(145, 215));
            logo.transform.SetScaleXYZ(f.Lerp(1, 0.8f));
        }, Co.Ease.InOut);

        Co.Animate(0.5f, f =>
        {
            settings.transform.SetLocalPosY(f.Lerp(-415, -515));
            settings.alpha = 1 - f;
            discord.alpha = 1 - f;
        }, Co.Ease.In);

        // The Play fade starts 0.2 s later than settings, so by its Then callback both have
        // finished and can be deactivated.
        Co.Wait(0.2f).Animate(0.5f, f =>
        {
            play.transform.SetLocalPosY(f.Lerp(-265, -365));
            play.alpha = 1 - f;
        }, Co.Ease.In).Then(() =>
        {
            play.GetComponent<ButtonMivoza>().Loud();
            animationToProfile = false;
            play.gameObject.Deactivate();
            settings.gameObject.Deactivate();
            backToTitleButton.enabled = true;
            profiles.gameObject.Activate();
            profiles.alpha = 0;

            // Initial focus goes to the new-game card when slot 0 is empty and to the first card
            // otherwise.
            if (!SaveData.profile0.isInitialised)
                newGame.GetComponent<ButtonMivoza>().SelectWithoutSound();
            else
                saveProfiles[0].button.GetComponent<ButtonMivoza>().SelectWithoutSound();
             
        }).Animate(0.5f, f =>
        {
            backToTitleButton.GetComponent<CanvasGroup>().alpha = f;
            profiles.alpha = f;
            profiles.transform.SetLocalPosY(f.Lerp(-385, -285));
        }, Co.Ease.Out);
    }

    /// <summary>
    /// Mirrors AnimateToProfileSelect: the profile row fades out over 0.5 s and the menu buttons
    /// return at 0.5 s, 0.7 s and 0.9 s.
    /// </summary>
    void AnimateBackToMainTitle()
    {
        state = State.MainMenu;

        if (animatingToTitle)
            return;

        // Quiet is called here and Loud in the completion callback, matching the pattern used on
        // Play in the opposite transition.
        backToTitleButton.Quiet();

        animatingToTitle = true;

        Co.Animate(1, f =>
        {
            logo.transform.SetLocalPosY(f.Lerp(215, 145));
            logo.transform.SetScaleXYZ(f.Lerp(0.8f, 1.0f));
        }, Co.Ease.InOut);

        Co.Animate(0.5f, f =>
        {
            backToTitleButton.GetComponent<CanvasGroup>().alpha = 1f - f;
            profiles.alpha = 1 - f;
            profiles.transform.SetLocalPosY(f.Lerp(-285, -385));
        }, Co.Ease.In).Then(() =>
        {
            animatingToTitle = false;
            backToTitleButton.Loud();

            backToTitleButton.enabled = false;
            play.gameObject.Activate();
            settings.gameObject.Activate();
            profiles.gameObject.Deactivate();

            play.GetComponent<ButtonMivoza>().SelectWithoutSound();
        });

        Co.Wait(0.5f).Animate(0.5f, f =>
        {
            play.transform.SetLocalPosY(f.Lerp(-365, -265));
            play.alpha = f;
        }, Co.Ease.Out);

        Co.Wait(0.7f).Animate(0.5f, f =>
        {
            settings.transform.SetLocalPosY(f.Lerp(-515, -415));
            settings.alpha = f;
        }, Co.Ease.Out);

        Co.Wait(0.9f).Animate(0.5f, f =>
        {
            discord.alpha = f;
        }, Co.Ease.Out);
    }

    public void PlayButton()
    {
        AnimateToProfileSelect();
    }

    /// <summary>
    /// Records the settings state and queues the settings popup.
    /// </summary>
    public void SettingsButton()
    {
        state = State.Setting;
        PopupManager.AddToQueue(new SettingsMenu());
        // Waiting first for the popup to appear keeps the reselect from firing while the popup is
        // still only queued; only after it has shown and closed again does Play regain focus.
        Co.WaitUntil(() => PopupManager.popupShowing).WaitUntil(() => !PopupManager.popupShowing).Then(() => play.GetComponent<ButtonMivoza>().SelectWithoutSound());
    }

    public void BackToTitleButton()
    {
        AnimateBackToMainTitle();
    }

    void Awake()
    {
        instance = this;
    }

    /// <summary>
    /// Everything here depends on which of the three saves are initialised, and AnimateUI runs
    /// last, once layout and navigation are set.
    /// </summary>
    void Start()
    {
        state = State.MainMenu;
        TimeManager.instance.pauseVisuals = true;
        // An existing slot 0 marks the resolution as already chosen, which skips the automatic
        // pick below.
        var numOfProfiles = 0;

        if (SaveData.profile0.isInitialised)
        {
            numOfProfiles += 1;
            SaveData.settings.setResolution = true;
        }
        if (SaveData.profile1.isInitialised)
            numOfProfiles += 1;
        if (SaveData.profile2.isInitialised)
            numOfProfiles += 1;

        if (!SaveData.settings.setResolution)
        {
            SaveData.settings.setResolution = true;
            // Picks the supported mode with the smallest summed distance from 1920x1080: 1600x900
            // scores 320 + 180 = 500 and 2560x1440 scores 1000, so 1600x900 wins. The current
            // fullscreen mode is kept.
            var bestRes = Screen.resolutions.OrderBy(r => (r.width - 1920).Abs() + (r.height - 1080).Abs()).First();
            Screen.SetResolution(bestRes.width, bestRes.height, Screen.fullScreen);
        }

        // The checks run from slot 2 down to slot 0, so the lowest empty slot wins: with only slot
        // 0 used, both 1 and 2 match and profileFree ends at 1. With all three used it stays 0,
        // but the card is hidden then.
        int profileFree = 0;

        if (!SaveData.profile2.isInitialised)
            profileFree = 2;
        if (!SaveData.profile1.isInitialised)
            profileFree = 1;
        if (!SaveData.profile0.isInitialised)
            profileFree = 0;

        newGame.GetComponent<Button>().onClick.AddListener(() =>
        {
            PopupManager.AddToQueue(new TwoButtonTitle
            {
                title = "New Game",
                message = "Start a new game?",
                rightButtonLabel = "Okay",
                leftButtonLabel = "Cancel",
                rightButtonAction = () => LoadProfile(GetProfile(profileFree), "Intro Egg Selection"),
                leftButtonAction = () =>
                {
                    newGame.GetComponent<ButtonMivoza>().SelectWithoutSound();
                    PopupManager.Close(false);
                }
            });
        });

        // Up to two saves, the new-game card sits 360 units right per save and the container
        // shifts 180 left per save, capped at 2: with two saves the card is at 720 and the
        // container at -360.
        newGame.SetActive(numOfProfiles < 3);
        newGame.transform.SetLocalPosX(360 * numOfProfiles);

        
        InitialiseProfileSelect();

        profileContainer.SetLocalPosX((numOfProfiles.Min(2) * -180));

        var newGameBtn = newGame.GetComponent<ButtonMivoza>();
        newGameBtn.SetSelectOnUp(backToTitleButton);

        // Down from the Back button leads to the first visible card, and up from the bin buttons
        // and the new-game card leads back to it.
        if (numOfProfiles == 0)
        {
            newGameBtn.Select();
            backToTitleButton.SetSelectOnDown(newGameBtn);
        }
        else
        {
            saveProfiles[0].button.Select();
            saveProfiles[0].binButton.SetSelectOnUp(backToTitleButton);
            newGameBtn.SetSelectOnRight(saveProfiles[0].button);
            backToTitleButton.SetSelectOnDown(saveProfiles[0].button);
        }

        // With three saves the new-game card is hidden, so left and right wrap around the three
        // cards; with two, they wrap through new game; with one, the card and new game point at
        // each other.
        if (numOfProfiles > 2)
        {
            saveProfiles[2].binButton.SetSelectOnUp(backToTitleButton);
            saveProfiles[1].binButton.SetSelectOnUp(backToTitleButton);
            newGameBtn.SetSelectOnLeft(saveProfiles[2].button);
            saveProfiles[2].button.SetSelectOnRight(saveProfiles[0].button);
            saveProfiles[2].button.SetSelectOnLeft(saveProfiles[1].button);
            saveProfiles[1].button.SetSelectOnRight(saveProfiles[2].button);
            saveProfiles[1].button.SetSelectOnLeft(saveProfiles[0].button);
            saveProfiles[0].button.SetSelectOnRight(saveProfiles[1].button);
            saveProfiles[0].button.SetSelectOnLeft(saveProfiles[2].button);
        }
        else if (numOfProfiles > 1)
        {
            saveProfiles[1].binButton.SetSelectOnUp(backToTitleButton);
            newGameBtn.SetSelectOnLeft(saveProfiles[1].button);
            saveProfiles[1].button.SetSelectOnRight(newGameBtn);
            saveProfiles[1].button.SetSelectOnLeft(saveProfiles[0].button);
            saveProfiles[0].button.SetSelectOnRight(saveProfiles[1].button);
            saveProfiles[0].button.SetSelectOnLeft(newGameBtn);
        }
        else if (numOfProfiles > 0)
        {
            newGameBtn.SetSelectOnLeft(saveProfiles[0].button);
            saveProfiles[0].button.SetSelectOnRight(newGameBtn);
        }

        // The Back button starts invisible and disabled and is enabled only when the profile
        // picker opens.
        backToTitleButton.GetComponent<CanvasGroup>().alpha = 0;
        backToTitleButton.enabled = false;
        settings.GetComponent<ButtonMivoza>().enabled = true;

        AnimateUI();
    }

    /// <summary>
    /// Fills cards 0, 1, 2 in order with whichever saves exist, passing each save's real slot id,
    /// then hides the leftover cards.
    /// </summary>
    void InitialiseProfileSelect()
    {
        var numOfProfiles = 0;

        if (SaveData.profile0.isInitialised)
        {
            saveProfiles[numOfProfiles].Init(SaveData.profile0, 0);
            numOfProfiles += 1;
        }
        if (SaveData.profile1.isInitialised)
        {
            saveProfiles[numOfProfiles].Init(SaveData.profile1, 1);
            numOfProfiles += 1;
        }
        if (SaveData.profile2.isInitialised)
        {
            saveProfiles[numOfProfiles].Init(SaveData.profile2, 2);
            numOfProfiles += 1;
        }

        // The loop covers the remaining card indices up to 2, and Init hides each one when it
        // receives null.
        for (int i = numOfProfiles; i <= 2; i++)
            saveProfiles[i].Init(null, i);
    }

    /// <summary>
    /// Maps a slot number to its static profile field; any value outside 0 to 2 throws.
    /// </summary>
    SaveData.Profile GetProfile(int id)
    {
        switch (id)
        {
            case 0:
                return SaveData.profile0;
            case 1:
                return SaveData.profile1;
            case 2:
                return SaveData.profile2;
            default:
                throw new System.IndexOutOfRangeException();
        }
    }

    /// <summary>
    /// Collects the characters typed since the screen opened so that a typed word can be detected
    /// across frames.
    /// </summary>
    string inputString = "";
    void Update()
    {
        inputString += Input.inputString;

        // Typing the word clears the buffer, so one entry queues one popup. The popup has no No
        // action set.
        if (inputString.Contains("speedrun"))
        {
            inputString = "";
            PopupManager.AddToQueue(new TwoButtonTitle
            {
                title = "Break the record",
                message = "Would you like to start the speedrun event? Remember to record your gameplay for a chance to win!",
                rightButtonLabel = "Yes",
                leftButtonLabel = "No",
                rightButtonAction = StartSpeedrunEvent,
            });
        }

        // Drives the card scaling because the cards are not components and get no Update of their
        // own.
        foreach (var saveId in saveProfiles)
            saveId.Update();

        NewGameButtonUpdate();

        // Cancel returns from the profile picker; on the main menu it asks to quit, but only when
        // no popup is showing already.
        if (GameInputManager.GetKeyDown(GameInputManager.Control.Cancel))
        {
            if (state == State.SaveProfile)
                AnimateBackToMainTitle();
            else if(!PopupManager.popupShowing)
            {
                PopupManager.AddToQueue(new TwoButtonTitle
                {
                    title = "Quit game?",
                    message = "Are you sure you want to fully exit the game?",
                    rightButtonLabel = "Quit",
                    leftButtonLabel = "Cancel",
                    leftButtonAction = () => play.GetComponent<ButtonMivoza>().Select(),
                    rightButtonAction = Application.Quit
                });
            }
        }

        // The starburst's angle grows by 5 for each second of game time.
        starburst.transform.SetRotation(Time.time * 5);
    }

    /// <summary>
    /// Starts a run from a fresh profile that is not written to any of the three slots, with a
    /// single random flock duck that also becomes the main duck.
    /// </summary>
    void StartSpeedrunEvent()
    {
        SaveData.profile = new SaveData.Profile();
        SaveData.profile.flockDucks = new List<Duck> { Duck.RandomDuck(-99) };
        SaveData.profile.mainDuck = SaveData.profile.flockDucks[0];

        SpeedrunEvent.speedrunning = true;
        Transition.ToScene("RunningBeginner");
    }

    /// <summary>
    /// This SmoothDamp velocity belongs only to the new-game card; each save card keeps its own.
    /// </summary>
    float velocity;
    /// <summary>
    /// Scales the new-game card the same way the save cards are scaled, keyed on whether it holds
    /// the current selection.
    /// </summary>
    private void NewGameButtonUpdate()
    {
        var targetScale = EventSystem.current.currentSelectedGameObject == newGame ? 1.05f : 1f;
        var scale = Mathf.SmoothDamp(newGame.transform.localScale.x, targetScale, ref velocity, 0.05f);
        newGame.transform.SetScaleXYZ(scale);
    }
}
