/*
 * A school slot that lets the player put one flock duck into study, shows its countdown, and
 * graduates the duck once the saved timeLeft for this slot reaches zero. Start and Update read the
 * slot's saved entry, SaveData.profile.schoolDucks[id]. Click leads to one of three things: a lock
 * popup, a graduation, or a DuckChooser whose pick comes back through SelectDuck. SelectDuck
 * writes a new slot entry and calls Init to fill the labels. Graduate ends in Unselect, which
 * resets the entry and shows the empty-slot visuals.
 */
using System;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Mivoza;

public class SchoolCapsule : DuckCapsule
{
    /// <summary>
    /// Labels for the duck's name, its study state and the remaining-time readout.
    /// </summary>
    public TextMeshProUGUI name, state, time;
    /// <summary>
    /// Shown only while a duck occupies the slot; Update toggles it every frame.
    /// </summary>
    public GameObject selectedContainer;
    public int id;
    public GameObject lockedCover;
    public GameObject closeButton;

    /// <summary>
    /// A slot is locked when its index is at least the school level: at level 2, slots 0 and 1 are
    /// open and slot 2 is locked.
    /// </summary>
    bool locked => id > SaveData.GetSchoolLevel() - 1;

    void Start()
    {
        // A locked slot returns early, so any duck saved in it is not loaded.
        if (locked)
        {
            name.text = "Locked";
            lockedCover.Activate();
            return;
        }


        if (SaveData.profile.schoolDucks[id].duck != null) Init(SaveData.profile.schoolDucks[id].duck);
    }
    public override void Click()
    {
        base.Click();
        // Clicks are ignored while a duck chooser is already open.
        if (DuckChooser.instance) return;


        if (locked)
        {
            PopupManager.AddToQueue(new SingleButtonNoTitle()
            {
                message = "Upgrade your school to unlock this slot",
                buttonLabel = "Okay",
                buttonAction = () =>
                {
                    // Dismissing the popup moves controller focus to the first school capsule.
                    var button = SchoolScene.instance.schoolCapsules[0].GetComponent<ButtonMivoza>();
                    button.Select();
                }
            });
        }
        else if (readyToGraduate) Graduate();
        else
        {
            // The same array serves as the empty check and as the chooser's list of candidates.
            Duck[] ducksToGrade = SaveData.profile.flockDucks.ToArray();
            print(ducksToGrade.Length);
            if (ducksToGrade.Length == 0)
            {
                PopupManager.AddToQueue(new SingleButtonNoTitle()
                {
                    message = "You don't have any more ducks to educate!",
                    buttonLabel = "Okay",
                    buttonAction = () => this.GetComponent<ButtonMivoza>().SelectWithoutSound()
                });
                return;
            }
            var chooser = DuckChooser.Open(new Vector3(-160, 0), DuckChooser.AnimationType.Slide, 940);
            // Picking a duck in the chooser calls this capsule's SelectDuck.
            chooser.InitGrades(ducksToGrade, SelectDuck);
            // When the chooser closes, focus returns here only after any queued popup, such as one
            // raised by SelectDuck, is gone.
            chooser.onClose = () =>
            {
                Co.WaitUntil(() => !PopupManager.popupShowing)
                .Then(() => this.GetComponent<ButtonMivoza>().SelectWithoutSound());
            };

            // The dark cover is moved to the front and this capsule is placed after it, so the
            // capsule draws above the dimming while the cover blocks clicks on everything else.
            SchoolScene.instance.darkCover.transform.SetAsLastSibling();
            transform.SetAsLastSibling();
            SchoolScene.instance.darkCover.raycastTarget = true;
            // Fades the cover to 0.75 alpha over 0.2 s, holds until the chooser is gone, stops
            // blocking raycasts, then fades back out over 0.2 s.
            Co.Animate(0.2f, t => SchoolScene.instance.darkCover.SetAlpha(t.Lerp(0, 0.75f)), Co.Ease.Linear)
            .WaitUntil(() => !DuckChooser.instance)
            .Then(() => SchoolScene.instance.darkCover.raycastTarget = false)
            .Animate(0.2f, t => SchoolScene.instance.darkCover.SetAlpha(t.Lerp(0.75f, 0)), Co.Ease.Linear);
        }
    }

    bool readyToGraduate => duckSelected && SaveData.profile.schoolDucks[id].timeLeft <= 0;

