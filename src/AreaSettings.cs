/*
 * A fixed, static table of per-area settings (coin count, race count and display colour), looked
 * up by world-map area. IsRaceArea is false for The Flock and Fishing Beach and true for every
 * other area. Entries leave unset counts at 0, as The Flock does for both counts and Fishing Beach
 * does for races.
 */
using System.Linq;
using UnityEngine;
using Mivoza;

public class AreaSettings : MonoBehaviour
{
    public class Area
    {
        public WorldMap.Area area;
        public int coinCount;
        public int raceCount;
        public Color color;

        public bool IsRaceArea ()
        {
            switch (area) {
                case WorldMap.Area.TheFlock:
                case WorldMap.Area.FishingBeach:
                    return false;
                default:
                    return true;
            }
        }
    }

    /// <summary>
    /// Colours are parsed from hex strings once, when the static table is first built.
    /// </summary>
    private static Area[] areas = new Area[] {
        new Area {  area = WorldMap.Area.TheFlock,          color = "4AC152".HexToColor() },
        new Area {  area = WorldMap.Area.FishingBeach,      coinCount = 21, color = "#DDCD52".HexToColor() },
        new Area {  area = WorldMap.Area.SpringMeadows,     coinCount = 28, raceCount = 6,  color = "#F8A0EC".HexToColor() },
        new Area {  area = WorldMap.Area.QuackbeardsCove,   coinCount = 30, raceCount = 8,  color = "#10B9E7".HexToColor() },
        new Area {  area = WorldMap.Area.ToadstoolTowers,   coinCount = 20, raceCount = 5,  color = "#4CCE83".HexToColor() },
        new Area {  area = WorldMap.Area.CrystalDesert,     coinCount = 20, raceCount = 5,  color = "#FD9BAB".HexToColor() },
        new Area {  area = WorldMap.Area.SunflowerRavine,   coinCount = 55, raceCount = 12, color = "#E5BA5C".HexToColor() },
        new Area {  area = WorldMap.Area.CloudRepublic,     coinCount = 30, raceCount = 6,  color = "#7BD5D7".HexToColor() },
        new Area {  area = WorldMap.Area.VolcanoTown,       coinCount = 20, raceCount = 4,  color = "#9596AD".HexToColor() },
        new Area {  area = WorldMap.Area.VolcanoInterior,   coinCount = 27, raceCount = 3,  color = "#EF644A".HexToColor() },
    };


    public static Area GetAreaSettings (WorldMap.Area area)
    {
        // First returns the earliest matching entry and throws InvalidOperationException for an
        // area missing from the table.
        return areas.First(a => a.area == area);
    }
}
