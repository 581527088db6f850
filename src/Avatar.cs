/*
 * Drives the look of a billboarded duck built from four direction groups of part renderers (front,
 * back, forwards, backwards), plus optional front and back silhouettes. SetAppearance writes an
 * appearance's colours and many textures into per-renderer material properties, most of them
 * through GraphicsCache callbacks, and works out hat versus hair and the costume wing masks.
 * Expressions swap beak and eye textures on the front head and then schedule a return to the
 * resting face. Update runs a random blink timer that pauses while an expression is held, and it
 * keeps the highlight clones in step. LateUpdate places the shadow and turns each group toward the
 * camera, and the water settings feed shader properties on the 24 direction renderers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Mivoza;
using Random = UnityEngine.Random;

/// <summary>
/// ExecuteInEditMode makes the Unity callbacks run in the editor too. Awake, Start and LateUpdate
/// return early there, while Update does not check Application.isPlaying.
/// </summary>
[ExecuteInEditMode]
public class Avatar : MonoBehaviour
{
    /// <summary>
    /// Set to false in Awake whenever the game is not playing.
    /// </summary>
    public bool updateInEditMode;
    /// <summary>
    /// When true, Awake registers this avatar as mainDuckAvatar and takes its appearance from the
    /// saved profile, replacing whatever appearance was set in the inspector.
    /// </summary>
    public bool isMainDuck;
    /// <summary>
    /// Checked in LateUpdate; when true the containers keep their current orientation instead of
    /// being turned toward the camera.
    /// </summary>
    public bool turnOffBillboarding;
    /// <summary>
    /// Makes SetTufts clear the front torso, front back-wing and eyes and show wingSprite on the
    /// front wing. It also stops SetAppearance from loading the appearance's eye texture onto the
    /// front head.
    /// </summary>
    public bool hideBody;
    
    /// <summary>
    /// Texture used for the front wing when hideBody is set.
    /// </summary>
    public Sprite wingSprite;
    
    /// <summary>
    /// The last appearance given to SetAppearance; ResetExpression reads its eye textures to
    /// restore the resting face.
    /// </summary>
    public Duck.Appearance appearance;
    
    /// <summary>
    /// Every appearance, tint, highlight and water call writes to these four groups. LateUpdate
    /// hides back whenever front and back are both active.
    /// </summary>
    public RendererGroup front;
    public RendererGroup back;
    /// <summary>
    /// Silhouette groups get only hair, hat, costume and shoe textures, and only while the
    /// silhouette property is true.
    /// </summary>
    public RendererGroup frontSilhouette;
    public RendererGroup backSilhouette;

    public RendererGroup forwards;
    public RendererGroup backwards;
    
    /// <summary>
    /// Repositioned every LateUpdate relative to the camera; it may be left unassigned.
    /// </summary>
    public Transform shadow;
    /// <summary>
    /// Distance each container is pushed toward the camera in LateUpdate; zero leaves the container
    /// positions alone.
    /// </summary>
    public float zBias;
    /// <summary>
    /// Turns on the blink timer in Update and the first ResetExpression one second after Start.
    /// </summary>
    public bool blinkingEnabled = true;
    /// <summary>
    /// While set, ResetExpression shows the sleepy face instead of the resting one and keeps
    /// pullingExpression true.
    /// </summary>
    public bool tired;
    /// <summary>
    /// True while an expression is held; Update then skips blinking so that a blink cannot
    /// overwrite the held eyes.
    /// </summary>
    private bool pullingExpression;
    /// <summary>
    /// The pending delayed reset. ResetExpressionAfterDelay stops it before scheduling a new one,
    /// so only the latest expression's timer fires.
    /// </summary>
    private Co.Routine resetExpressionRoutine;

    /// <summary>
    /// Silhouette textures are also written only when frontSilhouette.container is assigned; see
    /// the silhouette property.
    /// </summary>
    public bool useSilhouette = true;
    /// <summary>
    /// Water line applied in Awake through SetWaterLine.
    /// </summary>
    public float defaultWaterLine = -999f;

    /// <summary>
    /// Extra rotation applied to each container after billboarding.
    /// </summary>
    public float rotationOffset;
    /// <summary>
    /// Values copied to the water shader properties by SetWaterSettings.
    /// </summary>
    public WaterSettings waterSettings;
    
    /// <summary>
    /// Looked up with GetComponent on every access, which includes twice per Update.
    /// </summary>
    public DuckAnimation duckAnimation => GetComponent<DuckAnimation>();
    
    /// <summary>
    /// Seconds left before the next blink attempt. It starts short, so the first check comes about
    /// 0.1 s into play, and is then refilled with 2 to 5 s.
    /// </summary>
    private float timeUntilBlink = 0.1f;
    
    /// <summary>
    /// Reads and writes the _Eye_Offset vector on the front head material only. The getter drops z
    /// and w when converting to Vector2, and the setter writes them as zero.
    /// </summary>
    public Vector2 eyeOffset
    {
        get
        {
            return front.head.material.GetVector("_Eye_Offset");
        }
        set
        {
            front.head.material.SetVector("_Eye_Offset", value);
        }
    }

    /// <summary>
    /// Requested highlight state; Update passes it on to the groups every frame.
    /// </summary>
    private bool highlighting;
    /// <summary>
    /// Cache filled lazily by allRenderers.
    /// </summary>
    private Renderer[] _allRenderers;
    /// <summary>
    /// Shader property ids are resolved once, shared by every avatar and by RendererGroup, so the
    /// material calls avoid string lookups.
    /// </summary>
    private static readonly int bodyColor = Shader.PropertyToID("_Body_Color");
    private static readonly int tattooColor = Shader.PropertyToID("_Tattoo_Color");
    private static readonly int eyeColorTop = Shader.PropertyToID("_Eye_Color_Top");
    private static readonly int eyeColorBottom = Shader.PropertyToID("_Eye_Color_Bottom");
    private static readonly int costumeColor = Shader.PropertyToID("_Costume_Color");
    private static readonly int wingMask = Shader.PropertyToID("_Wing_Mask");
    private static readonly int shoeColor = Shader.PropertyToID("_Shoe_Color");
    private static readonly int hat = Shader.PropertyToID("_Hat");
    private static readonly int hair = Shader.PropertyToID("_Hair");
    private static readonly int hatMask = Shader.PropertyToID("_Hat_Mask");
    private static readonly int hatColor = Shader.PropertyToID("_Hat_Color");
    /// <summary>
    /// eyes and beak are internal, so other types in the assembly can use the same ids.
    /// </summary>
    internal static readonly int eyes = Shader.PropertyToID("_Eyes");
    private static readonly int tattoo = Shader.PropertyToID("_Tattoo");
    private static readonly int costume = Shader.PropertyToID("_Costume");
    private static readonly int costumeMask = Shader.PropertyToID("_Costume_Mask");
    private static readonly int shoe = Shader.PropertyToID("_Shoe");
    private static readonly int shoeMask = Shader.PropertyToID("_Shoe_Mask");
    internal static readonly int beak = Shader.PropertyToID("_Beak");
    private static readonly int waterLine = Shader.PropertyToID("_Water_Line");
    private static readonly int waterFadeDistance = Shader.PropertyToID("_Water_Fade_Distance");
    private static readonly int waterColorTop = Shader.PropertyToID("_Water_Color_Top");
    private static readonly int waterColorBottom = Shader.PropertyToID("_Water_Color_Bottom");
    private static readonly int shoeExtended = Shader.PropertyToID("_Shoe_Extended");
    private static readonly int shoeMaskExtended = Shader.PropertyToID("_Shoe_Mask_Extended");

    /// <summary>
    /// Only stores the flag; highlight clones are created or destroyed on the next Update.
    /// </summary>
    public void SetHighlight(bool active)
    {
        highlighting = active;
    }

    /// <summary>
    /// Costume ids for which CostumeHasShoulder returns false, so SetAppearance gives them no
    /// shoulder wing mask.
    /// </summary>
    private int[] costumesWithoutShoulders = new int[]{7, 8, 9, 10, 14, 17, 18, 20, 21, 23, 24, 25, 26, 27, 30};

    /// <summary>
    /// Serializable, so Unity stores and shows it as part of the Avatar component; the colours
    /// default to the given RGB values.
    /// </summary>
    [Serializable]
    public class WaterSettings
    {
        /// <summary>
        /// World y of the water surface, sent to _Water_Line.
        /// </summary>
        public float surfaceYPosition;
        /// <summary>
        /// Sent to _Water_Fade_Distance.
        /// </summary>
        public float fadeDistance = 1f;
        public UnityEngine.Color topColour = new Color(0.36f, 0.85f, 0.77f);
        public UnityEngine.Color bottomColour = new Color(0.22f, 0.51f, 0.58f);
    }

    /// <summary>
    /// One facing of the duck: a container object and its six part renderers. Each group keeps its
    /// own highlight state and its own list of clones.
    /// </summary>
    [Serializable]
    public class RendererGroup
    {
        public GameObject container;
        public Renderer torso;
        public Renderer wingFront;
        public Renderer wingBack;
        public Renderer head;
        public Renderer footFront;
        public Renderer footBack;

        /// <summary>
        /// This group's current highlight state. SetHighlight ignores calls that do not change it,
        /// so clones are made once for each activation.
        /// </summary>
        private bool highlighting;

        /// <summary>
        /// Builds a new six-element list on every read, in the order torso, wingFront, wingBack,
        /// head, footFront, footBack. Unassigned entries are kept, and that is what notADuck
        /// detects.
        /// </summary>
        public List<Renderer> allRenderers
        {
            get
            {
                return new List<Renderer>
                {
                    torso, wingFront, wingBack, head, footFront, footBack,
                };
            }
        }
        
        /// <summary>
        /// Body colour goes to the torso, the head and both wings, but not to the feet.
        /// </summary>
        public void SetFurColour(Duck.Appearance appearance)
        {
            torso.material.SetColor(bodyColor, appearance.bodyColour);
            head.material.SetColor(bodyColor, appearance.bodyColour);
            wingFront.material.SetColor(bodyColor, appearance.bodyColour);
            wingBack.material.SetColor(bodyColor, appearance.bodyColour);
        }
        
        /// <summary>
        /// The eye gradient is sampled at its two ends: 0 gives the top colour and 1 the bottom.
        /// </summary>
        public void SetEyeColour(Duck.Appearance appearance)
        {
            head.material.SetColor(eyeColorTop, appearance.eyeColour.Evaluate(0));
            head.material.SetColor(eyeColorBottom, appearance.eyeColour.Evaluate(1));
        }

        /// <summary>
        /// Both feet take the same shoe colour.
        /// </summary>
        public void SetShoeColour(Duck.Appearance appearance)
        {
            footFront.material.SetColor(shoeColor, appearance.shoe.colour);
            footBack.material.SetColor(shoeColor, appearance.shoe.colour);
        }
        
        /// <summary>
        /// Depth added to each highlight clone's offset; Awake overwrites it with the avatar's own
        /// highlightZOffset.
        /// </summary>
        public float highlightZOffset = 0.075f;

        /// <summary>
        /// Clones owned by this group; they are destroyed and the list cleared when highlighting
        /// turns off.
        /// </summary>
        private List<Renderer> highlightRenderers = new List<Renderer>();

        /// <summary>
        /// Turning on makes four clones for each assigned renderer, so a complete group gets 24.
        /// Turning off destroys them all. avatar is read only to choose the shader offset property.
        /// </summary>
        public void SetHighlight(bool active, Avatar avatar)
        {
            if (highlighting == active)
            {
                return;
            }
            
            highlighting = active;

            if (highlighting)
            {
                // Missing parts are skipped rather than cloned.
                foreach (var baseRenderer in allRenderers)
                {
                    if(baseRenderer)
                        CreateHighlights(baseRenderer, !avatar.notADuck);
                }
            }
            else
            {
                // Unity delays the actual destruction until the end of the frame, but the list is
                // cleared at once so the next activation starts empty.
                foreach (var hilightRenderer in highlightRenderers)
                {
                    Destroy(hilightRenderer.gameObject);
                }
                highlightRenderers.Clear();
            }
        }

        /// <summary>
        /// Clones the part under the same parent, keeping its local transform, then shifts the
        /// clone's shader offset and tints it fully white, so it shows as a displaced white copy of
        /// the part.
        /// </summary>
        private void CreateHighlight(Renderer baseRenderer, Vector3 offset, bool isDuck)
        {
            var highlightRenderer = Instantiate(baseRenderer.gameObject, baseRenderer.transform.parent, false).GetComponent<Renderer>();

            // In the scene named The Flock the x and y parts are scaled by 1.5, so a 0.03 step
            // becomes 0.045; z is not scaled.
            float highlightFactor = Game.sceneName == "The Flock" ? 1.5f : 1;

            offset.x *= highlightFactor;
            offset.y *= highlightFactor;

            // isDuck picks the property that carries the shift: _Offset for ducks,
            // _Highlight_Offset otherwise.
            var highlightOffsetProperty = isDuck ? "_Offset" : "_Highlight_Offset";
            
            // The shift is added to the clone's existing value, and the added term has w set to 0.
            // Example: the up step with a factor of 1 adds (0, 0.03, -0.075, 0).
            highlightRenderer.material.SetVector(highlightOffsetProperty, highlightRenderer.material.GetVector(highlightOffsetProperty) + (Vector4)offset);
            highlightRenderer.material.SetFloat("_Tint_Amount", 1f);
            highlightRenderer.material.SetColor("_Tint_Color", Color.white);
            highlightRenderers.Add(highlightRenderer);
        }

        /// <summary>
        /// Four copies, shifted up, right, down and left by 0.03, all moved along Vector3.back by
        /// highlightZOffset.
        /// </summary>
        private void CreateHighlights(Renderer baseRenderer, bool isDuck)
        {
            float highlightWidth = 0.03f;
            CreateHighlight(baseRenderer, Vector3.up * highlightWidth + Vector3.back * highlightZOffset, isDuck);
            CreateHighlight(baseRenderer, Vector3.right * highlightWidth + Vector3.back * highlightZOffset, isDuck);
            CreateHighlight(baseRenderer, Vector3.down * highlightWidth + Vector3.back * highlightZOffset, isDuck);
            CreateHighlight(baseRenderer, Vector3.left * highlightWidth + Vector3.back * highlightZOffset, isDuck);
        }

        /// <summary>
        /// Tattoo colour goes to the torso and wings; the head and feet are not touched.
        /// </summary>
        public void SetTattooColour(Duck.Appearance appearance)
        {
            torso.material.SetColor(tattooColor, appearance.tattooColour);
            wingFront.material.SetColor(tattooColor, appearance.tattooColour);
            wingBack.material.SetColor(tattooColor, appearance.tattooColour);
        }
    }

    /// <summary>
    /// Cached on the first read as the 24 renderers of front, back, forwards and backwards, in that
    /// order; the silhouette groups are not included. The array keeps the references, so a renderer
    /// destroyed later shows up as false in notADuck.
    /// </summary>
    public Renderer[] allRenderers
    {
        get
        {
            if (_allRenderers == null)
            {
                _allRenderers = front.allRenderers.Concat(back.allRenderers).Concat(forwards.allRenderers).Concat(backwards.allRenderers).ToArray();
            }
            return _allRenderers;
        }
    }

    /// <summary>
    /// Copied into every direction group in Awake.
    /// </summary>
    public float highlightZOffset = 0.075f;
    /// <summary>
    /// How far LateUpdate pushes the shadow away from the camera on the horizontal plane.
    /// </summary>
    public float shadowOffset = 0.1f;
    /// <summary>
    /// When true, the shadow's forward axis is forced straight down every frame.
    /// </summary>
    public bool keepShadowPointingDown = true;

    /// <summary>
    /// Silhouette texture writes happen only when this is true; the backSilhouette container is not
    /// checked.
    /// </summary>
    private bool silhouette => useSilhouette && frontSilhouette.container;

    /// <summary>
    /// Outside play mode it only clears updateInEditMode. In play mode it runs before Start, so the
    /// main duck's saved appearance is in place when Start calls SetAppearance.
    /// </summary>
    private void Awake()
    {
        if (!Application.isPlaying)
        {
            updateInEditMode = false;
            return;
        }
        
        if (isMainDuck)
        {
            mainDuckAvatar = this;
            if (SaveData.profile.mainDuck == null)
            {
                // A profile without a main duck gets a random one, stored in the profile object so
                // later reads of SaveData.profile see the same duck.
                SaveData.profile.mainDuck = Duck.RandomDuck(20);
            }

            appearance = SaveData.profile.mainDuck.appearance;
           
        }
        
        // Applies the default water line. On an avatar with a missing renderer this only prints a
        // message.
        SetWaterLine(defaultWaterLine);

        // The groups read this value when they create highlight clones.
        foreach (var rendererGroup in new[]{front, back, forwards, backwards})
        {
            rendererGroup.highlightZOffset = highlightZOffset;
        }
    }

    /// <summary>
    /// Applies the stored appearance, hides the silhouettes when they are not wanted, and sets the
    /// first resting face one second in.
    /// </summary>
    private void Start()
    {
        if (!Application.isPlaying)
        {
            return;
        }

        SetAppearance(appearance);

        // Only frontSilhouette.container is tested, so backSilhouette.container has to be assigned
        // whenever the front one is.
        if (!useSilhouette && frontSilhouette.container)
        {
            frontSilhouette.container.Deactivate();
            backSilhouette.container.Deactivate();
        }

        // After one second ResetExpression applies the resting face, or the sleepy one when tired.
        if (blinkingEnabled)
            1f.Wait().Then(ResetExpression);
    }

    /// <summary>
    /// Cross-fades layer 0 over 0.1 s to the state named exactly like the enum value. With
    /// randomStart the start time is a random fraction of that clip's length in seconds: a 2 s clip
    /// and a Random.value of 0.25 start 0.5 s in. First throws when no clip has that name, but this
    /// lookup happens only when randomStart is true.
    /// </summary>
    public void PlayIdleAnimation(IdleAnimation idleAnimation, bool randomStart = false)
    {
        var animator = GetComponent<Animator>();
        
        var offset = 0f;
        if (randomStart)
        {
            offset = Random.value * animator.runtimeAnimatorController.animationClips.First(c => c.name == idleAnimation.ToString()).length;
        }

        // SwimBeginner runs at a fifth of normal speed; setting speed back to 1 for every other
        // state undoes that.
        if (idleAnimation == IdleAnimation.SwimBeginner)
        {
            animator.speed = 0.2f;
        }
        else
        {
            animator.speed = 1f;
        }

        animator.CrossFadeInFixedTime(idleAnimation.ToString(), 0.1f, 0, offset);
    }

    /// <summary>
    /// True for any id not listed in costumesWithoutShoulders, negative ids included.
    /// </summary>
    private bool CostumeHasShoulder(int costumeId)
    {
        return !costumesWithoutShoulders.Contains(costumeId);
    }

    /// <summary>
    /// Only costume 13 takes the curved front-wing mask.
    /// </summary>
    private bool CostumeRequiresCurvedWingMask(int costumeId)
    {
        return costumeId == 13;
    }

    /// <summary>
    /// Each name has to match both an animator state and a clip name, because PlayIdleAnimation
    /// passes the value's ToString() to the animator.
    /// </summary>
    public enum IdleAnimation
    {
        IdleBob,
        IdleFootTap,
        IdleLookAround,
        IdleBreathe,
        IdleAntsyFeet,
        IdleArmSwing,
        SwimBeginner,
    }

    /// <summary>
    /// Applies the same tint colour and amount to all six parts of each direction group;
    /// silhouettes and highlight clones are left alone.
    /// </summary>
    public void SetTint(Color colour, float strength)
    {
        SetRendererGroupTint(front, colour, strength);
        SetRendererGroupTint(back, colour, strength);
        SetRendererGroupTint(forwards, colour, strength);
        SetRendererGroupTint(backwards, colour, strength);
    }

    /// <summary>
    /// Writes through material, so each renderer gets its own material instance on first access.
    /// </summary>
    private void SetRendererGroupTint(RendererGroup rendererGroup, Color colour, float strength)
    {
        foreach (var renderer in new[]{rendererGroup.torso, rendererGroup.head, rendererGroup.wingFront, rendererGroup.wingBack, rendererGroup.footFront, rendererGroup.footBack})
        {
            renderer.material.SetColor("_Tint_Color", colour);
            renderer.material.SetFloat("_Tint_Amount", strength);
        }
    }

    /// <summary>
    /// For an avatar with a missing renderer it prints a message and returns. Otherwise it stores
    /// the appearance and rewrites every material property driven by the appearance. Most textures
    /// arrive through callbacks, so each is applied when its loader calls back, not necessarily in
    /// the order written here. A hat, costume or shoe with a negative id is cleared instead of
    /// loaded.
    /// </summary>
    public void SetAppearance(Duck.Appearance appearance)
    {
        if (notADuck)
        {
            print("You are trying to set the appearance of a non-duck avatar. This is not allowed");
            return;
        }
        
        this.appearance = appearance;
        
        SetPupils(appearance);
        SetTufts(appearance);
        
        // A missing costume is replaced with a new Costume on the passed appearance object itself,
        // so the caller's object changes.
        if (appearance.costume == null)
            appearance.costume = new Costume();

        // The custom shirt opacity is written to all four torsos, 1 when custom and 0 otherwise,
        // so turning a custom shirt off hides the earlier image.
        bool showCustom = appearance.costume.isCustom;
        front.torso.material.SetFloat("_Custom_Texture_Opacity", showCustom ? 1 : 0);
        back.torso.material.SetFloat("_Custom_Texture_Opacity", showCustom ? 1 : 0);
        forwards.torso.material.SetFloat("_Custom_Texture_Opacity", showCustom ? 1 : 0);
        backwards.torso.material.SetFloat("_Custom_Texture_Opacity", showCustom ? 1 : 0);
        
        if (showCustom)
        {
            {
                // Starts as 1x1, and LoadImage resizes it to the PNG. The file name is TShirtFront
                // followed by customTextureId, e.g. TShirtFront3.png for id 3, under
                // persistentDataPath.
                var tex = new Texture2D(1, 1);
                tex.wrapMode = TextureWrapMode.Repeat;
                try
                {

                    tex.LoadImage(File.ReadAllBytes(Application.persistentDataPath + "/TShirtFront" + appearance.costume.customTextureId.ToString() + ".png"));

                }
                catch
                {
                    // When reading the file throws, for instance because it does not exist, the
                    // texture becomes a single white pixel, repeated across the shirt by the
                    // Repeat wrap mode.
                    tex.SetPixel(0, 0, Color.white);
                    tex.Apply();
                }
                
                // The front-facing image is shared by the front and forwards torsos.
                front.torso.material.SetTexture("_Custom_Texture", tex);
                forwards.torso.material.SetTexture("_Custom_Texture", tex);
            }
            {
                // Same as above with TShirtBack, shared by the back and backwards torsos.
                var tex = new Texture2D(1, 1);
                tex.wrapMode = TextureWrapMode.Repeat;
                try
                {
                    tex.LoadImage(File.ReadAllBytes(Application.persistentDataPath + "/TShirtBack" + appearance.costume.customTextureId.ToString() + ".png"));

                }
                catch
                {
                    tex.SetPixel(0, 0, Color.white);
                    tex.Apply();
                }

                back.torso.material.SetTexture("_Custom_Texture", tex);
                backwards.torso.material.SetTexture("_Custom_Texture", tex);
            }
        }

        front.SetFurColour(appearance);
        back.SetFurColour(appearance);
        forwards.SetFurColour(appearance);
        backwards.SetFurColour(appearance);

        // Only the front and forwards heads get eye colours; the back and backwards heads get
        // none.
        front.SetEyeColour(appearance);
        forwards.SetEyeColour(appearance);

        front.SetTattooColour(appearance);
        back.SetTattooColour(appearance);
        forwards.SetTattooColour(appearance);
        backwards.SetTattooColour(appearance);

        // With hideBody the front eyes stay as SetTufts cleared them; the forwards eyes load
        // either way.
        if (!hideBody)
        {
            appearance.eye.GetFrontTexture(texture2D =>
            {
                front.head.material.SetTexture(eyes, texture2D);
            });
        }
        appearance.eye.GetForwardsTexture(texture2D =>
        {
            forwards.head.material.SetTexture(eyes, texture2D);
        });

        appearance.tattoo.GetFrontBodyTexture(texture2D =>
        {
            front.torso.material.SetTexture(tattoo, texture2D);
        });
        
        appearance.tattoo.GetBackBodyTexture(texture2D =>
        {
            back.torso.material.SetTexture(tattoo, texture2D);
        });
        
        appearance.tattoo.GetForwardBodyTexture(texture2D =>
        {
            forwards.torso.material.SetTexture(tattoo, texture2D);
        });
        
        appearance.tattoo.GetBackwardBodyTexture(texture2D =>
        {
            backwards.torso.material.SetTexture(tattoo, texture2D);
        });

        // Only the front group's back wing is switched to alpha cutoff.
        front.wingBack.material.EnableKeyword("_ALPHATEST_ON");
        front.wingBack.material.SetFloat("_AlphaClip", 1);
        
        // enable depth writing as we are using an alpha test (cutoff)
        front.wingBack.material.EnableKeyword("_ZWRITE_ON");
        front.wingBack.material.SetFloat("_ZWrite", 1);

        // One wing tattoo texture per group covers both of that group's wings.
        appearance.tattoo.GetFrontWingTexture(texture2D =>
        {
            front.wingFront.material.SetTexture(tattoo, texture2D);
            front.wingBack.material.SetTexture(tattoo, texture2D);
        });
        
        appearance.tattoo.GetBackWingTexture(texture2D =>
        {
            back.wingFront.material.SetTexture(tattoo, texture2D);
            back.wingBack.material.SetTexture(tattoo, texture2D);
        });
        
        appearance.tattoo.GetForwardWingTexture(texture2D =>
        {
            forwards.wingFront.material.SetTexture(tattoo, texture2D);
            forwards.wingBack.material.SetTexture(tattoo, texture2D);
        });
        
        appearance.tattoo.GetBackwardWingTexture(texture2D =>
        {
            backwards.wingFront.material.SetTexture(tattoo, texture2D);
            backwards.wingBack.material.SetTexture(tattoo, texture2D);
        });

        // Three cases. Negative id: the hat slot is cleared and hair is loaded. An id listed in
        // ShowHairThroughHat, e.g. 8: hair and hat both load and nothing is cleared. Any other id,
        // e.g. 3: hair is cleared and the hat is loaded.
        var showHairThroughHat = ShowHairThroughHat(appearance.hat.id);

        if (appearance.hat.id < 0 || showHairThroughHat)
        {
            // Reached only with a negative id, because any listed id takes the other path; the hat
            // slot is cleared on all four heads.
            if (!showHairThroughHat)
            {
                GraphicsCache.GetClearTexture(texture2D =>
                {
                    front.head.material.SetTexture(hat, texture2D);
                    back.head.material.SetTexture(hat, texture2D);
                    forwards.head.material.SetTexture(hat, texture2D);
                    backwards.head.material.SetTexture(hat, texture2D);
                });
            }
            
            // Hair for front and back also goes to the silhouettes; forwards and backwards have no
            // silhouette.
            appearance.hair.GetFrontTexture(texture2D =>
            {
                front.head.material.SetTexture(hair, texture2D);
                if (silhouette)
                    frontSilhouette.head.material.SetTexture(hair, texture2D);
            });
        
            appearance.hair.GetBackTexture(texture2D =>
            {
                back.head.material.SetTexture(hair, texture2D);
                if (silhouette)
                    backSilhouette.head.material.SetTexture(hair, texture2D);
            });
            
            appearance.hair.GetForwardTexture(texture2D =>
            {
                forwards.head.material.SetTexture(hair, texture2D);
            });
        
            appearance.hair.GetBackwardTexture(texture2D =>
            {
                backwards.head.material.SetTexture(hair, texture2D);
            });
         }
        

        if (appearance.hat.id > -1)
        {
            // Hair is blanked only for unlisted hats, which matches the case where the hair block
            // above was skipped.
            if (!showHairThroughHat)
            {
                GraphicsCache.GetClearTexture(texture2D =>
                {
                    front.head.material.SetTexture(hair, texture2D);
                    back.head.material.SetTexture(hair, texture2D);
                    forwards.head.material.SetTexture(hair, texture2D);
                    backwards.head.material.SetTexture(hair, texture2D);
                });
            }
            
            appearance.hat.GetFrontTexture(texture2D =>
            {
                front.head.material.SetTexture(hat, texture2D);
                if (silhouette)
                    frontSilhouette.head.material.SetTexture(hat, texture2D);
            });
        
            appearance.hat.GetBackTexture(texture2D =>
            {
                back.head.material.SetTexture(hat, texture2D);
                if (silhouette)
                    backSilhouette.head.material.SetTexture(hat, texture2D);
            });
            
            appearance.hat.GetForwardTexture(texture2D =>
            {
                forwards.head.material.SetTexture(hat, texture2D);
            });
        
            appearance.hat.GetBackwardTexture(texture2D =>
            {
                backwards.head.material.SetTexture(hat, texture2D);
            });
            
            // Hat masks and hat colour are written only here, so with no hat the earlier values
            // stay on the materials.
            appearance.hat.GetFrontTextureMask(texture2D =>
            {
                front.head.material.SetTexture(hatMask, texture2D);
            });
        
            appearance.hat.GetBackTextureMask(texture2D =>
            {
                back.head.material.SetTexture(hatMask, texture2D);
            });
            
            appearance.hat.GetForwardTextureMask(texture2D =>
            {
                forwards.head.material.SetTexture(hatMask, texture2D);
            });
        
            appearance.hat.GetBackwardTextureMask(texture2D =>
            {
                backwards.head.material.SetTexture(hatMask, texture2D);
            });
            

            front.head.material.SetColor(hatColor, appearance.hat.colour);
            back.head.material.SetColor(hatColor, appearance.hat.colour);
            forwards.head.material.SetColor(hatColor, appearance.hat.colour);
            backwards.head.material.SetColor(hatColor, appearance.hat.colour);
        }

        // The torso costume colour is the costume colour, while the wings use customTextureColour
        // when a custom shirt is shown.
        if (appearance.costume.id > -1)
        {
            front.torso.material.SetColor(costumeColor, appearance.costume.colour);
            back.torso.material.SetColor(costumeColor, appearance.costume.colour);
            forwards.torso.material.SetColor(costumeColor, appearance.costume.colour);
            backwards.torso.material.SetColor(costumeColor, appearance.costume.colour);

            var costumeTopColour = showCustom ? appearance.costume.customTextureColour : appearance.costume.colour;

            front.wingFront.material.SetColor(costumeColor, costumeTopColour);
            front.wingBack.material.SetColor(costumeColor, costumeTopColour);
            back.wingFront.material.SetColor(costumeColor, costumeTopColour);
            back.wingBack.material.SetColor(costumeColor, costumeTopColour);
            forwards.wingFront.material.SetColor(costumeColor, costumeTopColour);
            forwards.wingBack.material.SetColor(costumeColor, costumeTopColour);
            backwards.wingFront.material.SetColor(costumeColor, costumeTopColour);
            backwards.wingBack.material.SetColor(costumeColor, costumeTopColour);
            
            // Each wing gets its direction's mask when the costume has shoulders, otherwise none.
            // The front group's front wing takes WingMaskFrontCurved for costume 13 before the
            // shoulder test is applied.
            front.wingBack.material.SetTexture(wingMask, CostumeHasShoulder(appearance.costume.id) ? ResourcesCache.LoadTexture("WingMaskFront") : null);
            front.wingFront.material.SetTexture(wingMask, CostumeRequiresCurvedWingMask(this.appearance.costume.id) ? ResourcesCache.LoadTexture("WingMaskFrontCurved") : CostumeHasShoulder(appearance.costume.id) ? ResourcesCache.LoadTexture("WingMaskFront") : null);
            back.wingBack.material.SetTexture(wingMask, CostumeHasShoulder(appearance.costume.id) ? ResourcesCache.LoadTexture("WingMaskBack") : null);
            back.wingFront.material.SetTexture(wingMask, CostumeHasShoulder(appearance.costume.id) ? ResourcesCache.LoadTexture("WingMaskBack") : null);
            forwards.wingBack.material.SetTexture(wingMask, CostumeHasShoulder(appearance.costume.id) ? ResourcesCache.LoadTexture("WingMaskForward") : null);
            forwards.wingFront.material.SetTexture(wingMask, CostumeHasShoulder(appearance.costume.id) ? ResourcesCache.LoadTexture("WingMaskForward") : null);
            backwards.wingBack.material.SetTexture(wingMask, CostumeHasShoulder(appearance.costume.id) ? ResourcesCache.LoadTexture("WingMaskBackward") : null);
            backwards.wingFront.material.SetTexture(wingMask, CostumeHasShoulder(appearance.costume.id) ? ResourcesCache.LoadTexture("WingMaskBackward") : null);
            
            // Body and wing costume textures for front and back also reach the silhouettes;
            // costume masks and colours are not given to the silhouettes.
            appearance.costume.GetFrontTexture(texture2D =>
            {
                front.torso.material.SetTexture(costume, texture2D);
                if (silhouette)
                    frontSilhouette.torso.material.SetTexture(costume, texture2D);
            });
            
            appearance.costume.GetBackTexture(texture2D =>
            {
                back.torso.material.SetTexture(costume, texture2D);
                if (silhouette)
                    backSilhouette.torso.material.SetTexture(costume, texture2D);
            });
            
            appearance.costume.GetForwardTexture(texture2D =>
            {
                forwards.torso.material.SetTexture(costume, texture2D);
            });
            
            appearance.costume.GetBackwardTexture(texture2D =>
            {
                backwards.torso.material.SetTexture(costume, texture2D);
            });
            
            appearance.costume.GetFrontTextureMask(texture2D =>
            {
                front.torso.material.SetTexture(costumeMask, texture2D);
            });
            
            appearance.costume.GetBackTextureMask(texture2D =>
            {
                
                back.torso.material.SetTexture(costumeMask, texture2D);
            });
            
            appearance.costume.GetForwardTextureMask(texture2D =>
            {
                forwards.torso.material.SetTexture(costumeMask, texture2D);
            });
            
            appearance.costume.GetBackwardTextureMask(texture2D =>
            {
                backwards.torso.material.SetTexture(costumeMask, texture2D);
            });

            appearance.costume.GetWingFrontTexture(texture2D =>
            {
                front.wingFront.material.SetTexture(costume, texture2D);
                front.wingBack.material.SetTexture(costume, texture2D);
                if (silhouette)
                    frontSilhouette.wingFront.material.SetTexture(costume, texture2D);
                if (silhouette)
                    frontSilhouette.wingBack.material.SetTexture(costume, texture2D);
            });
            
            appearance.costume.GetWingBackTexture(texture2D =>
            {
                back.wingFront.material.SetTexture(costume, texture2D);
                back.wingBack.material.SetTexture(costume, texture2D);
                
                if (silhouette)
                    backSilhouette.wingFront.material.SetTexture(costume, texture2D);
                if (silhouette)
                    backSilhouette.wingBack.material.SetTexture(costume, texture2D);
            });
            
            appearance.costume.GetWingForwardTexture(texture2D =>
            {
                forwards.wingFront.material.SetTexture(costume, texture2D);
                forwards.wingBack.material.SetTexture(costume, texture2D);
            });
            
            appearance.costume.GetWingBackwardTexture(texture2D =>
            {
                backwards.wingFront.material.SetTexture(costume, texture2D);
                backwards.wingBack.material.SetTexture(costume, texture2D);
            });
            
            appearance.costume.GetWingFrontTextureMask(texture2D =>
            {
                front.wingFront.material.SetTexture(costumeMask, texture2D);
                front.wingBack.material.SetTexture(costumeMask, texture2D);
            });
            
            appearance.costume.GetWingBackTextureMask(texture2D =>
            {
                back.wingFront.material.SetTexture(costumeMask, texture2D);
                back.wingBack.material.SetTexture(costumeMask, texture2D);
            });
            
            appearance.costume.GetWingForwardTextureMask(texture2D =>
            {
                forwards.wingFront.material.SetTexture(costumeMask, texture2D);
                forwards.wingBack.material.SetTexture(costumeMask, texture2D);
            });
            
            appearance.costume.GetWingBackwardTextureMask(texture2D =>
            {
                backwards.wingFront.material.SetTexture(costumeMask, texture2D);
                backwards.wingBack.material.SetTexture(costumeMask, texture2D);
            });
        }
        else
        {
            // Without a costume the wing masks are removed and every costume slot on the torso and
            // wings gets the clear texture; costume colours and masks keep their earlier values.
            front.wingFront.material.SetTexture(wingMask, (Texture)null);
            front.wingBack.material.SetTexture(wingMask, (Texture)null);
            back.wingFront.material.SetTexture(wingMask, (Texture)null);
            back.wingBack.material.SetTexture(wingMask, (Texture)null);
            forwards.wingFront.material.SetTexture(wingMask, (Texture)null);
            forwards.wingBack.material.SetTexture(wingMask, (Texture)null);
            backwards.wingFront.material.SetTexture(wingMask, (Texture)null);
            backwards.wingBack.material.SetTexture(wingMask, (Texture)null);
            
            GraphicsCache.GetClearTexture(texture2D =>
            {
                front.torso.material.SetTexture(costume, texture2D);
                front.wingFront.material.SetTexture(costume, texture2D);
                front.wingBack.material.SetTexture(costume, texture2D);

                back.torso.material.SetTexture(costume, texture2D);
                back.wingFront.material.SetTexture(costume, texture2D);
                back.wingBack.material.SetTexture(costume, texture2D);
                
                forwards.torso.material.SetTexture(costume, texture2D);
                forwards.wingFront.material.SetTexture(costume, texture2D);
                forwards.wingBack.material.SetTexture(costume, texture2D);
                
                backwards.torso.material.SetTexture(costume, texture2D);
                backwards.wingFront.material.SetTexture(costume, texture2D);
                backwards.wingBack.material.SetTexture(costume, texture2D);
            });
        }

        // In the front and back groups each foot gets its own texture and mask, while forwards and
        // backwards use one texture pair for both feet.
        if (appearance.shoe.id > -1)
        {
            front.SetShoeColour(appearance);
            back.SetShoeColour(appearance);
            forwards.SetShoeColour(appearance);
            backwards.SetShoeColour(appearance);
            appearance.shoe.GetFrontShoeFrontTexture(texture2D =>
            {
                front.footFront.material.SetTexture(shoe, texture2D);
                if (silhouette)
                    frontSilhouette.footFront.material.SetTexture(shoe, texture2D);
            });
            
            appearance.shoe.GetFrontShoeFrontMaskTexture(texture2D =>
            {
                front.footFront.material.SetTexture(shoeMask, texture2D);
            });
            
            appearance.shoe.GetBackShoeFrontTexture(texture2D =>
            {
                front.footBack.material.SetTexture(shoe, texture2D);
                if (silhouette)
                    frontSilhouette.footBack.material.SetTexture(shoe, texture2D);
            });
            
            appearance.shoe.GetBackShoeFrontMaskTexture(texture2D =>
            {
                front.footBack.material.SetTexture(shoeMask, texture2D);
            });
            
            appearance.shoe.GetFrontShoeBackTexture(texture2D =>
            {
                back.footFront.material.SetTexture(shoe, texture2D);
                if (silhouette)
                    backSilhouette.footFront.material.SetTexture(shoe, texture2D);
            });
            
            appearance.shoe.GetFrontShoeBackMaskTexture(texture2D =>
            {
                back.footFront.material.SetTexture(shoeMask, texture2D);
            });
            
            appearance.shoe.GetBackShoeBackTexture(texture2D =>
            {
                back.footBack.material.SetTexture(shoe, texture2D);
                if (silhouette)
                    backSilhouette.footBack.material.SetTexture(shoe, texture2D);
            });
            
            appearance.shoe.GetBackShoeBackMaskTexture(texture2D =>
            {
                back.footBack.material.SetTexture(shoeMask, texture2D);
            });

            appearance.shoe.GetShoeForwardTexture(texture2D =>
            {
                forwards.footFront.material.SetTexture(shoe, texture2D);
                forwards.footBack.material.SetTexture(shoe, texture2D);
            });
            
            appearance.shoe.GetShoeForwardMaskTexture(texture2D =>
            {
                forwards.footFront.material.SetTexture(shoeMask, texture2D);
                forwards.footBack.material.SetTexture(shoeMask, texture2D);
            });
            
            appearance.shoe.GetShoeBackwardTexture(texture2D =>
            {
                backwards.footFront.material.SetTexture(shoe, texture2D);
                backwards.footBack.material.SetTexture(shoe, texture2D);
            });
            
            appearance.shoe.GetShoeBackwardMaskTexture(texture2D =>
            {
                backwards.footFront.material.SetTexture(shoeMask, texture2D);
                backwards.footBack.material.SetTexture(shoeMask, texture2D);
            });
            
            // Only the backwards feet use the extended shoe texture and mask.
            appearance.shoe.GetShoeBackwardExtendedTexture(texture2D =>
            {
                backwards.footFront.material.SetTexture(shoeExtended, texture2D);
                backwards.footBack.material.SetTexture(shoeExtended, texture2D);
            });
            
            appearance.shoe.GetShoeBackwardExtendedMaskTexture(texture2D =>
            {
                backwards.footFront.material.SetTexture(shoeMaskExtended, texture2D);
                backwards.footBack.material.SetTexture(shoeMaskExtended, texture2D);
            });
        }
        else
        {
            // Clears the shoe and extended shoe textures; the shoe masks and colours keep their
            // earlier values.
            GraphicsCache.GetClearTexture(texture2D =>
            {
                front.footFront.material.SetTexture(shoe, texture2D);
                front.footBack.material.SetTexture(shoe, texture2D);

                back.footFront.material.SetTexture(shoe, texture2D);
                back.footBack.material.SetTexture(shoe, texture2D);
                
                forwards.footFront.material.SetTexture(shoe, texture2D);
                forwards.footBack.material.SetTexture(shoe, texture2D);
                
                backwards.footFront.material.SetTexture(shoe, texture2D);
                backwards.footBack.material.SetTexture(shoe, texture2D);
                
                backwards.footFront.material.SetTexture(shoeExtended, texture2D);
                backwards.footBack.material.SetTexture(shoeExtended, texture2D);
            });
        }
    }

    /// <summary>
    /// Fixed set of hat ids under which the hair stays visible; a new array is built on every call,
    /// and negative ids are never in it.
    /// </summary>
    private bool ShowHairThroughHat(int hatID)
    {
        return new []{4, 8, 10, 16, 20, 21, 22, 27}.Contains(hatID);
    }
    
    /// <summary>
    /// Chooses body and wing textures by tuft variant: index 0 when tufts is set, 1 otherwise. Each
    /// GraphicsCache callback sets its texture when it runs.
    /// </summary>
    private void SetTufts(Duck.Appearance appearance)
    {
        // A hidden body only changes the front group: its front wing shows wingSprite, and its
        // back wing, torso and eyes get the clear texture. The other groups are left unchanged.
        if (hideBody)
        {
            GraphicsCache.GetClearTexture(texture2D =>
            {
                front.wingFront.material.SetTexture("_Wing", wingSprite.texture);
                front.wingBack.material.SetTexture("_Wing", texture2D);
                front.torso.material.SetTexture("_Body", texture2D);
                front.head.material.SetTexture(eyes, texture2D);
            });
            return;
        }
        // Torso textures are written through sharedMaterial, so this call makes no material
        // instance and changes whichever material the renderer uses at that moment.
        GraphicsCache.GetTorsoFront(appearance.tufts ? 0 : 1, t =>
        {
            front.torso.sharedMaterial.SetTexture("_Body", t);
        });
        GraphicsCache.GetTorsoBack(appearance.tufts ? 0 : 1, t =>
        {
            back.torso.sharedMaterial.SetTexture("_Body", t);
        });

        // The forwards torso uses variant 0 whatever the tufts flag says; the backwards torso is
        // not set here.
        GraphicsCache.GetTorsoForward(0, t =>
        {
            forwards.torso.sharedMaterial.SetTexture("_Body", t);
        });
        
        GraphicsCache.GetWingFront(appearance.tufts ? 0 : 1, t =>
        {
            front.wingFront.material.SetTexture("_Wing", t);
            front.wingBack.material.SetTexture("_Wing", t);
        });
        GraphicsCache.GetWingBack(appearance.tufts ? 0 : 1, t =>
        {
            back.wingFront.material.SetTexture("_Wing", t);
            back.wingBack.material.SetTexture("_Wing", t);
        });
        // The forward and backward views have separate left and right wing textures, put on
        // wingFront and wingBack.
        GraphicsCache.GetWingForwardLeft(appearance.tufts ? 0 : 1, t =>
        {
            forwards.wingFront.material.SetTexture("_Wing", t);
        });
        GraphicsCache.GetWingForwardRight(appearance.tufts ? 0 : 1, t =>
        {
            forwards.wingBack.material.SetTexture("_Wing", t);
        });

        GraphicsCache.GetWingBackwardLeft(appearance.tufts ? 0 : 1, t =>
        {
            backwards.wingFront.material.SetTexture("_Wing", t);
        });
        GraphicsCache.GetWingBackwardRight(appearance.tufts ? 0 : 1, t =>
        {
            backwards.wingBack.material.SetTexture("_Wing", t);
        });
    }
    
    /// <summary>
    /// Pupil variant 1 for crystal pupils and 0 otherwise, written to the front and forwards heads
    /// through sharedMaterial.
    /// </summary>
    private void SetPupils(Duck.Appearance appearance)
    {
        GraphicsCache.GetPupil(appearance.crystalPupils ? 1 : 0, t =>
        {
            front.head.sharedMaterial.SetTexture("_Pupil", t);
            forwards.head.sharedMaterial.SetTexture("_Pupil", t);
        });
    }

    /// <summary>
    /// Runs after Update each frame: places the shadow, then keeps only one of front and back
    /// visible and turns the four containers toward the camera.
    /// </summary>
    private void LateUpdate()
    {
        if (!Application.isPlaying)
        {
            return;
        }

        if (shadow)
        {
            // Resetting to the local origin first stops the offset from adding up over frames. The
            // offset points from the camera to the avatar with y removed: a camera at (0, 5, -10)
            // and an avatar at the origin give (0, 0, 1), so the shadow moves 0.1 along +z. A
            // camera straight above gives a zero vector and no offset.
            shadow.localPosition = Vector3.zero;
            shadow.position += (transform.position - CameraFinder.main.transform.position).WithY(0).normalized * shadowOffset;
            if (keepShadowPointingDown)
            {
                shadow.transform.forward = Vector3.down;
            }
        }
            

        // An avatar with a missing renderer gets only the shadow handling.
        if (notADuck)
        {
            return;
        }
        // When front and back are both active, front wins and back is hidden.
        if (front.container.activeSelf && back.container.activeSelf)
        {
            back.container.Deactivate();
        }

        if (turnOffBillboarding)
        {
            return;
        }

        // With a non-zero zBias the local position is reset to (0, -0.5, -0.1) and then moved
        // toward the camera by zBias in world units: 0.2 moves it 0.2 units closer, and a negative
        // value moves it away.
        foreach (var avatarSide in new []{front.container.transform, back.container.transform, forwards.container.transform, backwards.container.transform})
        {
            avatarSide.Billboard(adjustHorizontal: true);
            avatarSide.Rotate(rotationOffset);
            if(zBias != 0)
            {
                avatarSide.transform.localPosition = new Vector3(0, -0.5f, -0.1f);
                avatarSide.transform.position += (CameraFinder.main.transform.position - transform.position).normalized * zBias;
            }
        }
    }
    
    /// <summary>
    /// Changes only the front head. finishedLoading runs inside the loader callback, after the
    /// texture has been set.
    /// </summary>
    public void SetBeak(int id, Action finishedLoading = null)
    {
        GraphicsCache.GetTexture("Beak", id, 16, texture2D =>
        {
            front.head.material.SetTexture(beak, texture2D);
            finishedLoading?.Invoke();
        });
    }
    
    /// <summary>
    /// For an avatar with a missing renderer it returns at once, and finishedLoading is then never
    /// called. Otherwise only the front head's eye slot changes.
    /// </summary>
    public void SetExpressionEyes(int id, Action finishedLoading = null)
    {
        if (notADuck)
        {
            return;
        }
        
        GraphicsCache.GetTexture("ExpressionEyes", id, 9, texture2D =>
        {
            front.head.material.SetTexture(eyes, texture2D);
            finishedLoading?.Invoke();
        });
    }
    
    /// <summary>
    /// Public resting-face entry point; it resets the beak as well.
    /// </summary>
    public void ResetExpression()
    {
        ResetExpression(true);
    }

    /// <summary>
    /// A tired avatar gets the sleepy pair (beak 4, eyes 3) and stays marked as holding an
    /// expression, so blinking stays off. Otherwise the mark is cleared and the front eyes go back
    /// to the appearance's eye texture. resetBeak false leaves the beak as it is, which Blink
    /// relies on.
    /// </summary>
    private void ResetExpression(bool resetBeak)
    {
        if (notADuck)
        {
            return;
        }
        if (tired)
        {
            pullingExpression = true;
            SetBeak(4);
            SetExpressionEyes(3);
            return;
        }
        pullingExpression = false;
        if (resetBeak)
            SetBeak(0);
        appearance.eye.GetFrontTexture(texture2D =>
        {
            front.head.material.SetTexture(eyes, texture2D);
        });
    }

    /// <summary>
    /// Marks an expression as held, stops any earlier pending reset, then schedules a new one.
    /// Example: Happy(1) at t=0 and Hurt(1) at t=0.5 give a single reset at t=1.5, because the one
    /// due at t=1 is stopped.
    /// </summary>
    private void ResetExpressionAfterDelay(float delay, bool resetBeak = true)
    {
        pullingExpression = true;
        resetExpressionRoutine?.Stop();
        resetExpressionRoutine = delay.Wait().Then(() => ResetExpression(resetBeak));
    }
    
    /// <summary>
    /// Beak 2 with eyes 1, back to rest after duration seconds.
    /// </summary>
    public void Happy(float duration = 1f)
    {
        SetBeak(2);
        SetExpressionEyes(1);
        ResetExpressionAfterDelay(duration);
    }
    
    /// <summary>
    /// With a callback, it runs once the beak and the eyes have both been applied, checked through
    /// WaitUntil. With useResetExpression false nothing sets pullingExpression, so the blink timer
    /// can still replace the eyes.
    /// </summary>
    public void Asleep(float duration = 1f, Action finishedLoadingBoth = null, bool useResetExpression = true)
    {
        if (finishedLoadingBoth == null)
        {
            SetBeak(1);
            SetExpressionEyes(0);
        }
        else
        {
            bool loadedBeak = false, loadedEyes = false;
            SetBeak(1, () =>
            {
                loadedBeak = true;
                
            });
            SetExpressionEyes(0, () =>
            {
                loadedEyes = true;
            });
            Mivoza.Co.WaitUntil(() => loadedBeak && loadedEyes).Then(finishedLoadingBoth);
        }

        if (useResetExpression)
            ResetExpressionAfterDelay(duration);
    }

    /// <summary>
    /// Eyes set 0, the same ones Asleep uses, for 0.15 s; the beak is not reset afterwards.
    /// </summary>
    public void Blink(float duration = 0.15f)
    {
        SetExpressionEyes(0);
        ResetExpressionAfterDelay(duration, false);
    }
    
    /// <summary>
    /// Beak 3 with eyes 2; Nervous reuses this beak.
    /// </summary>
    public void Hurt(float duration = 1f)
    {
        SetBeak(3);
        SetExpressionEyes(2);
        ResetExpressionAfterDelay(duration);
    }

    /// <summary>
    /// Same beak and eyes as the tired resting face, but timed.
    /// </summary>
    public void Sleepy(float duration = 1f)
    {
        SetBeak(4);
        SetExpressionEyes(3);
        ResetExpressionAfterDelay(duration);
    }

    /// <summary>
    /// Holds the sleepy face until condition returns true, then calls ResetExpression with the beak
    /// reset. It does not stop a pending delayed reset from an earlier expression, which can still
    /// fire first.
    /// </summary>
    public void SleepyUntil(Func<bool> condition)
    {
        pullingExpression = true;
        SetBeak(4);
        SetExpressionEyes(3);
        Mivoza.Co.WaitUntil(condition).Then(ResetExpression);
    }

    /// <summary>
    /// Straining with a timed reset.
    /// </summary>
    public void Straining(float duration = 1f)
    {
        ForceStraining(duration);
    }

    /// <summary>
    /// With resetExpressionAfter false the straining face stays, and blinking is held off until
    /// another call resets the expression.
    /// </summary>
    public void ForceStraining(float duration = 1f, bool resetExpressionAfter = true)
    {
        SetBeak(5);
        SetExpressionEyes(4);
        if (resetExpressionAfter)
        {
            ResetExpressionAfterDelay(duration);
        }
        else
        {
            pullingExpression = true;
        }
    }

    /// <summary>
    /// Beak 6 with eyes 5, timed reset.
    /// </summary>
    public void Upset(float duration = 1f)
    {
        SetBeak(6);
        SetExpressionEyes(5);
        ResetExpressionAfterDelay(duration);
    }
    
    /// <summary>
    /// Beak 7 with eyes 6; Nervous reuses these eyes.
    /// </summary>
    public void Concentrating(float duration = 1f)
    {
        SetBeak(7);
        SetExpressionEyes(6);
        ResetExpressionAfterDelay(duration);
    }
    
    /// <summary>
    /// Beak 8 with eyes 7, timed reset.
    /// </summary>
    public void Panting(float duration = 1f)
    {
        SetBeak(8);
        SetExpressionEyes(7);
        ResetExpressionAfterDelay(duration);
    }
    
    /// <summary>
    /// Beak 3 as in Hurt, with eyes 6 as in Concentrating.
    /// </summary>
    public void Nervous(float duration = 1f)
    {
        SetBeak(3);
        SetExpressionEyes(6);
        ResetExpressionAfterDelay(duration);
    }


    /// <summary>
    /// An avatar with a missing renderer only keeps the front group's highlight in step. Ducks also
    /// blink, keep all four groups' highlights in step, and flip the custom shirt image by facing.
    /// </summary>
    private void Update()
    {
        if (notADuck)
        {
            if (highlighting)
            {
                // Passing activeInHierarchy means the clones of a hidden container are destroyed,
                // and rebuilt when it becomes visible again.
                front.SetHighlight(front.container.activeInHierarchy, this);
            }
            else
            {
                front.SetHighlight(false, this);
            }
            
            return;
        }
        
        if (blinkingEnabled)
        {
            // When the timer drops below zero it is refilled with 2 to 5 s. A held expression
            // skips that blink but the timer is still refilled, so the next try comes 2 to 5 s
            // later.
            timeUntilBlink -= Time.deltaTime;
            if (timeUntilBlink < 0)
            {
                timeUntilBlink = Random.Range(2f, 5f);
                if (!pullingExpression)
                {
                    Blink();
                }
            }
        }

        if (highlighting)
        {
            // Each group follows both the flag and its own visibility, so only containers that are
            // shown carry highlights.
            front.SetHighlight(front.container.activeInHierarchy, this);
            back.SetHighlight(back.container.activeInHierarchy, this);
            forwards.SetHighlight(forwards.container.activeInHierarchy, this);
            backwards.SetHighlight(backwards.container.activeInHierarchy, this);
        }
        else
        {
            front.SetHighlight(false, this);
            back.SetHighlight(false, this);
            forwards.SetHighlight(false, this);
            backwards.SetHighlight(false, this);
        }
        
        // The front torso mirrors the custom shirt when facing SouthWest, the back torso when
        // facing NorthWest; every other direction writes 0.
        front.torso.material.SetInt("_Flip_Custom_Texture", duckAnimation.currentDirection == DuckAnimation.Direction.SouthWest ? 1 : 0);
        back.torso.material.SetInt("_Flip_Custom_Texture", duckAnimation.currentDirection == DuckAnimation.Direction.NorthWest ? 1 : 0);

    }
    
    /// <summary>
    /// Set in Awake by an avatar marked isMainDuck; it holds the last one that registered.
    /// </summary>
    public static Avatar mainDuckAvatar;
    
    public Transform headBone;
    
    /// <summary>
    /// True when any of the 24 direction renderers is unassigned or destroyed, using Unity's object
    /// comparison. SetAppearance, SetWaterSettings, SetExpressionEyes, ResetExpression and most of
    /// Update and LateUpdate return early for such avatars.
    /// </summary>
    private bool notADuck => allRenderers.Any(r => !r);

    /// <summary>
    /// In play mode it writes material instances, so each avatar keeps its own water values. In
    /// edit mode it uses sharedMaterial, which changes the assigned materials without making
    /// instances. Silhouettes are not updated.
    /// </summary>
    public void SetWaterSettings()
    {
        if (notADuck)
        {
            print("You are trying to set the water line on a non-duck avatar. This is not allowed");
            return;
        }
        if (Application.isPlaying)
        {
            foreach (var r in allRenderers)
            {
                r.material.SetFloat(waterLine, waterSettings.surfaceYPosition);
                r.material.SetFloat(waterFadeDistance, waterSettings.fadeDistance);
                r.material.SetColor(waterColorTop, waterSettings.topColour);
                r.material.SetColor(waterColorBottom, waterSettings.bottomColour);
            }
        }
        else
        {
            foreach (var r in allRenderers)
            {
                r.sharedMaterial.SetFloat(waterLine, waterSettings.surfaceYPosition);
                r.sharedMaterial.SetFloat(waterFadeDistance, waterSettings.fadeDistance);
                r.sharedMaterial.SetColor(waterColorTop, waterSettings.topColour);
                r.sharedMaterial.SetColor(waterColorBottom, waterSettings.bottomColour);
            }
        } 
    }

    /// <summary>
    /// Stores y as the surface height, then writes all four water values again.
    /// </summary>
    public void SetWaterLine(float y)
    {
        waterSettings.surfaceYPosition = y;
        SetWaterSettings();
    }
}
