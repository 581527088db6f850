using UnityEngine;

namespace Overworld
{
    public class Brambles : MonoBehaviour
    {
        public GameObject fullBrambles;
        public GameObject choppedBrambles;

        void Awake()
        {
            // Brambles have been cut from this area and should not be shown in the overworld.
            var areaIsComplete = SaveData.GetOverworldArea(WorldMap.Area.SpringMeadows).beatenTournamentChampion;
            // Demo builds always show the full brambles, whatever the save data says.
            if (Demo.isDemo) areaIsComplete = false;
            fullBrambles.SetActive(!areaIsComplete);
            choppedBrambles.SetActive(areaIsComplete);
        }
    }
}
