/*
 * Shows an item's stat badges using one of five layouts picked by stat count, 2 to 6. Positive
 * stats fill the layout's slots in the fixed order r, s, f, c, j, b. Each gets its value, skill
 * colour and, in smaller layouts, a skill icon.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using Mivoza;

public class EquippableItemStats : MonoBehaviour
{
    public Stats stats2;
    public Stats stats3;
    public Stats stats4;
    public Stats stats5;
    public Stats stats6;

    [System.Serializable]
    public class Stats
    {
        public GameObject container;
        public Stat[] stats;
    }

    [System.Serializable]
    public class Stat
    {
        public Image bg;
        public Image icon;
        public TextMeshProUGUI level;
    }

    public Sprite[] skillIcons;
    
    /// <summary>
    /// Index 0..4 matches stat counts 2..6.
    /// </summary>
    private Stats[] allStats => new[] {stats2, stats3, stats4, stats5, stats6};

    void Start()
    {
        
    }

    public void Init(EquippableItem item)
    {
        foreach (var stats in allStats)
        {
            stats.container.Deactivate();
        }

        var count = item.stats.statCount;
        // statCount must be 2 to 6, or the index falls outside the array. Three stats select
        // stats3.
        var layout = allStats[count - 2];
        layout.container.Activate();

        // i counts filled slots. A zero stat is skipped and the next positive one takes its slot.
        var i = 0;
        if (item.stats.r > 0)
        {
            // A plus sign is shown only for three or fewer stats. Icons are set only below five,
            // so the 5 and 6 layouts keep their own icons.
            layout.stats[i].level.text = (count > 3 ? "" : "+")+ item.stats.r.ToString();
            layout.stats[i].bg.color = Duck.GetSkillColour(Duck.Skill.Running);
            if (count < 5) layout.stats[i].icon.sprite = skillIcons[0];
            i++;
        }
        if (item.stats.s > 0) 
        {
            layout.stats[i].level.text = (count > 3 ? "" : "+")+ item.stats.s.ToString();
            layout.stats[i].bg.color = Duck.GetSkillColour(Duck.Skill.Swimming);
            if (count < 5) layout.stats[i].icon.sprite = skillIcons[1];
            i++;
        }
        if (item.stats.f > 0)
        {
            layout.stats[i].level.text = (count > 3 ? "" : "+")+ item.stats.f.ToString();
            layout.stats[i].bg.color = Duck.GetSkillColour(Duck.Skill.Flying);
            if (count < 5) layout.stats[i].icon.sprite = skillIcons[2];
            i++;
        }
        
        if (item.stats.c > 0) 
        {
            layout.stats[i].level.text = (count > 3 ? "" : "+")+ item.stats.c.ToString();
            layout.stats[i].bg.color = Duck.GetSkillColour(Duck.Skill.Climbing);
            if (count < 5) layout.stats[i].icon.sprite = skillIcons[3];
            i++;
        }
        if (item.stats.j > 0) 
        {
            layout.stats[i].level.text = (count > 3 ? "" : "+")+ item.stats.j.ToString();
            layout.stats[i].bg.color = Duck.GetSkillColour(Duck.Skill.Jumping);
            if (count < 5) layout.stats[i].icon.sprite = skillIcons[4];
            i++;
        }
        // The last stat needs no increment because no slot follows it.
        if (item.stats.b > 0) {
            layout.stats[i].level.text = (count > 3 ? "" : "+")+ item.stats.b.ToString();
            layout.stats[i].bg.color = Duck.GetSkillColour(Duck.Skill.Balancing);
            if (count < 5) layout.stats[i].icon.sprite = skillIcons[5];
        }
    }
}
