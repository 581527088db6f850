/*
 * Stats tab that redraws every stat bar and the total level each frame while active; bar i gets
 * the skill whose enum value is i.
 */
using TMPro;
using UnityEngine;

public class StatsTab : Tab {

    public StatBar[] statBars;
    public TextMeshProUGUI totalLevelText;
    Duck duck;
    
    public override void UpdateMenu(Duck duck, DuckMenu duckMenu) {
        this.duck = duck;
    }

    private void Update() {
        if(!gameObject.activeSelf) return;
        if(duck == null) return;
        for(var i = 0; i < statBars.Length; i++) statBars[i].Init(duck, (Duck.Skill)i);
        totalLevelText.text = duck.stats.GetTotalLevel().ToString("0");
    }
}
