/*
 * Shows one skill's level on a slider, with a level text and a rounded skill point text, and
 * returns the level.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Mivoza;
using Object = UnityEngine.Object;

[Obsolete]
public class StatsSlider : MonoBehaviour {

    public Duck.Skill skill;
    public Slider slider;
    public TextMeshProUGUI levelText;
    public TextMeshProUGUI xpText;
    public Image gradeImage;
    private int level;
    private int xpCount;
    private Duck.Stats.Grade grade;

    public int UpdateSlider(Duck duck, DuckMenu duckMenu) {
        var stat = duck.stats.GetStat(skill);
        level = stat.level;
        xpCount = stat.skillPoints.RoundToInt();
        grade = stat.grade;
        slider.value = level;
        levelText.text = $"level {level}";
        // The count is already rounded to an int, so the format adds no decimals.
        xpText.text = $"{xpCount:0}";
        return level;
    }

}
