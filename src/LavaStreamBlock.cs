/*
 * Blocks the path with a lava stream until the stream is cleared, which is recorded in
 * SaveData.profile.hasSolidifiedLavaStream. While the stream is active, Update advances the
 * material's _FlowTime every frame, and a trigger shows an overhead icon over the player. Pressing
 * Select inside the trigger plays the solidify cutscene if the inventory holds SpecialItem(4);
 * otherwise the player duck plays a think animation. The cutscene sets the save flag and swaps in
 * a cutscene duck and a fixed camera. It then animates the shader properties to their solidified
 * values with splash and steam effects, restores the camera and the player renderers, and shows an
 * achievement popup after the transition.
 */
using Sirenix.Utilities;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Serialization;
using Mivoza;

public class LavaStreamBlock : MonoBehaviour
{
    public MeshRenderer lavaStreamMeshRenderer;
    
    public NavMeshObstacle block;
    public Collider trigger;
    
    public Avatar cutsceneDuckAvatar;
    public Vector3 cutsceneCameraPosition;
    public Vector3 cutsceneCameraRotationEuler;
    public GameObject waterSplash;
    public GameObject waterFoam01;
    public GameObject waterFoam02;
    public AudioClip splashSound;
    public AudioClip steamSound;

    /// <summary>
    /// These names must match the lava shader's property names exactly as written, or the reads and
    /// writes below reach no property.
    /// </summary>
    private const string offset2PropertyName = "_Offest2";
    private const string colourContrastPropertyName = "_Solidified_ColourContrast";
    /// <summary>
    /// These are the target values for the solidified look. Awake applies them at once when the
    /// clear is already saved, and the cutscene lerps to them over its Animate(2) step.
    /// </summary>
    private const float solidifiedLavaOffset2 = 10;
    private const float solidifiedLavaColourContrast = -0.2f;
    
    private Material lavaStreamMaterial;
    /// <summary>
    /// The flag is read from the save profile on every access. Setting it in the cutscene therefore
    /// stops Update from advancing _FlowTime on the next frame.
    /// </summary>
    private bool clearedObstacle => SaveData.profile.hasSolidifiedLavaStream;
    
    private bool insideTrigger;
    
    
    private void Awake()
    {
        // Renderer.material returns a per-renderer material instance, so all property writes here
        // change only this stream and not the shared asset.
        lavaStreamMaterial = lavaStreamMeshRenderer.material;
        
        // Once the stream is cleared, the nav obstacle and the trigger are disabled, so the stream
        // no longer blocks pathing or shows the prompt.
        block.gameObject.SetActive(!clearedObstacle);
        trigger.gameObject.SetActive(!clearedObstacle);
        
        insideTrigger = false;
        
        cutsceneDuckAvatar.gameObject.SetActive(false);
        
        CollisionHelper.OnTriggerEnter(trigger.gameObject, other =>
        {
            if (other.gameObject.CompareTag("Player"))
            {
                insideTrigger = true;

                // The close condition reads insideTrigger each time it is checked, so the exit
                // handler below closes the icon. The third argument shows the question mark only
                // while the required item is missing.
                GraphicsCache.GetBlockedObjectiveIcon(8, sprite =>
                {
                    OverworldHUD.instance.ShowOverheadIcon(
                        sprite,
                        () => !insideTrigger,
                        !Inventory.ContainsItem(new SpecialItem(4)) // reverse bool
                    );
                });
            }
        });
        
        CollisionHelper.OnTriggerExit(trigger.gameObject, other =>
        {
            if (other.gameObject.CompareTag("Player"))
            {
                insideTrigger = false;
            }
        });

        if (clearedObstacle)
        {
            lavaStreamMaterial.SetFloat(offset2PropertyName, solidifiedLavaOffset2);
            lavaStreamMaterial.SetFloat(colourContrastPropertyName, solidifiedLavaColourContrast);
        }
    }

    private void Update()
    {
        // _FlowTime grows by deltaTime, so the flow runs at real-time speed whatever the frame
        // rate. For example, at 60 fps it rises by about 0.0167 per frame.
        if (!clearedObstacle)
        {
            var flowTime = lavaStreamMaterial.GetFloat("_FlowTime");
            lavaStreamMaterial.SetFloat("_FlowTime", flowTime + Time.deltaTime);
        }

        if (insideTrigger == false)
        {
            return;
        } 
        
        if (GameInputManager.GetKeyDown(GameInputManager.Control.Select))
        {
            if (Inventory.ContainsItem(new SpecialItem(4)))
            {
                Transition.targetScene = Game.sceneName;
                Transition.ToAction(PlayLavaSolidifyCutscene, Transition.Type.curtains);
            }
            else
            {
                // Without the item, nothing starts; the player's duck only plays a think animation
                // facing southwest.
                Overworld.OverworldDuckMovement.instance.duckAnimation.Think(DuckAnimation.Direction.SouthWest);
            }
        }
    }

    /// <summary>
    /// Starts the cutscene directly, without the item check and without the targetScene assignment
    /// that Update performs.
    /// </summary>
    public void TestCutscene()
    {
        Transition.ToAction(PlayLavaSolidifyCutscene, Transition.Type.curtains);
    }
    
