/*
 * Declares integration classes for several ad services, each with a static ListenForImpressions
 * method that takes a callback and returns without calling it. The callback types differ: one
 * takes two strings and the rest one. GAAdMobIntegration has no members, and GAHyperBidIntegration
 * derives from MonoBehaviour.
 */
using UnityEngine;

public class GAAdMobIntegration
{

}

public class GAAequusIntegration
{
    public static void ListenForImpressions(System.Action<string, string> callback)
    {

    }
}

public class GAFyberIntegration
{
    public static void ListenForImpressions(System.Action<string> callback)
    {

    }
}

public class GAHyperBidIntegration : MonoBehaviour
{
    public static void ListenForImpressions(System.Action<string> callback)
    {
        
    }
}

public class GAIronSourceIntegration
{
    public static void ListenForImpressions(System.Action<string> callback)
    {
    }
}

public class GAMaxIntegration
{
    public static void ListenForImpressions(System.Action<string> callback)
    {
        
    }
}

public class GAMopubIntegration
{
    public static void ListenForImpressions(System.Action<string> callback)
    {

    }
}

public class GATopOnIntegration
{
    public static void ListenForImpressions(System.Action<string> callback)
    {

    }
}
