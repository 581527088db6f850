/*
 * Once the area's tournament champion has been beaten, Start skips the navigation zone's setup,
 * including base.Start. Otherwise it sets the button label to Enter and runs the base Start.
 */
using UnityEngine;

using Mivoza;

public class VolcanoCastle : Overworld.OverworldNavigationZone
{
    public Overworld.OverworldNpcDuck fireDuck;

    protected override void Start()
    {
        if (SaveData.GetCurrentOverworldArea().beatenTournamentChampion)
        {
            return;
        }
        
        buttonLabel = "Enter";
        
        base.Start();
    }
}
