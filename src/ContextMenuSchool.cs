/*
 * Shows a popup for a school through the shared ContextMenuBase flow. Show opens it only when no
 * menu is open, and Update runs the base positioning and then Refresh each frame.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Mivoza;
using Random = UnityEngine.Random;

public class ContextMenuSchool : ContextMenuBase
{
    School school;
    public TextMeshProUGUI duckNameText;
    public TextMeshProUGUI duckStateText;
    public Button wakeUpButton;
    public Button findDuckButton;
    public RawImage duckImage;
    bool duckSleeping;

    public static void Show(Vector3 worldPosition, School school)
    {
        if (instance)
        {
            return;
        }

        instance = ResourcesCache.Instantiate("Context Menu School").GetComponent<ContextMenuSchool>();
        instance.Init(worldPosition, school);
    }
    
    internal override void Init(Vector3 worldPosition, School school)
    {
        this.school = school;
        this.worldPosition = worldPosition;

        inside.SetLocalPosY(bg.sizeDelta.y / 2);
        seed = Random.value * 999;
        
        // The duck image starts fully transparent before Init calls UpdateDuckIcon.
        duckImage.color = new Color(1, 1, 1, 0);
        
        UpdateDuckIcon();
    }

    protected override void Update()
    {
        base.Update();
        Refresh();
    }

    private void UpdateDuckIcon()
    {
    }

    public void Refresh()
    {
    }
}
