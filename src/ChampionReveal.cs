/*
 * Plays the champion reveal cutscene for the current area, then moves on. Start picks the
 * ChampionImage matching currentArea and sets up its sprites and hue. It hides the flash,
 * particles and bright beams, then chains a 5 s black silhouette growth, a 0.1 s flash in, the
 * reveal of name, description and colour, a 0.2 s hold, a 0.1 s flash out and 5 s of display
 * before the scene change, about 10.4 s in all. VolcanoInterior is treated as the fire duck, with
 * a scrolling background and the Final Race scene. Update floats both texts on every frame.
 */
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Mivoza;

public class ChampionReveal : MonoBehaviour
{
    [System.Serializable]
    public class ChampionImage
    {
        public WorldMap.Area area;
        public Sprite sprite;
        public Sprite bg;
        public Sprite vignette;
        public string name;
        public string description;
        public float hue;
    }

    public ChampionImage[] championImages;
    public Image innerParticles, flash, brightBeams, dimBeams, champion, bg, vignette;
    public TextMeshProUGUI title, description;
    public AudioClip sound;

    void Start()
    {
        // A NULL area is replaced with SpringMeadows so the scene can run on its own.
        if (SaveData.profile.currentArea == WorldMap.Area.NULL)
        {
            print("Test mode activate!");
            SaveData.profile.currentArea = WorldMap.Area.SpringMeadows;
        }

        bool fireDuck = SaveData.profile.currentArea == WorldMap.Area.VolcanoInterior;
        description.gameObject.Deactivate();
        // The reveal sound plays at the music volume setting.
        SFX.PlayClip(sound, true).volume = SaveData.settings.musicVolume;
        // First throws when no entry exists for the area.
        var championImage = championImages.First(c => c.area == SaveData.profile.currentArea);
        champion.sprite = championImage.sprite;
        bg.sprite = championImage.bg;
        vignette.sprite = championImage.vignette;

        innerParticles.SetAlpha(0);
        flash.SetAlpha(0);
        brightBeams.SetAlpha(0);
        dimBeams.SetAlpha(0.2f);

        // The champion stays a black silhouette at scale 0 until the flash reveals it.
        champion.color = Color.black;
        champion.transform.localScale = Vector3.zero;

        // The fire duck background scrolls at -0.5 during the build-up and at -3 after the reveal;
        // other areas stay still.
        bg.material.SetFloat("_ScrollSpeed", fireDuck ? -0.5f : 0);
        bg.material.SetFloat("_Hue", championImage.hue);
        vignette.material.SetFloat("_Hue", championImage.hue);

        Co.Animate(5, (f) =>
        {
            champion.transform.SetScaleXYZ(f);
            innerParticles.SetAlpha(f);
            innerParticles.transform.SetScaleXYZ(f.Lerp(0.5f, 1));
            // The dim beams brighten from 0.2 to 0.4 while the champion grows.
            dimBeams.SetAlpha(f.Lerp(0.2f, 0.4f));
        }, Co.Ease.In).Animate(0.1f, (f) =>
        {
            flash.SetAlpha(f);
        }, Co.Ease.Linear).Then(() =>
        {
            title.text = championImage.name;
            description.text = championImage.description;
            description.gameObject.Activate();
            champion.color = Color.white;
            brightBeams.SetAlpha(1);
            bg.material.SetFloat("_ScrollSpeed", fireDuck ? -3 : 0);
        }).Wait(0.2f).Animate(0.1f, (f) =>
        {
            flash.SetAlpha(1 - f);
        }, Co.Ease.Linear).Wait(5).Then(() =>
        {
            Transition.ToScene(fireDuck ? "Final Race" : "Pre-Race Screen");
        });
    }

    void Update()
    {
        title.transform.Float();
        description.transform.Float();
    }
}
