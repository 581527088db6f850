/*
 * Enterable object that, on entry, starts a curtain cookie transition to the scene named by
 * sceneName, which subclasses override. The transition is centred on the duck, or on the building
 * when no duck is given.
 */
using UnityEngine;
using Mivoza;

public class PlayerOnlyEnterable : EnterableFlockObject
{
    protected virtual string sceneName => "";

    public override void EnterBuilding(DuckAI duckAI)
    {
        if (duckAI)
        {
            CookieTransition.ToScene(sceneName, duckAI.GetTransform().position,
                CookieTransition.Cookie.Race, Transition.Type.curtains);
        }
        else
        {
            CookieTransition.ToScene(sceneName, transform.position, CookieTransition.Cookie.Race,
                Transition.Type.curtains);
        }
    }
}
