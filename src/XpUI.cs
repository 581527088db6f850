/*
 * Controls six per-skill XP labels, all hidden at Awake. UpdateText writes "+NXP" into the label
 * for one skill and shows it; SetTransparency sets the alpha of all six together.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class XpUI : CanvasObject
{
    public TextMeshProUGUI runningText, swimmingText, climbingText, flyingText, balancingText, jumpingText;

    protected override void Awake()
    {
        base.Awake();

        runningText.gameObject.SetActive(false);
        swimmingText.gameObject.SetActive(false);
        climbingText.gameObject.SetActive(false);
        flyingText.gameObject.SetActive(false);
        balancingText.gameObject.SetActive(false);
        jumpingText.gameObject.SetActive(false);
    }

    /// <summary>
    /// Touches only the given skill's label, so labels shown earlier stay visible. For example, 12
    /// and Flying set flyingText to "+12XP". An unlisted skill throws ArgumentOutOfRangeException.
    /// </summary>
    public void UpdateText(int xpAmount, Duck.Skill skill)
    {
        switch (skill)
        {
            case Duck.Skill.Running:
                runningText.text = $"+{xpAmount}XP";
                runningText.gameObject.SetActive(true);
                break;

            case Duck.Skill.Flying:
                flyingText.text = $"+{xpAmount}XP";
                flyingText.gameObject.SetActive(true);
                break;
            
            case Duck.Skill.Swimming:
                swimmingText.text = $"+{xpAmount}XP";
                swimmingText.gameObject.SetActive(true);
                break;
            
            case Duck.Skill.Climbing:
                climbingText.text = $"+{xpAmount}XP";
                climbingText.gameObject.SetActive(true);
                break;
            
            case Duck.Skill.Jumping:
                jumpingText.text = $"+{xpAmount}XP";
                jumpingText.gameObject.SetActive(true);
                break;
            
            case Duck.Skill.Balancing:
                balancingText.text = $"+{xpAmount}XP";
                balancingText.gameObject.SetActive(true);
                break;
            
            default:
                throw new ArgumentOutOfRangeException(nameof(skill), skill, null);
        }
    }

    /// <summary>
    /// Changes only the alpha; the RGB of each label is kept.
    /// </summary>
    public void SetTransparency(float value)
    {
        SetTransparency(runningText, value);
        SetTransparency(swimmingText, value);
        SetTransparency(climbingText, value);
        SetTransparency(flyingText, value);
        SetTransparency(balancingText, value);
        SetTransparency(jumpingText, value);
    }

    /// <summary>
    /// Color is a struct returned by a property, so it is copied, changed and assigned back;
    /// setting text.color.a directly would not compile.
    /// </summary>
    private void SetTransparency(TextMeshProUGUI text, float value)
    {
        Color c = text.color;
        c.a = value;
        text.color = c;
    }
}