    private void PlayLavaSolidifyCutscene()
    {
        // Player movement is stopped and the player's renderers are hidden so the cutscene duck
        // stands in for the player. The same avatar reference is used in the closing action to
        // show the renderers again.
        Overworld.OverworldDuckMovement.instance.ToggleMovement(false);

        var avatar = Overworld.OverworldDuckMovement.instance.GetComponentInChildren<Avatar>();
        avatar.allRenderers.ForEach(renderer => renderer.enabled = false);

        OverworldHUD.instance.Hide();
        
        // Clearing insideTrigger and disabling the trigger closes the overhead icon and keeps
        // another Select press from starting the cutscene again.
        insideTrigger = false;
        block.gameObject.SetActive(false);
        trigger.gameObject.SetActive(false);

        SaveData.profile.hasSolidifiedLavaStream = true;
        
        cutsceneDuckAvatar.SetAppearance(Avatar.mainDuckAvatar.appearance);
        cutsceneDuckAvatar.gameObject.SetActive(true);
        
        CameraFinder.main.GetComponent<WorldCamera>().enabled = false;
        // The camera pose is captured before it is moved so the closing action can put it back.
        // WorldCamera stays disabled while the pose is set by hand and is re-enabled in that same
        // action.
        var previousCameraPosition = CameraFinder.main.transform.position;
        var previousCameraRotation = CameraFinder.main.transform.rotation;
        CameraFinder.main.transform.position = cutsceneCameraPosition;
        CameraFinder.main.transform.rotation = Quaternion.Euler(cutsceneCameraRotationEuler);
        
        // Because the save flag is now set, Update no longer touches _FlowTime, so this Animate is
        // its only writer. It adds 4 over its run with easing out, for example from 12 to 16.
        var flowTimeStartValue = lavaStreamMaterial.GetFloat("_FlowTime");
        Co.Animate(4, f =>
        {
            lavaStreamMaterial.SetFloat("_FlowTime", flowTimeStartValue + 4 * f);
        }, Co.Ease.Out);
        
        // The start values are read before the chain begins, so the lerp runs from whatever the
        // material holds to the solidified targets. For example, an offset starting at 0 is at 5
        // halfway through the lerp.
        var offset2StartValue = lavaStreamMaterial.GetFloat(offset2PropertyName);
        var colourContrastStartValue = lavaStreamMaterial.GetFloat(colourContrastPropertyName);
        // The steps in order are: the throw animation, the splash and splash sound, then the steam
        // sound with foam Rate set to 60, then the two-second solidify lerp. After that come the
        // happy reaction, foam Rate reset to 0, and the closing transition. The Wait arguments
        // between the steps are 1, 0.12, 0.5, 0.6 and 1.
        Co.Wait(1).Then(() =>
        {
            cutsceneDuckAvatar.duckAnimation.animator.CrossFadeInFixedTime("ThrowWater", 0.1f);
        }).Wait(0.12f).Then(() =>
        {
            waterSplash.SetActive(true);
            SFX.PlayClip(splashSound);
        }).Wait(0.5f).Then(() =>
        {
            SFX.PlayClip(steamSound);

            waterFoam01.GetComponent<UnityEngine.VFX.VisualEffect>().SetFloat("Rate", 60);
            waterFoam02.GetComponent<UnityEngine.VFX.VisualEffect>().SetFloat("Rate", 60);
        }).Wait(0.6f).Animate(2, f =>
        {
            lavaStreamMaterial.SetFloat(offset2PropertyName, f.Lerp(offset2StartValue, solidifiedLavaOffset2));
            lavaStreamMaterial.SetFloat(colourContrastPropertyName, f.Lerp(colourContrastStartValue, solidifiedLavaColourContrast));

        }, Co.Ease.Linear).Then(() =>
        {
            cutsceneDuckAvatar.Happy(solidifiedLavaOffset2);
            cutsceneDuckAvatar.duckAnimation.ExpressionHappy(DuckAnimation.Direction.SouthWest, () => { });
        }).Then(() =>
        {
            waterFoam01.GetComponent<UnityEngine.VFX.VisualEffect>().SetFloat("Rate", 0);
            waterFoam02.GetComponent<UnityEngine.VFX.VisualEffect>().SetFloat("Rate", 0);
        }).Wait(1f).Then(() =>
        {
            Transition.ToAction(() =>
            {
                cutsceneDuckAvatar.gameObject.SetActive(false);
                waterSplash.SetActive(false);
                CameraFinder.main.transform.position = previousCameraPosition;
                CameraFinder.main.transform.rotation = previousCameraRotation;
                CameraFinder.main.GetComponent<WorldCamera>().enabled = true;

                avatar.allRenderers.ForEach(renderer => renderer.enabled = true);
            });
        }).WaitUntil(() => Transition.transitioning).WaitUntil(() => !Transition.transitioning).Then(() =>
        {
            // The two WaitUntil calls wait first for Transition.transitioning to become true and
            // then for it to become false again. The popup therefore appears only after the
            // closing transition has run.
            UI.OverworldAchievementPopup.ShowForAchievement(UI.OverworldAchievementPopup.OverworldAchievement.VolcanoTownLavaSolidified);
        });
    }
}