    /// <summary>
    /// Fills the labels for an occupied slot, calls base.SelectDuck, and links controller
    /// navigation between this capsule and its close button in both directions.
    /// </summary>
    void Init(Duck duck)
    {
        name.text = duck.name;
        state.text = "Studying";
        time.gameObject.Activate();
        base.SelectDuck(duck);
        GetComponent<ButtonMivoza>().SetSelectOnRight(closeButton.GetComponent<ButtonMivoza>());
        closeButton.GetComponent<ButtonMivoza>().SetSelectOnLeft(GetComponent<ButtonMivoza>());
    }
    public override void SelectDuck(Duck duck)
    {
        // Ducks whose grades are all maxed are refused before the slot changes.
        if (duck.stats.MaxedOutGrades())
        {
            PopupManager.AddToQueue(new SingleButtonNoTitle()
            {
                message = "This duck has nothing left to learn!",
                buttonLabel = "Okay",
                buttonAction = () =>
                {
                    var button = SchoolScene.instance.schoolCapsules[0].GetComponent<ButtonMivoza>();
                    button.Select();
                }
            });
            return;
        }
        if (duckSelected)
        {
            // If the current duck has finished studying, choosing another duck graduates the
            // current one instead of replacing it.
            if (SaveData.profile.schoolDucks[id].timeLeft <= 0)
            {
                Graduate();
                return;
            }
            PopupManager.AddToQueue(new TwoButtonTitle()
            {
                title = "Switch out duck?",
                message = "Really replace the current duck? They will forget everything they've learned so far",
                rightButtonLabel = "Switch",
                rightButtonAction = () =>
                {
                    // Clearing duckSelected first makes the recursive SelectDuck call take the
                    // empty-slot branch and store the new duck.
                    duckSelected = false;
                    SelectDuck(duck);
                    this.GetComponent<ButtonMivoza>().SelectWithoutSound();
                },
                leftButtonLabel = "Cancel",
                leftButtonAction = () => { SchoolScene.instance.schoolCapsules[0].GetComponent<ButtonMivoza>().Select(); }
            });
        }

        else
        {
            Init(duck);
            duck.timeLastSelected = Epoch.secondsSince2020;
            // Starts a fresh entry with a countdown of 359, which replaces whatever the slot held;
            // FormatTime shows 359 as "5m".
            SaveData.profile.schoolDucks[id] = new SaveData.Profile.SchoolDuck() { duck = duck, timeLeft = 359 };

            // If the main duck is the one being sent to school, a random flock duck that is not
            // training in school becomes the main duck.
            if (SaveData.profile.mainDuck == duck)
                SaveData.profile.mainDuck = SaveData.profile.flockDucks.Where(d => !d.isTrainingInSchool).Random();
        }
    }
    void Update()
    {

        // Values above 59 show whole minutes and others show whole seconds: 359 gives "5m" and 45
        // gives "45s".
        string FormatTime(float time)
        {
            int minutes = (int)(Mathf.FloorToInt(time / 60f));
            int seconds = Mathf.FloorToInt(time % 60f);
            if (time > 59) return minutes + "m";
            return seconds + "s";
        }
        selectedContainer.SetActive(duckSelected);
        if (duckSelected && duck != null)
        {
            this.time.text = FormatTime(SaveData.profile.schoolDucks[id].timeLeft) + " remaining";
            if (SaveData.profile.schoolDucks[id].timeLeft <= 0)
            {
                state.text = "Ready to graduate";
                this.time.gameObject.Deactivate();
            }
        }
        // The close button is hidden while a graduation is pending, so the finished duck can only
        // leave through the graduate path.
        closeButton.SetActive(!readyToGraduate);

        // Editor-only shortcut: pressing G zeroes this slot's countdown, so the duck becomes ready
        // to graduate.
        if (Application.isEditor && Input.GetKeyDown(KeyCode.G))
        {
            SaveData.profile.schoolDucks[id].timeLeft = 0;
        }
    }

    void Graduate()
    {
        // Queues the graduation popup for the current duck, empties the slot 0.5 s later, and
        // returns focus here once no popup is showing.
        PopupManager.AddToQueue(new Graduation() { duck = duck });
        Co.Wait(0.5f).Then(() =>
                {
                    Unselect();
                }).WaitUntil(() => !PopupManager.popupShowing)
                .Then(() =>
                {
                    var button = GetComponent<ButtonMivoza>();
                    button.Select();
                });
    }

    public void Unselect()
    {
        // Does nothing when the slot is already empty.
        if (!duckSelected) return;

        duckSelected = false;
        duck.timeLastSelected = Epoch.secondsSince2020;

        duckSelected = false;
        duck = null;
        // Resets the saved entry so that the slot reads as empty.
        SaveData.profile.schoolDucks[id].duckId = -1;
        SaveData.profile.schoolDucks[id].timeLeft = 999999;
        name.text = "Empty";
        missingDuck.Activate();
        avatar.Deactivate();
    }
}
