/*
 * Duck card that sets one grade sprite per configured skill. Its first click selects the duck in
 * the parent DuckChooser.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class DuckPreviewGrades : DuckPreview
{
    public Grade[] grades;
    public Sprite[] gradeSprites;

    bool clicked;

    [Serializable]
    public class Grade
    {
        public Duck.Skill skill;
        public Image image;
    }

    public void InitGrades(Duck duck)
    {
        foreach (var grade in grades)
        {
            // The grade enum value indexes gradeSprites, so the sprite order must match the enum
            // order.
            grade.image.sprite = gradeSprites[(int)duck.stats.GetStat(grade.skill).grade];
        }
    }

    public void Click()
    {
        // Nothing resets clicked here, so only the first click selects.
        if(clicked) return;
        clicked = true;
        GetComponentInParent<DuckChooser>().Select(duck, this);
    }
}
