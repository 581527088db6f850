/*
 * Controls the volcano entrance in the current overworld area. Before the area's tournament
 * qualifiers are beaten, the tournament building and a nav-mesh obstacle block the way; after that
 * the cave shows instead. The first time the cave is open, a profile flag is set and a cutscene
 * plays: player control, HUD and main duck are switched off, and the public methods grouped as
 * animation events drive camera shakes, duck reactions, the fire duck's entrance, dialogue with a
 * flapping beak and a curtain transition that restores everything.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Overworld;
using Mivoza;

public class VolcanoDoorBlock : MonoBehaviour
{
    public GameObject tournamentBuilding, volcanoCave;
    
    [Space(2)]
    [Header("Cutscene")]
    public GameObject animationContainer;
    public DuckAnimation fireDuckAnimation;
    public Image fade;
    public TextMeshProUGUI fireDuckText;
    public DuckAnimation shivers, misty, flutter;
    public Color dialogueHighlightColour;
    public List<VoiceClip> fireDuckVoiceClips;
    public Texture2D[] activeMouthSprites;
    public SkinnedMeshRenderer headRenderer;
    /// <summary>
    /// Indexed by the line number FireDuckDialogue receives, in step with fireDuckVoiceClips.
    /// </summary>
    private string[] fireDuckDialogueLines = {"Finally... a *worthy challenger...*", "Come to my *Castle...* if you dare..."};
    string mouthRendererPropertyName = "_Beak";
    float timeSinceLastMouthSpriteSwap;
    float timeBetweenMouthSpriteSwaps;
    int activeMouthSpriteIndex;
    bool _isAnimatingMouth;
    /// <summary>
    /// Setting it either way restarts the beak cycle: it resets the timer, applies the last mouth
    /// texture and sets the swap interval from the dialogue text style, 0.3 s for slow text and
    /// 0.15 s otherwise, so turning it off leaves the last sprite showing.
    /// </summary>
    bool isAnimatingMouth
    {
        get => _isAnimatingMouth;
        set
        {
            _isAnimatingMouth = value;
            timeSinceLastMouthSpriteSwap = 0;
            activeMouthSpriteIndex = activeMouthSprites.Length - 1;
            headRenderer.material.SetTexture(mouthRendererPropertyName, activeMouthSprites[activeMouthSpriteIndex]);
            timeBetweenMouthSpriteSwaps = Dialogue.textStyle == Dialogue.TextStyle.Slow ? 0.3f : 0.15f;
        }
    }
    bool bobbing;
    public GameObject mainCamera;

    // Start is called before the first frame update
    void Start()
    {
        // One check drives all three objects: once the qualifiers are beaten there is no obstacle
        // and no building, and the cave is visible.
        bool tournamentBeaten = SaveData.GetCurrentOverworldArea().beatenTournamentQualifiers;
        GetComponent<UnityEngine.AI.NavMeshObstacle>().enabled = !tournamentBeaten;
        tournamentBuilding.SetActive(!tournamentBeaten);
        volcanoCave.SetActive(tournamentBeaten);
        // The flag is set before the cutscene starts, so a later Start will not replay it even if
        // the cutscene never finishes.
        if(tournamentBeaten && !SaveData.profile.hasUnlockedVolcanoCentre)
        {
            SaveData.profile.hasUnlockedVolcanoCentre = true;
            PlayFireDuckCutscene();
            return;
        }
        animationContainer.Deactivate();
    }

    private void Update() 
    {
        if(bobbing)
        {
            // The sine of three times the level time is remapped from -1..1 to 1..2, so the height
            // cycles between 1 and 2 about every 2.1 s, which is 2π/3.
            float newVerticalPos = Mathf.Sin(Time.timeSinceLevelLoad * 3).Remap(-1, 1, 1, 2);
            fireDuckAnimation.transform.parent.localPosition = fireDuckAnimation.transform.localPosition.WithY(newVerticalPos);
        }
        if (isAnimatingMouth)
        {
            // The timer is checked before it is advanced, and the index wraps with modulo; with 3
            // sprites it starts at 2 and then goes 0, 1, 2.
            if (timeSinceLastMouthSpriteSwap > timeBetweenMouthSpriteSwaps)
            {
                activeMouthSpriteIndex = (activeMouthSpriteIndex + 1) % activeMouthSprites.Length;
                headRenderer.material.SetTexture(mouthRendererPropertyName, activeMouthSprites[activeMouthSpriteIndex]);
                timeSinceLastMouthSpriteSwap = 0f;
            }
            else
                timeSinceLastMouthSpriteSwap += Time.deltaTime;
        }
    }

    void PlayFireDuckCutscene()
    {
        OverworldDuckMovement.instance.ToggleMovement(false, true);
        OverworldHUD.instance.Hide();
        OverworldMainDuck.instance.gameObject.Deactivate();
        OverworldNpcManager.instance.dialogueInProgress = true;
        // Ramps the value passed to Music.Dip from 1 to 0 over 0.5 s; ChangeMusic later ramps it
        // from 0 to 0.5, and CutsceneEnd brings it back to 0.
        Co.Animate(0.5f, f => Music.Dip(f.Lerp(1, 0)), Co.Ease.Linear);
        // CutsceneEnd sets the same target again right before its own transition.
        Transition.targetScene = Game.sceneName;
        Co.Wait(1).Then(() => animationContainer.Activate());
        SaveData.GetCurrentOverworldArea().beatenTournamentChampion = true;
    }

    #region Animation Events

    /// <summary>
    /// Refreshes the cached camera before shaking, then plays the suspicious and then the shocked
    /// expression on shivers in sequence.
    /// </summary>
    public void SmallCaneraShake()
    {
        CameraFinder.UpdateMainCamera();
        Debug.Log(CameraFinder.main.gameObject.name);
        CameraShaker.ShakeSmall().SetDuration(2).SetPower(0.2f);
        RumbleManager.Custom(RumbleManager.regularVolume, 8);
        shivers.ExpressionSuspicious(DuckAnimation.Direction.SouthEast, () => {
            shivers.ExpressionShocked(DuckAnimation.Direction.SouthEast, () => {});
        });
    }

    public void MistyActive()
    {
        Co.Wait(0.5f).Then(() => {
            misty.ExpressionShocked(DuckAnimation.Direction.SouthWest , () => {
                misty.Idle(DuckAnimation.Direction.SouthWest, DuckAnimation.IdleType.LookAround);
            });
        });
    }

    public void FlutterActive()
    {
        flutter.ExpressionSuspicious(DuckAnimation.Direction.SouthWest, () => {
            flutter.Idle(DuckAnimation.Direction.NorthWest, DuckAnimation.IdleType.LookAround);
        });
    }

    public void LargeCameraShake()
    {
        CameraFinder.UpdateMainCamera();
        Debug.Log(CameraFinder.main.gameObject.name);
        CameraShaker.ShakeLarge().SetDuration(1.5f);
        RumbleManager.Loud();
    }

    /// <summary>
    /// Puts the camera exactly at its parent's origin with no rotation, whatever the shakes left
    /// behind.
    /// </summary>
    public void Explosion()
    {
        CameraFinder.main.transform.localPosition = Vector3.zero;
        CameraFinder.main.transform.localRotation = Quaternion.Euler(Vector3.zero);
    }

    public void ExplosionDone(){}

    public void ChangeMusic()
    {
        Music.instance.ChangeTrackForCurrentScene("Volcano Interior");
        // After 0.5 s, ramps the value passed to Music.Dip from 0 to 0.5 over 0.5 s.
        Co.Wait(0.5f).Animate(0.5f, f => Music.Dip(f.Lerp(0, 0.5f)));
    }
    

    /// <summary>
    /// Bobbing starts one frame later. The title card waits 4.7 s, fades in over 0.3 s with the
    /// text at half alpha and growing to scale 1.2, takes 0.2 s to reach full text alpha while the
    /// scale returns to 1, holds 0.8 s, and fades both out over 0.3 s, about 6.3 s in all.
    /// </summary>
    public void FireDuckEmerges()
    {
        Co.WaitForFrames(1).Then(() => bobbing = true);
        fade.color = fade.color.WithAlpha(0);
        fireDuckText.color = fireDuckText.color.WithAlpha(0);
        Co.Wait(4.7f).Animate(0.3f, f => {
            fade.color = fade.color.WithAlpha(f);
            fireDuckText.color = fireDuckText.color.WithAlpha(f/2);
            fireDuckText.transform.SetScaleXY(1 + f * 0.2f);
        }, Co.Ease.In).Animate(0.2f, f => {
            fireDuckText.color = fireDuckText.color.WithAlpha(0.5f + f/2);
            fireDuckText.transform.SetScaleXY(1.2f - f * 0.2f);
        }, Co.Ease.Out).Wait(0.8f).Animate(0.3f, f => {
            fade.color = fade.color.WithAlpha(1-f);
            fireDuckText.color = fireDuckText.color.WithAlpha(1-f);
        });
    }

    /// <summary>
    /// line must be a valid index into both fireDuckVoiceClips and the two dialogue lines. The beak
    /// flaps for 1.5 s, and the text stays up 1.5 s more before the dialogue closes.
    /// </summary>
    public void FireDuckDialogue(int line)
    {
        fireDuckVoiceClips[line].Play();
        Dialogue.SetName("Fire Duck");
        Dialogue.speakerHighlightColour = dialogueHighlightColour;
        Dialogue.ShowSimple(fireDuckDialogueLines[line]);
        isAnimatingMouth = true;
        Co.Wait(1.5f).Then(() => isAnimatingMouth = false)
            .Wait(1.5f).Then(Dialogue.EndImmediately);
    }

    public void FireDuckRetreat(){}

    /// <summary>
    /// The music dip falls from 0.5 to 0 over 2 s before the track switches back. The curtain
    /// transition's action turns back on the player, HUD, movement and dialogue flag that
    /// PlayFireDuckCutscene switched off, hides the cutscene objects and activates mainCamera.
    /// </summary>
    public void CutsceneEnd()
    {
        Co.Animate(2, f => Music.Dip(f.Lerp(0.5f, 0)), Co.Ease.Linear).Then(() => Music.instance.ChangeTrackForCurrentScene("Volcano Town"));
        Transition.targetScene = Game.sceneName;
        Transition.ToAction(() => {
            OverworldMainDuck.instance.gameObject.Activate();
            OverworldHUD.instance.StopHiding();
            OverworldDuckMovement.instance.ToggleMovement(true, true);
            OverworldNpcManager.instance.dialogueInProgress = false;
            animationContainer.Deactivate();
            mainCamera.Activate();
        }, Transition.Type.curtains);
    }
    #endregion
}
