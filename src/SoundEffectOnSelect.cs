/*
 * Plays the assigned clip through SFX whenever this Selectable becomes selected.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Mivoza;

[RequireComponent(typeof(Selectable))]
public class SoundEffectOnSelect : MonoBehaviour, ISelectHandler
{
    public AudioClip soundEffect;

    public void OnSelect(BaseEventData eventData)
    {
        SFX.PlayClip(soundEffect, false);
    }
}
