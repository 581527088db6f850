/*
 * A scene-wide instance is set in Awake. Begin sets up the cooking tutorial: it fills an empty
 * flock, grants a crop and announces it, then queues the cooking screen in tutorial mode.
 * OpenCookingTutorial activates the linked tutorial object.
 */
using UI;
using UnityEngine;
using Mivoza;

public class MonaTutorial : MonoBehaviour
{
    public static MonaTutorial instance;

    public GameObject cookingTutorial;

    void Awake()
    {
        instance = this;
    }

    public void Begin()
    {
        // Only an empty flock is replaced, with three ducks from Duck.RandomDuck(20). An existing
        // flock is left as it is.
        if (SaveData.profile.flockDucks.Count < 1)
            SaveData.profile.flockDucks = new() { Duck.RandomDuck(20), Duck.RandomDuck(20), Duck.RandomDuck(20) };
        Inventory.AddItem(new Crop(0, 3));
        PopupManager.AddToQueue(new NewThing().InitItem(new Crop(0, 3)));
        // Same layering as the smuggler tutorial: dialogue at 11 draws over the cooking popup at
        // 10.
        Dialogue.canvasSortOrder = 11;
        PopupManager.AddToQueue(new CookingUI() { tutorial = true, canvasSortOrder = 10 });
    }

    public void OpenCookingTutorial()
    {
        cookingTutorial.Activate();
    }

    void Start()
    {

    }

    void Update()
    {

    }
}
