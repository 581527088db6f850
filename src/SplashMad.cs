using UnityEngine;
using UnityEngine.Video;
using Mivoza;
using static Mivoza.Co;
using static Mivoza.ExtensionMethods;

public class SplashMad : MonoBehaviour
{
    void Awake()
    {
        // Set in Awake so the video's first audio track plays at the saved music volume from its
        // first frame.
        FindAnyObjectByType<VideoPlayer>().SetDirectAudioVolume(0, SaveData.settings.musicVolume);
    }

    // Start is called before the first frame update
    void Start()
    {
        FindAnyObjectByType<VideoPlayer>().loopPointReached += source =>
        {
            Animate(0.2f, f =>
            {
                // Fades the video out over 0.2 seconds before the title screen loads.
                source.targetCameraAlpha = Lerp(f, 1, 0);
            }).Then(() => Game.LoadScene("Title Screen"));
        };
    }

    // Update is called once per frame
    void Update()
    {

    }
}
