/*
 * Shows one duck skill as icon, grade, level text, skill-point count and two stacked bars. The
 * bars use the skill's colours. Init must run first, because it stores the equipment bonuses, the
 * colour and the not-learned state that SetValue reads.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Mivoza;

public class StatBar : MonoBehaviour
{
    public TextMeshProUGUI skillName;
	public TextMeshProUGUI level;
	public TextMeshProUGUI skillPoints;
	public Image icon;
	public Image grade;
	public Image barBg;
    public Image bar;
    public Image bar2;
    public Sprite[] icons;
    public Sprite[] grades;

    Duck duck;
	int equipmentLevelBonus;
	float equipmentSkillPointsBonus;
	bool notLearned;
	Color colour;

    public void SetValue(int statLevel, float statSkillPoints)
    {
		level.text = $"Level {statLevel}";
		// The yellow tag for the bonus is left out when the skill is not learned.
		if (equipmentLevelBonus > 0)
		{
			level.text += (notLearned ? " " : " <color=yellow>") + "+" + equipmentLevelBonus;
		}

		// The equipment bonus changes only this text, not the bars; "000" pads the number, so 42
		// shows as "042".
		skillPoints.text = (statSkillPoints + equipmentSkillPointsBonus).ToString("000");

		// The first bar covers points 0 to 1000 and the second covers 1000 to 2000, each mapped
		// onto widths 24 to 240. For example, 1500 points fills the first bar (fraction 1) and
		// half of the second (fraction 0.5).
		var value1 = (statSkillPoints / 1000.0f).Min(1.0f).Lerp(24, 240);
        var value2 = ((statSkillPoints - 1000.0f) / 1000.0f).Clamp(0.0f, 1.0f).Lerp(24, 240);
        bar.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, value1);
        bar2.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, value2);
        bar2.enabled = statSkillPoints > 1000.0f;
		skillPoints.color = statSkillPoints > 1000.0f ? Color.white : colour;
    }

    public void Init(Duck duck, Duck.Skill skill)
    {
        this.duck = duck;
        icon.sprite = icons[(int)skill];

        var stat = duck.stats.GetStat(skill);
        grade.sprite = grades[(int)stat.grade];

        skillName.text = skill.ToString();
        colour = Duck.GetSkillColour(skill);
        skillName.color = colour;
        barBg.color = colour;
		skillPoints.color = colour;
		level.color = Color.white;
        bar.color = Duck.GetSkillColourLight(skill);
        bar2.color = colour;

        equipmentLevelBonus = duck.GetEquipmentLevelBonus(skill);
        equipmentSkillPointsBonus = duck.GetEquipmentSkillPointsBonus(skill);
		// A skill counts as not learned when its index is above extraTrainerCount and it has no
		// points; Energy is never counted as not learned.
		notLearned = SaveData.profile.theFlock.extraTrainerCount < (int)skill && stat.skillPoints <= 0 && skill != Duck.Skill.Energy;
        SetValue(stat.level, stat.skillPoints);
		// Must come after SetValue, because it overwrites the level text and colours that SetValue
		// just wrote.
		if (notLearned)
		{
			level.text = "Not learned";
			level.color = "767476".HexToColor();
			skillPoints.color = "767476".HexToColor();
			bar.enabled = false;
		}
		else
		{
			bar.enabled = true;
		}
    }
}
