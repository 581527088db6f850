/*
 * Exposes the scene's treasure hunt through a static singleton so callers can ask whether anything
 * is diggable and dig it. When no instance exists, CanDig returns false and Dig does nothing.
 */
using UnityEngine;

public class TreasureHunt : MonoBehaviour
{
    public static TreasureHunt instance;

    public Overworld.BuriedTreasure buriedTreasure;
    public Overworld.BuriedTreasureHuntClue buriedClue;
    public Overworld.BuriedTreasureHuntMap buriedMap;

    private void Awake()
    {
        instance = this;
    }

    public static bool CanDig()
    {
        return (instance && (instance.buriedClue.diggable || instance.buriedMap.diggable || instance.buriedTreasure.diggable));
    }

    public static void Dig()
    {
        if (!instance)
        {
            return;
        }
        
        // When more than one target is diggable, the treasure comes before the clue and the clue
        // before the map. Only one target is unearthed per call.
        if (instance.buriedTreasure.diggable)
        {
            instance.buriedTreasure.UnearthChest();
        }
        else if (instance.buriedClue.diggable)
        {
            instance.buriedClue.UnearthChest();
        }
        else if (instance.buriedMap.diggable)
        {
            instance.buriedMap.UnearthChest();
        }
    }
}
