/*
 * Shows the D, U, C, K letter collection on screen. Awake publishes the static instance. Start
 * hides every letter image and the all-collected text, and shows the letter background only from
 * game level 3. CollectLetter pops in one letter, and when all four are visible it runs a
 * celebration that shows the all-collected text, bounces the letters and fades them out again.
 */
using System.Collections.Generic;
using System.Linq;
using Sirenix.Utilities;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Mivoza;

public class FlyingProUI : MonoBehaviour
{
    public TextMeshProUGUI lettersBackground;
    public GameObject letterD;
    public GameObject letterU;
    public GameObject letterC;
    public GameObject letterK;

    public TextMeshProUGUI allLettersCollectedText;
    public TextMeshProUGUI allLettersCollectedTextBack;

    public Sprite D;
    public Sprite U;
    public Sprite C;
    public Sprite K;

    public static FlyingProUI instance;
    /// <summary>
    /// Rebuilt on every access; CollectLetter indexes it by the letter's integer value, so this
    /// order must match that value.
    /// </summary>
    List<GameObject> letters => new List<GameObject>() { letterD, letterU, letterC, letterK };

    void Awake()
    {
        instance = this;
    }
    
    void Start()
    {
        allLettersCollectedText.alpha = 0;
        allLettersCollectedTextBack.alpha = 0;
        letters.ForEach(letter => letter.GetComponentsInChildren<Image>().ForEach(l => l.color = Color.clear));
        lettersBackground.enabled = TrainingGame.instance.gameLevel >= 3;
    }

    public void CollectLetter(TrainingGame.DUCKLetter letter)
    {
        GameObject newLetter = letters[(int) letter];
        
        // The chain continues past the first animation only if every letter's first image is
        // nearly opaque (alpha above 0.9); otherwise the new letter just stays visible.
        Co.Animate(0.2f, (f) =>
        {
            // Doubling f makes the letter fully white halfway through the 0.2 second animation.
            newLetter.GetComponentsInChildren<Image>().ForEach(l => l.color = (f*2).Lerp(Color.clear, Color.white));
            // Scale goes from 1 to 1.2 at the midpoint and back to 1.
            newLetter.transform.SetScaleXYZ(1 + Mathf.Sin(f * Mathf.PI) * 0.2f);
        }).If(() => letters.All(l => l.GetComponentInChildren<Image>().color.a > 0.9f))  .Then(ShowAllLettersCollectedText).Animate(2, (f) =>
        {
            // Three bounces over 2 seconds, each peaking at scale 1.2.
            letters.ForEach(l => l.transform.SetScaleXYZ(1 + (Mathf.Abs(Mathf.Sin(f * Mathf.PI * 3)) * 0.2f)));
        }).Animate(0.2f, (f) =>
        {
            // Fading every letter to clear hides them all again, ready for the next collection
            // run.
            letters.ForEach(a => a.GetComponentsInChildren<Image>().ForEach(l => l.color = f.Lerp(Color.white, Color.clear)));
        }, Co.Ease.Out);
    }

    private void ShowAllLettersCollectedText()
    {
        // Both texts are reset first, so a repeated call always starts from hidden, zero scale and
        // upright.
        allLettersCollectedText.alpha = 0;
        allLettersCollectedText.transform.SetScaleXYZ(0);
        allLettersCollectedText.transform.rotation = Quaternion.identity;
        
        allLettersCollectedTextBack.alpha = 0;
        allLettersCollectedTextBack.transform.SetScaleXYZ(0);
        allLettersCollectedTextBack.transform.rotation = Quaternion.identity;
        
        // Over 0.2 seconds the texts fade in and grow from 0 to full size while turning from 10
        // degrees to upright, then hold for 2 seconds and fade out.
        Co.Animate(0.2f, f =>
        {
            allLettersCollectedText.alpha = f;
            allLettersCollectedText.transform.SetScaleXYZ(f);
            allLettersCollectedText.transform.rotation = Quaternion.Euler(f.Lerp(Vector3.forward * 10, Vector3.zero));
            
            allLettersCollectedTextBack.alpha = f;
            allLettersCollectedTextBack.transform.SetScaleXYZ(f);
            allLettersCollectedTextBack.transform.rotation = Quaternion.Euler(f.Lerp(Vector3.forward * 10, Vector3.zero));
        }, Co.Ease.In).Wait(2).Animate(0.2f, f =>
        {
            allLettersCollectedText.alpha = 1 - f;
            allLettersCollectedTextBack.alpha = 1 - f;
        }, Co.Ease.Out);
    }
}
