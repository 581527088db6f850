using UnityEngine;

/// <summary>
/// The game's areas: their scenes, display names and colours, and the scene the world map was
/// opened from.
/// </summary>
public static class WorldMap
{
    /// <remarks>
    /// The order matters: tournament tickets are special item (area + 5) and Gordon's disguise
    /// child is (area - 3), so the race areas keep these values. NULL and Null are one value,
    /// meaning no area is set.
    /// </remarks>
    public enum Area
    {
        TheFlock = 0,
        FishingBeach = 1,
        SpringMeadows = 2,
        QuackbeardsCove = 3,
        ToadstoolTowers = 4,
        CrystalDesert = 5,
        SunflowerRavine = 6,
        CloudRepublic = 7,
        VolcanoTown = 8,
        VolcanoInterior = 9,
        NewsRoom = 10,
        NULL = 11,
        Null = NULL
    }

    /// <summary>
    /// The scene the world map was opened from.
    /// </summary>
    public static string originSceneName;

    public static void SetOriginScene(string sceneName)
    {
        originSceneName = sceneName;
    }

    public static string GetSceneName(Area area)
    {
        return area switch
        {
            Area.TheFlock => "The Flock",
            Area.FishingBeach => "Fishing Beach",
            Area.SpringMeadows => "Spring Meadows",
            Area.QuackbeardsCove => "Quackbeards Cove",
            Area.ToadstoolTowers => "Toadstool Towers",
            Area.CrystalDesert => "Crystal Desert",
            Area.SunflowerRavine => "Sunflower Ravine",
            Area.CloudRepublic => "Cloud Kingdom",
            Area.VolcanoTown => "Volcano Town",
            Area.VolcanoInterior => "Volcano Centre",
            Area.NewsRoom => "Intro News Studio"
        };
    }

    public static string GetAreaName(Area area)
    {
        return area switch
        {
            Area.QuackbeardsCove => "Quackbeard's Cove",
            Area.NewsRoom => "News Room",
            _ => GetSceneName(area)
        };
    }

    /// <summary>
    /// The area's colour from AreaSettings; dark gives a darker shade of it, for text.
    /// </summary>
    public static Color GetAreaColour(Area area, bool dark = false)
    {
        Color colour = AreaSettings.GetAreaSettings(area).color;
        return dark ? Color.Lerp(colour, Color.black, 0.3f) : colour;
    }
}
