/*
 * At startup it spawns the TimeManager prefab from Resources and keeps it across scene loads. It
 * then calls TimeManager.instance.ReturnTime whenever a scene loads after that.
 */
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using UnityEngine.SceneManagement;
using Mivoza;

public class DayNightCycle : MonoBehaviour
{    
    [RuntimeInitializeOnLoadMethod]
    public static void CreateVolume()
    {
        var timeManager = (GameObject)Instantiate(Resources.Load("TimeManager"));
        DontDestroyOnLoad(timeManager);
        SceneManager.sceneLoaded += (_, __) => {
            TimeManager.instance.ReturnTime();
        };
    }
}
