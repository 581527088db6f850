/*
 * Fills a graduation popup for one duck. It plays a sound and marks the profile, renders the
 * duck's avatar with a hat into a RawImage, and picks a random skill. It then raises that skill's
 * grade by one and shows the grade, icon, colour and skill points before and after the raise.
 * Update spins the sunbeam, and Close closes the popup through PopupManager.
 */
using System;
using UnityEngine.UI;
using UnityEngine;
using Mivoza;
using TMPro;
using static Duck;

public class GraduationManager : MonoBehaviour
{
    public TextMeshProUGUI description;

    public AudioClip sound;

    [Serializable]
    public class Grade
    {
        public Image bg;
        public Image icon;
        public Image grade;
        public TextMeshProUGUI skillPoints;
    }

    public Grade gradeBefore;
    public Grade gradeAfter;

    public Sprite[] skillIcons;

    public Sprite[] grades;

    public Transform sunbeam;

    public GameObject hatPrefab;

    public void Init(Duck duck)
    {
        SFX.PlayClip(sound);

        SaveData.profile.duckGraduated = true;

        // When the render is ready, the callback puts the texture on the first RawImage among the
        // children and starts a south-east idle.
        AvatarImage.GetDuckGraduation(duck.appearance, Instantiate(hatPrefab), (texture, avatar) =>
        {
            GetComponentInChildren<RawImage>().texture = texture;
            avatar.duckAnimation.Idle(DuckAnimation.Direction.SouthEast, DuckAnimation.RandomIdleType());
        });

        var skill = GetSkill(duck);

        description.text = duck.name + " got better at " + skill.ToString().ToLower() + "!";

        // Both point values are computed at the same level from the old grade and the grade one
        // higher. This happens before the stat's grade is written below.
        var gradeBeforeCurrent = duck.stats.GetStat(skill).grade;
        var gradeAfterCurrent = duck.stats.GetStat(skill).grade + 1;
        var gradeBeforeSkillPoints = duck.stats.GetSkillPoints(gradeBeforeCurrent, duck.stats.GetStat(skill).level);
        var gradeAfterSkillPoints = duck.stats.GetSkillPoints(gradeAfterCurrent, duck.stats.GetStat(skill).level);

        // This line changes the duck's saved stat. The popup fields only display the result.
        duck.stats.GetStat(skill).grade = gradeAfterCurrent;

        gradeBefore.bg.color = Stats.GetSkillColour(skill);
        gradeBefore.icon.sprite = skillIcons[(int)skill];
        // The grades sprite array is indexed by grade value, so it needs an entry for the raised
        // grade too.
        gradeBefore.grade.sprite = grades[(int)gradeBeforeCurrent];
        gradeBefore.skillPoints.text = gradeBeforeSkillPoints.ToString("0");

        gradeAfter.bg.color = Stats.GetSkillColour(skill);
        gradeAfter.icon.sprite = skillIcons[(int)skill];
        gradeAfter.grade.sprite = grades[(int)gradeAfterCurrent];
        gradeAfter.skillPoints.text = gradeAfterSkillPoints.ToString("0");
    }

    /// <summary>
    /// Counts attempts across every GetSkill call on this component.
    /// </summary>
    int attempts = 0;

    Skill GetSkill(Duck duck)
    {
        attempts++;
        // The integer Range excludes its upper bound, giving skill values 0 to 6.
        var skill = (Skill)UnityEngine.Random.Range(0, 7);

        // Rerolls any skill already at grade S. A skill with no skill points is also rerolled, but
        // only while attempts is under 1000; after that only the S check remains.
        if(duck.stats.GetStat(skill).grade == Stats.Grade.S || (duck.stats.GetStat(skill).skillPoints <= 0 && attempts < 1000))
        {
            return GetSkill(duck);
        }

        return skill;
    }

    public void Close()
    {
        PopupManager.Close();
    }

    private void Update()
    {
        // The angle grows by 10 degrees per second of real time, so it ignores Time.timeScale.
        sunbeam.SetRotation(Time.realtimeSinceStartup * 10);
    }
}
