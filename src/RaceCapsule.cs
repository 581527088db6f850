/*
 * A tournament button for one race. Init builds an addressable key from the current area and a
 * track letter, loads that prefab asynchronously, and fills the labels from the RaceSettings entry
 * at raceId. Click opens a duck chooser limited to ducks that no capsule has already selected, and
 * dims the screen behind it until the chooser closes.
 */
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.UI;
using Mivoza;

public class RaceCapsule : DuckCapsule
{
    public TextMeshProUGUI nameLabel;
    public TextMeshProUGUI lengthLabel;

    public string trackName = "SpringMeadowsRaceA";
    public int raceId;

    RaceSettings.Settings raceSettings;

    public GameObject[] skillCapsules;

    public void Init(string trackLetter, int raceId)
    {
        trackName = SaveData.profile.currentArea.ToString() + "Race" + trackLetter;
        this.raceId = raceId;

        // The labels fill in only once loading completes; until then raceSettings is null, and a
        // click before that does nothing.
        Addressables.LoadAssetAsync<GameObject>(trackName).Completed += handle =>
        {
            raceSettings = handle.Result.GetComponent<RaceSettings>().raceSettings[raceId];

            nameLabel.text = raceSettings.raceName;

            // Scales the longest curve's length by the span between the finish line and the start
            // line. The "0m" format rounds and appends m, so 319.6 shows as "320m".
            float length = handle.Result.GetComponentsInChildren<Curve>().Max(c => c.length) *
                           (raceSettings.finishLine - raceSettings.startLine);

            lengthLabel.text = length.ToString("0m");

            // skillCapsules needs at least as many entries as there are skills; capsules beyond
            // that count are left untouched.
            for (int i = 0; i < raceSettings.skillsInvolved.Length; i++)
            {
                var skill = raceSettings.skillsInvolved[i];
                skillCapsules[i].Activate();
                skillCapsules[i].GetComponentInChildren<Image>().color = Duck.GetSkillColour(skill);
                skillCapsules[i].GetComponentInChildren<TextMeshProUGUI>().text = skill.ToString();
            }
        };
    }

    void Update()
    {
        
    }

    public override void Click()
    {
        base.Click();
        
        // Does nothing while a chooser is already open or before Init's load has completed.
        if(DuckChooser.instance || raceSettings == null) return;

        // Includes this capsule's own selected duck, so the chooser never offers it again.
        var alreadyChosenDucks = Tournament.instance.raceCapsules.Where(rc => rc.duckSelected).Select(rc => rc.duck).ToArray();
        var remainingDucks = SaveData.profile.flockDucks.Where(d => !alreadyChosenDucks.Contains(d)).ToArray();

        if (remainingDucks.Length == 0)
        {
            PopupManager.AddToQueue(new SingleButtonNoTitle()
            {
                message = "You don't have any more ducks to race!",
                buttonLabel = "Okay",
                buttonAction = GetComponent<ButtonMivoza>().SelectWithoutSound
            });

            return;
        }

        DuckChooser.Open(new Vector3(-160,0), DuckChooser.AnimationType.Slide, 940)
            .InitRace(remainingDucks, raceSettings.skillsInvolved, SelectDuck,false).onClose = () =>
        {
            GetComponent<ButtonMivoza>().SelectWithoutSound();
        };

        // Moves the cover to the top, then this capsule above it, so only this capsule stays
        // undimmed.
        Tournament.instance.darkCover.transform.SetAsLastSibling();
        transform.SetAsLastSibling();

        // The cover blocks clicks on other UI until the chooser closes.
        Tournament.instance.darkCover.raycastTarget = true;
        
        // Fades the cover in to 0.75 over 0.2 s, waits until the chooser is gone, releases
        // raycasts, then fades the cover back out.
        Co.Animate(0.2f, f =>
        {
            Tournament.instance.darkCover.SetAlpha(ExtensionMethods.Lerp(f, 0, 0.75f));
        }).WaitUntil(() => !DuckChooser.instance)
            .Then(() => { Tournament.instance.darkCover.raycastTarget = false; })
            .Animate(0.2f, f => { Tournament.instance.darkCover.SetAlpha(ExtensionMethods.Lerp(f, 0.75f, 0)); });
    }
}
