/*
 * Singleton school that loads the "School" scene on entry. Each frame it shows a pulsing school
 * alert over the building when any enrolled duck has run out of time. The alert is hidden when the
 * school is destroyed, and the edit menu allows demolition only when no school slot holds a duck.
 */
using System;
using System.Linq;
using UnityEngine;
using Mivoza;

public class School : PlayerOnlyEnterable
{
    public static School instance;
    protected override void Awake()
    {
        base.Awake();
        instance = this;
    }
    
    protected override SaveData.OverworldCharacter shopOwner => SaveData.OverworldCharacter.SchoolHeadmaster;

    protected override string sceneName => "School";

    public override void EnterBuilding(DuckAI duckAI)
    {
        CookieTransition.ToScene(sceneName, duckAI ? duckAI.GetTransform().position : transform.position, CookieTransition.Cookie.Race,
                Transition.Type.curtains);
    }

    void Update()
    {
        // An entry matches when it is non-null, has a non-null duck with an id of 0 or more, and
        // has timeLeft below zero.
        if (SaveData.profile.schoolDucks.Any(s => s is {duck: not null and {id: >= 0}, timeLeft: <0}))
        {
            TheFlockManager.instance.schoolAlert.Activate();
            TheFlockManager.instance.schoolAlert.transform.SetScaleXYZ(1f + Mathf.Sin(Time.realtimeSinceStartup * 5f) * 0.1f );
            // The alert is placed at one unit along X and two up from the school, converted to its
            // parent canvas.
            TheFlockManager.instance.schoolAlert.transform.localPosition = (Vector3)TheFlockManager.instance.schoolAlert.GetComponentInParent<Canvas>().WorldToCanvasPosition(transform.position + new Vector3(1,2));
        }   
    }

    void OnDestroy()
    {
        TheFlockManager.instance.schoolAlert.Deactivate();
    }

    public override void OpenEditMenu(Vector3 startPoint = new Vector3(), bool canDelete = true, string cantDeleteMessage = "")
    {
        // The passed arguments are ignored. The menu always opens at the school, and deletion is
        // allowed only if every school slot has a null duck.
        base.OpenEditMenu(transform.position, SaveData.profile.schoolDucks.All(x => x.duck == null), "You can't demolish school with ducks inside!");
    }
}
