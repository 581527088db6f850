/*
 * Race-choice duck card that builds one stat bar per skill, sizes itself to fit, and shows the
 * energy skill points. In pro mode, a single-skill card for a duck below level 50 is dimmed and
 * marked invalid. Clicking such a card queues an explanation popup and closes the chooser instead
 * of selecting.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Mivoza;
using Sirenix.Utilities;
using Lofelt.NiceVibrations;

public class DuckPreviewRace : DuckPreview
{
    public GameObject statsBarPrefab;
    public TextMeshProUGUI energyPoints;
    public Transform statsContainer;

    bool invalid;

    bool clicked;
    
    public void Init(Duck duck, Duck.Skill[] skills, int sortOrder, bool pro = false)
    {
        Init(duck, sortOrder);

        clicked = false;
        
        // A single-skill race gets Energy added as a second bar, and the separate energy points
        // label is hidden.
        if (skills.Length == 1)
        {
            if (pro && duck.stats.GetLevel(skills[0]) < 50)
            {
                GetComponent<CanvasGroup>().alpha = 0.15f;
                invalid = true;
            }
            skills = new[] { skills[0], Duck.Skill.Energy };
            energyPoints.transform.parent.gameObject.Deactivate();
        }
        
        energyPoints.text = duck.stats.energy.skillPoints.ToString("0");
        
        // Height is 80 per bar plus 80, at least 210. Two bars give 240 and three give 320.
        var size = Mathf.Max(80 + skills.Length * 80, 210);
        container.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, size);
        GetComponent<ButtonMivoza>().highlighterPositionOffset = new Vector2(0, -size / 2);

        for (var s = 0; s < skills.Length; s++)
        {
            var bar = Instantiate(statsBarPrefab, statsContainer, false);
            // Bars are stacked downward 80 units apart and drawn at 0.9 scale.
            bar.transform.localPosition = Vector3.down * s * 80;
            bar.transform.SetScaleXYZ(0.9f);
            bar.GetComponent<StatBar>().Init(duck, skills[s]);
        }
        
        Co.WaitOneFrame().Then(() =>
        {
            GetComponent<RectTransform>().SetAnchoredPosX(0);
        });
    }

    public void Click()
    {
        // Init clears clicked, so each Init allows one click.
        if(clicked) return;
        clicked = true;
        
        if (invalid)
        {
            // resetAction is read before Close so the popup button can still run it after the
            // chooser has closed.
            var action = GetComponentInParent<DuckChooser>().resetAction;
            PopupManager.AddToQueue(new SingleButtonNoTitle()
            {
                message = $"You only do pro training once you reach *level 50!*",
                buttonLabel = "OKAY",
                buttonAction = () =>
                {
                    action?.Invoke();
                }
            });
            GetComponentInParent<DuckChooser>().Close();
            PopupManager.Close();
            return;
        }
        GetComponentInParent<DuckChooser>().Select(duck, this);
    }
}
