/*
 * Extends the UI Button with selection feedback. Update polls the selection state, fires onSelect
 * or onDeselect and the select sound once per change, and applies the highlighter chosen by
 * highlighterType. Clicks add a rumble and, outside the editor, a click sound. Optional effects
 * pulse or smoothly scale the button and sweep a shine texture.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System;
using JetBrains.Annotations;
using Mivoza;
using static Mivoza.Co;
using static Mivoza.ExtensionMethods;
using static Mivoza.CollisionHelper;
using static Mivoza.SFX;

public class ButtonMivoza : Button
{
    /// <summary>
    /// RoundedRectangle and Rectangle spawn a child highlighter prefab, while the other three
    /// change this button's own image.
    /// </summary>
    public enum HighlighterType {RoundedRectangle, Rectangle, OutlineMaterial, SpriteSwap, Opacity}
    public HighlighterType highlighterType;
    public bool useHighlighter = true;
    public Vector2 highlighterPositionOffset;
    public Vector2 highlighterSizeOffset;
    public float highlighterPixelsPerUnitMultiplier = 4f;
    GameObject highlighter;
    public bool autoSelect;
    public bool fancyButtonEffects;
    public bool scaleWhenSelected;
    public float minScale = 1f;
    public float maxScale = 1.1f;
    public float opacityUnselected = 0.75f;
    public float opacitySelected = 1f;
    public bool clickOnSelect;
    public bool selectSoundEffect;
    public bool clickSoundEffect;
    public Image shineImage;
    public Sprite highlightedSprite; 
    Sprite originalSprite;
    public Action onSelect, onDeselect;
    public Action onPointerEnter, onPointerExit;

    public override void OnPointerEnter(PointerEventData eventData)
    {
        base.OnPointerEnter(eventData);
        
        onPointerEnter?.Invoke();
    }

    public override void OnPointerExit(PointerEventData eventData)
    {
        base.OnPointerExit(eventData);
        
        onPointerExit?.Invoke();
    }

    /// <summary>
    /// This is the last selection state Update saw, so the select and deselect work runs once per
    /// change.
    /// </summary>
    bool selected;

    /// <summary>
    /// The field is static, so a click on any button suppresses the select sound on every button
    /// for the next 0.1 s.
    /// </summary>
    static float timeLastClicked;
    
    protected override void Awake()
    {
        base.Awake();

        onClick.AddListener(RumbleManager.QuietBuzz);

        if (Application.isEditor) return;
        
        // The click-sound listener is added only after GlobalSFX reports all loaded. It also
        // stamps timeLastClicked for the select-sound check in Update.
        if(clickSoundEffect) Co.WaitUntil(() => GlobalSFX.allLoaded).Then(
            () => onClick.AddListener(() =>
        {
            PlayClip(GlobalSFX.selectSuccess);
            
            timeLastClicked = Time.realtimeSinceStartup;
        }));

        enabled = true;
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        
        if(autoSelect) Select();
        if (useHighlighter)
        {
            // Gives this button its own copy of the material, so toggling _ShowBorder does not
            // change other images that share it.
            if(highlighterType == HighlighterType.OutlineMaterial) image.material = new Material(image.material); 
            
            // Skips recapturing while the highlighted sprite is showing, so re-enabling a selected
            // button keeps the real original sprite to restore.
            if(highlighterType == HighlighterType.SpriteSwap && (originalSprite == null || image.sprite != highlightedSprite)) originalSprite = image.sprite;
        }
    }

    public void SetSprite(Sprite sprite) => originalSprite = sprite; 

    public void SelectWithoutSound()
    {
        // Muting at once lets Select run silently. Loud's one-frame delay keeps the flags off
        // until Update has handled the new selection.
        Quiet(false);
        Select();
        Loud();
    }

    public void Quiet(bool wait = true)
    {
        if (!wait)
        {
            selectSoundEffect = false; clickSoundEffect = false; return;
        }
        
        Co.WaitOneFrame().Then(() => selectSoundEffect = clickSoundEffect = false);
    }

    public void Loud(bool wait = true)
    {
        if (!wait)
        {
            selectSoundEffect = true; clickSoundEffect = true; return;
        }
        
        Co.WaitOneFrame().Then(() => selectSoundEffect = clickSoundEffect = true);
    }

    float scaleVelocity;
    void Update()
    {
        if (Application.isPlaying) 
        {
            if(fancyButtonEffects)
            {
                // Without selection scaling, the scale pulses between 0.975 and 1.025 following
                // sin(5t).
                if(!scaleWhenSelected) transform.SetScaleXYZ(1 + Mathf.Sin(Time.time * 5f) * 0.025f);
            
                // val repeats every 6 s, and Lerp turns it into a -1 to 1 offset that sweeps the
                // shine wipe texture.
                var val = Time.time % 6f;
                shineImage.materialForRendering.SetTextureOffset("_ShineWipeTex", Vector2.right * val.Lerp(-1, 1));
            }
            if(scaleWhenSelected)
            {
                var target = EventSystem.current.currentSelectedGameObject == gameObject ? maxScale : minScale;
                
                // SmoothDamp with 0.05 s smoothing uses unscaled time when timeScale is below 0.1,
                // so the scaling still animates while time is stopped. It stops within 0.0001 of
                // the target.
                if(Mathf.Abs(transform.localScale.x - target) > 0.0001f) transform.SetScaleXYZ(Mathf.SmoothDamp(transform.localScale.x, target, ref scaleVelocity, 0.05f, 999f, Time.timeScale < 0.1f ? Time.unscaledDeltaTime : Time.deltaTime));
            }
        }


        if (currentSelectionState == SelectionState.Selected)
        {
            if (Application.isPlaying && !selected)
            {
                selected = true;
                
                onSelect?.Invoke();
                
                if(clickOnSelect) onClick.Invoke();

                // There is no select sound in the first 0.5 s after a level loads, so a button
                // selected on load stays silent, unless time is almost stopped.
                bool playSelectSound = selectSoundEffect && (Time.timeScale < 0.1f || Time.timeSinceLevelLoad > 0.5f);
                // A click sound from any button in the last 0.1 s of real time also cancels it.
                if (Time.realtimeSinceStartup < timeLastClicked + 0.1f && clickSoundEffect) playSelectSound = false;
                
                if(playSelectSound) PlayClip(GlobalSFX.select);
            }
            if(!useHighlighter) return; 
            
            if (highlighterType == HighlighterType.OutlineMaterial)
            {
                image.material.SetInt("_ShowBorder", 1);
            }
            else if (highlighterType == HighlighterType.SpriteSwap)
            {
                if(Application.isPlaying) image.sprite = highlightedSprite; 
            }
            else if (highlighterType == HighlighterType.Opacity)
            {
                image.SetAlpha(opacitySelected);
            }
            else if (!highlighter)
            {
                // The prefab name is built from the enum, e.g. "Highlighter Rectangle". It is
                // created once per selection and sized to the button plus highlighterSizeOffset.
                highlighter = ResourcesCache.Instantiate("Highlighter " + highlighterType.ToString());
                highlighter.transform.SetParent(transform, false);
                highlighter.GetComponent<RectTransform>().sizeDelta = GetComponent<RectTransform>().sizeDelta + highlighterSizeOffset;
                highlighter.GetComponent<RectTransform>().localPosition = highlighterPositionOffset;
                highlighter.GetComponent<Image>().pixelsPerUnitMultiplier = highlighterPixelsPerUnitMultiplier;
            }
        }
        else
        {
            if (Application.isPlaying && selected)
            {
                selected = false;
                
                onDeselect?.Invoke();
            }
            if(!useHighlighter) return; 
            
            if (highlighterType == HighlighterType.OutlineMaterial)
            {
                image.material.SetInt("_ShowBorder", 0);
            }
            else if (highlighterType == HighlighterType.SpriteSwap)
            {
                if(Application.isPlaying) image.sprite = originalSprite; 
            }
            else if (highlighterType == HighlighterType.Opacity)
            {
                image.SetAlpha(opacityUnselected);
            }
            else
            {
                // Destroyed on deselection, so the next selection instantiates a new one.
                if(highlighter) Destroy(highlighter);
            }
        }

    }
}
