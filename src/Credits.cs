/*
 * Plays the credits as a sequence of CanvasGroup pages. After 2 s the music starts and the first
 * page fades in over 3 s and holds for 5.5 s. NextPage then calls itself, crossfading pages, each
 * held for its own showTime. After the last page, the page and the music fade out over 5 s, then
 * FireDuckRoundup is triggered and the scene changes.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using Mivoza;
using static Mivoza.Co;

public class Credits : MonoBehaviour
{
    [Serializable] public class Page
    {
        public CanvasGroup canvasGroup;
        public float showTime;
    }
    public Page[] pages;
    int pageId;
    public AudioClip music;
    AudioSource musicSource;
    void Start()
    {
        Wait(2).Then(() => {
            musicSource = SFX.PlayClip(music);
            musicSource.volume = SaveData.settings.musicVolume;
        })
        .Animate(3, f => {
            pages[0].canvasGroup.alpha = f;
        }, Ease.In)
        .Wait(5.5f)
        .Then(NextPage);
    }
    void NextPage()
    {
        if(pageId == pages.Length-1)
        {
            // The fade starts from whatever volume the music currently has.
            float startVolume = musicSource.volume;
            Animate(5, f => {
                pages[pageId].canvasGroup.alpha = 1-f;
                musicSource.volume = f.Lerp(startVolume, 0);
            }, Ease.Linear).Then(() => {
                print("changing scene");
                FireDuckRoundup.Trigger();
                Transition.ToScene("Volcano Centre");
            });
            return;
        }
        // The next page's showTime is read before pageId advances.
        var showTime = pages[pageId+1].showTime;
        print(showTime);
        Animate(0.5f, f => {
            pages[pageId].canvasGroup.alpha = 1-f;
        }, Ease.Linear).Wait(0.5f).Then(() => {
            // pageId advances between the two fades, so the first fade-out targets the old page
            // and the fade-in targets the new one.
            pageId++;
        }).Animate(0.5f, f => {
            pages[pageId].canvasGroup.alpha = f;
        }, Ease.Linear).Wait(showTime)
        .Then(NextPage);
    }
}
