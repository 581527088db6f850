/*
 * Plays a scene change with a logo pop and a background fade. The static ToScene spawns a prefab
 * instance that survives the load. That instance animates in, loads the target scene, waits five
 * frames, animates out and destroys itself. A static flag drops any further requests until the
 * sequence finishes.
 */
using UnityEngine;

using UnityEngine.UI;
using Mivoza;

public class DnnTransition : MonoBehaviour
{
    public Image bg, logo;

    public string targetScene;
    
    public AudioClip soundEffect;

    private static bool isTransitioning = false;

    public static void ToScene(string targetScene, bool playSound = false)
    {
        // Calls made while a transition is running are ignored, not queued.
        if (isTransitioning) return;

        isTransitioning = true;
        
        DnnTransition transition = ResourcesCache.Instantiate("DNN Transition").GetComponent<DnnTransition>();

        transition.targetScene = targetScene;

        if (playSound)
        {
            // Keeps the parent object of the played sound alive across the scene load.
            DontDestroyOnLoad(SFX.PlayClip(transition.soundEffect).transform.parent.gameObject);
        }
    }
    
    void Start()
    {
        DontDestroyOnLoad(gameObject);

        bg.material.SetFloat("_Value", 0);
        bg.material.SetFloat("_Blur", -0.01f);
        logo.transform.SetScaleXYZ(0);
        Co.Animate(0.5f, f => logo.transform.SetScaleXYZ(f), Co.Ease.OutElastic)
            .Animate(0.5f, (f) => bg.material.SetFloat("_Value", f), Co.Ease.Linear)
            .Then(() =>
            {
                Game.LoadScene(targetScene);

                bg.material.SetFloat("_Blur", 0.01f);

                bg.material.SetFloat("_Value", 0);
            }).WaitForFrames(5) 
            .Animate(0.5f, (f) => bg.material.SetFloat("_Value", f), Co.Ease.Linear)
            .Animate(0.3f, f => logo.transform.SetScaleXYZ(1 - f), Co.Ease.In)
            .Then(() =>
            {
                isTransitioning = false;
                Destroy(gameObject);
            });
        
    }
}
