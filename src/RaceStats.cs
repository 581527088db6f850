using TMPro;
using UnityEngine;

/// <summary>
/// The stat card shown for each racer during the start-line pan: its name and one bar per skill,
/// in Duck.Skill order.
/// </summary>
public class RaceStats : MonoBehaviour
{
    public TextMeshProUGUI nameLabel;
    public StatBar[] statBars;

    public void Init(RaceDuck raceDuck)
    {
        nameLabel.text = raceDuck.duck.name.ToUpper();
        for (int i = 0; i < statBars.Length; i++)
            statBars[i].Init(raceDuck.duck, (Duck.Skill)i);
    }
}
