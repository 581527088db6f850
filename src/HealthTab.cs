/*
 * Health tab: finds the house assigned to the shown duck to report its daily generation, and
 * refreshes every need slider each frame while active.
 */
using System.Linq;
using Sirenix.Utilities;
using UnityEngine;
using TMPro;
using Mivoza;

public class HealthTab : Tab {

    public Gradient gradient;
    public HealthSlider[] sliders;
    public TextMeshProUGUI generationText;
    private Duck duck;
    
    public override void UpdateMenu(Duck inDuck, DuckMenu duckMenu) {
        duck = inDuck;
        // First throws when no spawned house is assigned to this duck.
        var max = ConstructionManager.instance.spawnedFlockObjects.OfType<HouseFlockObject>().First(house => house.assignedDuck && house.assignedDuck.GetDuck().id == duck.id).maxCrystalFeatherGeneration;
        generationText.text = $"{duck.name} is generating {max}<sprite=9> a day for the flock.";
    }

    void Update() {
        if(!gameObject.activeSelf) return;
        if(duck == null) return;
        sliders.ForEach(x => x.UpdateSlider(duck));
    }

}
