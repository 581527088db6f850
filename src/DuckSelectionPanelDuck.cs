/*
 * Builds one duck's card in a duck selection list, showing the duck's name, a live rendered
 * portrait, edit buttons for hat, costume and shoe, a pick button, and one sub-display chosen by
 * the panel context (inventory, pre-training, pre-race or cooking). A Populate call (or one of its
 * wrappers) must run first: it stores the duck, finds child widgets by their position in hierarchy
 * order, wires the button listeners to the caller's callbacks, spawns the portrait avatar and
 * fills the context display. After that, the public Update and Toggle methods rework that same UI
 * in place, often through short Co.Animate tweens. Cards are linked to their neighbours through
 * previousDuck and nextDuck, and InitialiseNavigation uses those links for controller navigation.
 */
using UnityEngine;
using Mivoza;
using UnityEngine.UI;
using System.Linq;
using UnityEngine.Events;
using TMPro;
using System;
using Unity.VisualScripting;

/// <summary>
/// Most children are found by their index among GetComponentsInChildren results rather than by
/// name, so reordering the prefab's hierarchy changes which widget each step touches.
/// </summary>
public class DuckSelectionPanelDuck : MonoBehaviour
{
    /// <summary>
    /// Passed to the onItemClick callback so the caller knows which equipment slot button was
    /// pressed.
    /// </summary>
    public enum InventoryDisplayItem
    {
        Shoe,
        Hat,
        Costume,
    }

    // Prefabs
    public GameObject duckAvatarWithAttachedCameraPrefab;

    // References to the different sub scenes
    public GameObject inventorySpecificDisplay;
    public GameObject preTrainingSpecificDisplay;
    public GameObject preRaceSpecificDisplay;
    public GameObject preRaceTotalLevelInfo;
    public GameObject preRaceStatDetails;
    public GameObject cookingSpecificDisplay;

    // Reference to sample sprite
    public Sprite sampleSprite;

    // Linking
    [HideInInspector]
    public DuckSelectionPanelDuck previousDuck;
    /// <summary>
    /// Neighbouring cards in the list; InitialiseNavigation reads both without checks, so both must
    /// be assigned before it runs.
    /// </summary>
    [HideInInspector]
    public DuckSelectionPanelDuck nextDuck;

    // Constants
    private const int collapsedWidth = 334;
    /// <summary>
    /// Card width in UI units with the pick button hidden (collapsed) or shown (expanded);
    /// TogglePickButton tweens between the two.
    /// </summary>
    private const int expandedWidth = 500;

    // Current values
    [HideInInspector]
    public Duck duck;
    /// <summary>
    /// Only set by PopulateForTrainingGame, and read when the pre-training section is built.
    /// </summary>
    Duck.Skill trainingGameSkill;
    [HideInInspector]
    public GameObject duckAvatarWithCamera;
    /// <summary>
    /// Taken from allImages[1] in Populate; Update turns it on and off every frame.
    /// </summary>
    Image mainDuckBanner;
    bool detailedStatsVisible = false;
    /// <summary>
    /// Set while a detailed-stats fade runs, so extra background clicks are ignored until the
    /// fade's final step clears it.
    /// </summary>
    bool animatingStats;

    // Utility
    bool populated;
    /// <summary>
    /// When false, Update keeps the main-duck banner hidden even for the profile's main duck.
    /// </summary>
    bool useMainDuck;
    /// <summary>
    /// The prefab's placeholder icon tint and textures, saved before any equipment material
    /// replaces them, so a slot with nothing equipped can be put back to its starting look.
    /// </summary>
    Color originalIconColour;
    Texture originalHat;
    Texture originalCostume;
    Texture originalShoe;

    /// <summary>
    /// The avatar is instantiated without a parent, so destroying the card alone would leave it in
    /// the scene.
    /// </summary>
    void OnDestroy()
    {
        Destroy(duckAvatarWithCamera);
    }

    /// <summary>
    /// Nothing runs until Populate has set the banner and avatar references.
    /// </summary>
    void Update()
    {
        if (!populated) return;

        // Checked each frame, so once the pick button makes another duck the profile's main duck,
        // the banner moves to that card on the next frame.
        mainDuckBanner.enabled = useMainDuck && duck == SaveData.profile.mainDuck;

        /// Animation effects

        if (mainDuckBanner.enabled)
        {
            // Calls Happy on the avatar every frame while this card shows the main-duck banner.
            duckAvatarWithCamera.GetComponent<Avatar>().Happy(0.1f);
        }
    }

    /// <summary>
    /// Showing widens the card from 334 to 500 and then scales the pick button up from 0 to 1;
    /// hiding runs the same steps in reverse, first shrinking the button and then narrowing the
    /// card, each step taking 0.2 seconds.
    /// </summary>
    public void TogglePickButton(bool visible)
    {
        // Index 4 is the fifth Button in hierarchy order, the same one Populate wires as the pick
        // button.
        var pickButton = GetComponentsInChildren<Button>(true)[4];

        int oldWidth = visible ? collapsedWidth : expandedWidth;
        int newWidth = visible ? expandedWidth : collapsedWidth;

        // The button is activated only after the widening finishes, so it never appears on a card
        // that is still narrow.
        if (visible)
        {
            Co.Animate(0.2f, (f) =>
            {
                var newSizeX = ExtensionMethods.Lerp(f, oldWidth, newWidth);
                GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, newSizeX);
            }, Co.Ease.Out)
            .Then(() =>
            {
                pickButton.gameObject.SetActive(true);
            })
            .Animate(0.2f, (f) =>
            {
                pickButton.gameObject.transform.localScale = Vector3.one * f;
            }, Co.Ease.Out);
        }
        else
        {
            // The button is deactivated only once its scale reaches 0, and only then does the
            // width shrink.
            Co.Animate(0.2f, (f) =>
            {
                pickButton.gameObject.transform.localScale = Vector3.one * (1 - f);
            }, Co.Ease.In)
            .Then(() =>
            {
                pickButton.gameObject.SetActive(false);
            })
            .Animate(0.2f, (f) =>
            {
                var newSizeX = ExtensionMethods.Lerp(f, oldWidth, newWidth);
                GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, newSizeX);
            }, Co.Ease.In);
        } 
    }

    /// <summary>
    /// The skill must be stored before Populate, because Populate builds the pre-training section,
    /// and that section reads trainingGameSkill.
    /// </summary>
    public void PopulateForTrainingGame(
        Duck duckData,
        int index,
        Duck.Skill skill,
        System.Action<Duck, GameObject> onPickAction,
        System.Action<Duck, GameObject, InventoryDisplayItem> onItemClick
    )
    {
        trainingGameSkill = skill;
        Populate(duckData, index, DuckSelectionPanel.DuckSelectionPanelContext.PreTrainingGame, onPickAction, onItemClick);
    }

    /// <summary>
    /// Runs the full Populate first and then relabels the pick button's text, since Populate itself
    /// leaves the label alone.
    /// </summary>
    public void PopulateForCooking(
        Duck duckData,
        int index,
        DuckSelectionPanel.DuckSelectionPanelContext context,
        System.Action<Duck, GameObject> onPickAction,
        System.Action<Duck, GameObject, InventoryDisplayItem> onItemClick,
        bool inUseMainDuck = true
    )
    {
        Populate(duckData, index, context, onPickAction, onItemClick, inUseMainDuck);
        GetComponentsInChildren<Button>(true)[4].GetComponentInChildren<TextMeshProUGUI>(true).text = "FEED"; 
    }

    /// <summary>
    /// Sets up the card for one duck; the index only sets where the portrait avatar is placed in
    /// the world.
    /// </summary>
    public void Populate(
        Duck duckData,
        int index,
        DuckSelectionPanel.DuckSelectionPanelContext context,
        System.Action<Duck, GameObject> onPickAction,
        System.Action<Duck, GameObject, InventoryDisplayItem> onItemClick,
        bool inUseMainDuck = true
    )
    {
        // Set utility variables
        useMainDuck = inUseMainDuck;
        // Marks the card ready before the rest of setup, and Update then starts reading
        // mainDuckBanner and duckAvatarWithCamera on its next call.
        populated = true;
        // Every populate starts the card collapsed, matching the pick button being deactivated
        // below.
        GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, collapsedWidth);

        // Set current values
        duck = duckData;

        // Add references to the individual buttons and texts
        var allText = GetComponentsInChildren<TextMeshProUGUI>(true);
        var allImages = GetComponentsInChildren<Image>(true);
        var allRawImages = GetComponentsInChildren<RawImage>(true);

        // Populate all always apparent UI elements *************

        // Set Name
        allText[0].text = duckData.name;

        // Set banner
        mainDuckBanner = allImages[1];
        // This first value ignores useMainDuck; Update applies that flag from the next frame on.
        mainDuckBanner.enabled = duckData == SaveData.profile.mainDuck;

        // Set image
        PopulateDuckImage(index);

        // Set Buttons
        GetComponentsInChildren<Button>(true).Extract(out Button background, out Button hatEditButton, out Button costumeEditButton, out Button shoeEditButton, out Button pickButton);

        // Initialize the buttons so that they have a Listners
        if (hatEditButton.onClick.IsUnityNull()) hatEditButton.onClick = new Button.ButtonClickedEvent();
        // The listeners below call AddListener on these events, so each event object must exist
        // first.
        if (costumeEditButton.onClick.IsUnityNull()) costumeEditButton.onClick = new Button.ButtonClickedEvent();
        if (shoeEditButton.onClick.IsUnityNull()) shoeEditButton.onClick = new Button.ButtonClickedEvent();

        // Event listener
        hatEditButton.onClick.AddListener(() =>
        {
            // The callbacks read the duck and duckAvatarWithCamera fields when clicked, not at
            // wiring time, so they pass whatever those fields hold at that moment.
            onItemClick(duck, duckAvatarWithCamera, InventoryDisplayItem.Hat);
        });

        costumeEditButton.onClick.AddListener(() =>
        {
            onItemClick(duck, duckAvatarWithCamera, InventoryDisplayItem.Costume);
        });

        shoeEditButton.onClick.AddListener(() =>
        {
            onItemClick(duck, duckAvatarWithCamera, InventoryDisplayItem.Shoe);
        });

        background.onClick.AddListener(() =>
        {
            // The background only responds in the pre-race context, where it switches between
            // total level and per-skill levels.
            if (context == DuckSelectionPanel.DuckSelectionPanelContext.PreRace)
            {
                // Show detailed stats
                ToggleDetailedStats(allText);
            }
        });

        // Hidden here; TogglePickButton(true) is what reveals it later.
        pickButton.gameObject.SetActive(false);

        // The profile's main duck is set before the outside callback runs, so the callback already
        // sees this duck as the main duck.
        pickButton.onClick.AddListener(() =>
        {
            // Let SaveData know that the duck is the new main duck
            SaveData.profile.mainDuck = duck;

            // Excute call from outside Event
            onPickAction(duck, duckAvatarWithCamera);
        });

        // Context dependent UI //////
        PopulateContextDisplay(context, allText, allImages, allRawImages);
    }

    /// <summary>
    /// Each card gets its own avatar and camera drawing into a private render texture, which the
    /// card's first RawImage then displays.
    /// </summary>
    void PopulateDuckImage(int duckIndex)
    {
        // Find reference
        var duckRaw = GetComponentsInChildren<RawImage>()[0];

        // Instantiate Avatar and move it
        duckAvatarWithCamera = Instantiate(duckAvatarWithAttachedCameraPrefab);
        // Puts each avatar 5000 units further along x per index (index 0 at 5000, index 2 at
        // 15000), so cards with different indices keep their avatars apart.
        duckAvatarWithCamera.transform.Translate(Vector3.right * (duckIndex + 1) * 5000);

        // Found reference and set appearance
        var avatar = duckAvatarWithCamera.GetComponent<Avatar>();
        avatar.SetAppearance(duck.appearance);

        // Move the water line out of view
        avatar.SetWaterLine(-99f);

        // Get reference to the camera and turn it on
        var cam = duckAvatarWithCamera.GetComponentInChildren<Camera>(true);
        // The camera object may be inactive in the prefab, so both the GameObject and the
        // component are switched on.
        cam.gameObject.SetActive(true);
        cam.enabled = true;

        // Create a new RenderTexture
        var rt = new RenderTexture(128, 128, 16);  
        // A 128 by 128 target with a 16-bit depth buffer; the manual Render below fills it at once
        // rather than waiting for the frame's own render pass.
        rt.wrapMode = TextureWrapMode.Clamp; 
        cam.targetTexture = rt;
        cam.Render(); // Manually trigger a render

        // Update the existing RawImage with the new texture
        duckRaw.texture = rt;
    }

    /// <summary>
    /// Switches off all four context displays, then switches on only the one that matches the
    /// context; any other context leaves all four hidden.
    /// </summary>
    void PopulateContextDisplay(
        DuckSelectionPanel.DuckSelectionPanelContext context,
        TextMeshProUGUI[] allText,
        Image[] allImages,
        RawImage[] allRawImages
    )
    {
        // Turn all sub displays off
        inventorySpecificDisplay.SetActive(false);
        preTrainingSpecificDisplay.SetActive(false);
        preRaceSpecificDisplay.SetActive(false);
        cookingSpecificDisplay.SetActive(false);

        // Store Original icons 
        allRawImages.Extract(out RawImage background, out RawImage hat, out RawImage costume, out RawImage shoe);
        // Saved from the prefab before any inventory code swaps textures, so these are the
        // placeholder icons that every later reset goes back to.
        originalCostume = costume.texture;
        originalHat = hat.texture;
        originalShoe = shoe.texture;
        originalIconColour = costume.color;

        // Enable appropriate Context
        switch (context)
        {
            // Each case fills only the widgets of its own context; the default case leaves the
            // card with no context display.
            case DuckSelectionPanel.DuckSelectionPanelContext.Inventory:
                inventorySpecificDisplay.SetActive(true);
                PopulateInventorySection(allRawImages);
                break;
            case DuckSelectionPanel.DuckSelectionPanelContext.PreTrainingGame:
                preTrainingSpecificDisplay.SetActive(true);
                PopulatePreTrainingGameSection(allText, allImages, allRawImages);
                break;
            case DuckSelectionPanel.DuckSelectionPanelContext.PreRace:
                preRaceSpecificDisplay.SetActive(true);
                PopulatePreRaceSection(allText);
                break;
            case DuckSelectionPanel.DuckSelectionPanelContext.Cooking:
                cookingSpecificDisplay.SetActive(true);
                PopulateCookingSection(allImages);
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Updates one equipment icon after a change: a null material puts back the saved placeholder
    /// look, and any other material replaces the texture and is shown untinted in white. The slot
    /// is chosen by the item's runtime type, and a type that is not Hat, Costume or Shoe changes
    /// nothing.
    /// </summary>
    void PopulateInventorySection(RawImage[] allRawImages, Material material, InventoryItem item)
    {
        allRawImages.Extract(out RawImage background, out RawImage hat, out RawImage costume, out RawImage shoe);

        switch (item)
        {
            case Hat _:

                // IsUnityNull also counts a destroyed Material as null, so passing one resets the
                // slot.
                if (material.IsUnityNull())
                {
                    // Reset
                    hat.color = originalIconColour;
                    hat.texture = originalHat;
                    hat.material = null;
                }
                else
                {
                    // Update
                   hat.texture = null;
                   hat.material = material;
                   hat.color = Color.white;
                }
                break;
            case Costume _:

                if (material.IsUnityNull())
                {
                    // Reset
                    costume.color = originalIconColour;
                    costume.texture = originalCostume;
                    costume.material = null;
                }
                else
                {
                    // Update
                    costume.color = Color.white;
                    costume.texture = null;
                    costume.material = material;
                }
                break;
            case Shoe _:

                if (material.IsUnityNull())
                {
                    // Reset
                    shoe.color = originalIconColour;
                    shoe.texture = originalShoe;
                    shoe.material = null;
                }
                else
                {
                    // Update
                    shoe.color = Color.white;
                    shoe.texture = null;
                    shoe.material = material;
                }
                break;
        }
    }

    /// <summary>
    /// Sets each slot icon from the duck's current appearance; an item id of 0 or more counts as
    /// equipped, and a negative id shows the placeholder.
    /// </summary>
    void PopulateInventorySection(RawImage[] allRawImages)
    {
        allRawImages.Extract(out RawImage background, out RawImage hatIcon, out RawImage costumeIcon, out RawImage shoeIcon);
        
        // Set Hat icon
        if (duck.appearance.hat.id >= 0)
        {
            // Reset texture to null before assigning the new material
            hatIcon.texture = null;

            // The material arrives through a callback, so the icon's material is set whenever
            // TryCreateInventoryItemMaterial calls it, while the texture and white tint are set
            // right away.
            InventoryUIManager.TryCreateInventoryItemMaterial(duck.appearance.hat, (material) =>
            {
                hatIcon.material = material;
            });
            hatIcon.color = Color.white;        
        }
        else
        {
            // Reset
            hatIcon.color = originalIconColour;
            hatIcon.texture = originalHat;
            hatIcon.material = null;
        }

        // Set Costume icon
        if (duck.appearance.costume.id >= 0)
        {
            costumeIcon.color = Color.white;

            // Reset texture to null before assigning the new material
            costumeIcon.texture = null;

            // Create new material and assign
            InventoryUIManager.TryCreateInventoryItemMaterial(duck.appearance.costume, (material) =>
            {
                costumeIcon.material = material;
            });                
        }
        else
        {
            // Reset
            costumeIcon.color = originalIconColour;
            costumeIcon.texture = originalCostume;
            costumeIcon.material = null;
        }

        // Set Shoe icon
        if (duck.appearance.shoe.id >= 0)
        {
            shoeIcon.color = Color.white;

            // Reset texture to null before assigning the new material
            shoeIcon.texture = null;

            // Create new material and assign
            InventoryUIManager.TryCreateInventoryItemMaterial(duck.appearance.shoe, (material) =>
            {
                shoeIcon.material = material;
            });
        }
        else
        {
            // Reset
            shoeIcon.color = originalIconColour;
            shoeIcon.texture = originalShoe;
            shoeIcon.material = null;
        }
    }

    /// <summary>
    /// Public entry for inventory changes; it fetches the RawImages again, including inactive ones,
    /// so it can be called at any time after Populate.
    /// </summary>
    public void UpdateInventorySection(Material material, InventoryItem item)
    {
        var allRawImages = GetComponentsInChildren<RawImage>(true);
        PopulateInventorySection(allRawImages, material, item);
    }

    /// <summary>
    /// Shows the chosen training skill's icon, the duck's level in it, the XP earned within that
    /// level, and a progress bar.
    /// </summary>
    void PopulatePreTrainingGameSection(TextMeshProUGUI[] allText, Image[] allImages, RawImage[] allRawImages)
    {
        // Set Skill icon
        allRawImages.Extract(out RawImage background, out RawImage unevolved, out RawImage evolved, out RawImage question, out RawImage skillIconShadow, out RawImage skillIcon);
        // The same texture goes to both the icon and its shadow; both are set only when
        // GraphicsCache calls back.
        GraphicsCache.GetSkillIcon(trainingGameSkill, (texture) =>
        {
            skillIcon.texture = texture;
            skillIconShadow.texture = texture;
        });

        // Set level stats
        allText.Extract(out var titleText, out var levelText, out var xpText);
        // GetXp(level) is used as the XP at which a level starts; subtracting it from the skill's
        // total XP gives the progress within the current level.
        int currentLevel = duck.stats.GetLevel(trainingGameSkill);
        // Example: total 160 XP in a level that starts at 100 and ends at 250 gives 60 gained out
        // of a 150 threshold.
        float xpGained = duck.stats.GetXp(trainingGameSkill) - duck.stats.GetXp(currentLevel);
        float xpThreshold = duck.stats.GetXp(currentLevel + 1) - duck.stats.GetXp(currentLevel);

        levelText.text = currentLevel.ToString();
        // The gained XP is rounded down and the threshold rounded up, so the text never shows more
        // XP than the level needs.
        xpText.text = string.Format("{0}/{1}", (int)Mathf.Floor(xpGained), (int)Mathf.Ceil(xpThreshold));

        // Set level bar
        allImages.Extract(7, out Image barEnd, out Image barMiddle);
        // With the example above, 60/150 gives 0.4, a bar length of 54.4 and a bar end at 54.4 -
        // 63.5 = -9.1.
        var fraction = xpGained / xpThreshold; // between 0 and 1
        var newLength = ExtensionMethods.Lerp(fraction, 0f, 136);
        // Subtracting 63.5 turns the bar length into an x offset for the end cap, which sits at
        // -63.5 when the bar is empty and at 72.5 when full.
        barEnd.rectTransform.localPosition = Vector3.right * (newLength - 63.5f);
        barMiddle.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, newLength);
    }

    /// <summary>
    /// Every populate starts with the total-level view shown and the details hidden, matching
    /// detailedStatsVisible being false.
    /// </summary>
    void PopulatePreRaceSection(TextMeshProUGUI[] allText)
    {
        detailedStatsVisible = false;
        preRaceStatDetails.SetActive(false);
        preRaceTotalLevelInfo.SetActive(true);

        // Set reference
        allText.Extract(4, out TextMeshProUGUI totalLevelCount, out TextMeshProUGUI runningLevel, out TextMeshProUGUI swimmingLevel, out TextMeshProUGUI flyingLevel, out TextMeshProUGUI climbingLevel, out TextMeshProUGUI jumpingLevel, out TextMeshProUGUI glidingLevel, out TextMeshProUGUI energyLevel);

        // TotalLevel calc and set text
        int totalLevel = 0;
        // Sums the level of every value in the Duck.Skill enum, so a newly added skill counts
        // towards the total without changes here.
        foreach (var skill in Enum.GetValues(typeof(Duck.Skill)).Cast<Duck.Skill>())
        {
            totalLevel += duck.stats.GetLevel(skill);
        }
        totalLevelCount.text = totalLevel.ToString();

        // Detailed stats
        runningLevel.text = duck.stats.GetLevel(Duck.Skill.Running).ToString();
        swimmingLevel.text = duck.stats.GetLevel(Duck.Skill.Swimming).ToString();
        flyingLevel.text = duck.stats.GetLevel(Duck.Skill.Flying).ToString();
        climbingLevel.text = duck.stats.GetLevel(Duck.Skill.Climbing).ToString();
        jumpingLevel.text = duck.stats.GetLevel(Duck.Skill.Jumping).ToString();
        glidingLevel.text = duck.stats.GetLevel(Duck.Skill.Balancing).ToString();
        energyLevel.text = duck.stats.GetLevel(Duck.Skill.Energy).ToString();
    }

    /// <summary>
    /// Draws the energy and hunger bars from the duck's sleepiness and hunger, which map 0..1 onto
    /// 0..136 UI units, and sets both meal preview overlays to zero width.
    /// </summary>
    void PopulateCookingSection(Image[] allImages)
    {
        // The named images are picked from allImages by position, with 12 passed to Extract; the
        // same call appears in the three meal methods below.
        allImages.Extract(12, out Image energyMealEffectPreview, out Image energyBelt, out Image energyBarEnd, out Image energyBarMiddle, out Image hungerBelt, out Image background, out Image duckAvatarArea, out Image hungerMealEffectPreview, out Image detailsButton, out Image hungerBarEnd, out Image hungerBarMiddle);

        // Adjust hunger and energy bar
        var newEnergyLevel = ExtensionMethods.Lerp(duck.attributes.sleepiness, 0, 136);
        // Example: sleepiness 0.25 gives a length of 34 and an end cap at 34 - 63.5 = -29.5.
        energyBarEnd.rectTransform.localPosition = Vector3.right * (newEnergyLevel - 63.5f);
        energyBarMiddle.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, newEnergyLevel);

        var newHungerLevel = ExtensionMethods.Lerp(duck.attributes.hunger, 0, 136);
        hungerBarEnd.rectTransform.localPosition = Vector3.right * (newHungerLevel - 63.5f);
        hungerBarMiddle.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, newHungerLevel);

        // Set the size to 0
        energyMealEffectPreview.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, 0);
        hungerMealEffectPreview.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, 0);
        
        // Set animation
        energyMealEffectPreview.gameObject.Update(() =>
        {
            // |sin(5t)| goes from 0 to 1 and back every π/5 seconds (about 0.63 s), so the preview
            // pulses between purple and white.
            energyMealEffectPreview.color = ExtensionMethods.Lerp(Mathf.Abs(Mathf.Sin(Time.time * 5f)), new Color(0.62f, 0.28f, 0.77f), Color.white);
        });

        hungerMealEffectPreview.gameObject.Update(() =>
        {
            hungerMealEffectPreview.color = ExtensionMethods.Lerp(Mathf.Abs(Mathf.Sin(Time.time * 5f)), new Color(0.62f, 0.28f, 0.77f), Color.white);
        });
    }

    /// <summary>
    /// Tweens both preview overlays over 0.2 seconds from the duck's current level to the level
    /// after the meal, clamped to 1, with 149 units standing for a full bar.
    /// </summary>
    public void UpdateMealEffectPreview(Meal meal)
    {
        var allImages = GetComponentsInChildren<Image>(true);
        allImages.Extract(12, out Image energyMealEffectPreview, out Image energyBelt, out Image energyBarEnd, out Image energyBarMiddle, out Image hungerBelt, out Image background, out Image duckAvatarArea, out Image hungerMealEffectPreview, out Image detailsButton, out Image hungerBarEnd, out Image hungerBarMiddle);

        // The tween always starts from the current attribute value, not from the overlay's present
        // width.
        var energyPreviewStartPosition = 149f * duck.attributes.sleepiness;
        var hungerPreviewStartPosition = 149f * duck.attributes.hunger;

        Co.Animate(0.2f, (f) =>
        {
            // Example: hunger 0.6 with hungerRestored 0.5 clamps to 1, so that overlay grows from
            // 89.4 to 149.
            energyMealEffectPreview.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, ExtensionMethods.Lerp(f, energyPreviewStartPosition, 149f * ExtensionMethods.Clamp(duck.attributes.sleepiness + meal.hungerRestored, 0f, 1f)));
            hungerMealEffectPreview.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, ExtensionMethods.Lerp(f, hungerPreviewStartPosition, 149 * ExtensionMethods.Clamp(duck.attributes.hunger + meal.hungerRestored, 0f, 1f)));
        }, Co.Ease.In);
    }

    /// <summary>
    /// Shrinks both overlays to zero width, starting from whatever width they have now, so it also
    /// works partway through an UpdateMealEffectPreview tween.
    /// </summary>
    public void ResetMealEffectPreview()
    {
        var allImages = GetComponentsInChildren<Image>(true);
        allImages.Extract(12, out Image energyMealEffectPreview, out Image energyBelt, out Image energyBarEnd, out Image energyBarMiddle, out Image hungerBelt, out Image background, out Image duckAvatarArea, out Image hungerMealEffectPreview, out Image detailsButton, out Image hungerBarEnd, out Image hungerBarMiddle);

        // Read before the tween starts; reading the width inside the tween would make each frame
        // start from an already shrunk size.
        var energyPreviewStartPosition = energyMealEffectPreview.rectTransform.rect.width;
        var hungerPreviewStartPosition = hungerMealEffectPreview.rectTransform.rect.width;

        // Reset preview
        Co.Animate(0.2f, (f) =>
        {
            energyMealEffectPreview.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, ExtensionMethods.Lerp(f, energyPreviewStartPosition, 0));
            hungerMealEffectPreview.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, ExtensionMethods.Lerp(f, hungerPreviewStartPosition, 0));
        }, Co.Ease.In);
    }

    /// <summary>
    /// Writes the new energy and hunger into the duck and tweens both bars from their old lengths
    /// to the new ones over 0.2 seconds.
    /// </summary>
    public void ApplyMealEffect(float newEnergy, float newHunger)
    {
        var allImages = GetComponentsInChildren<Image>(true);
        allImages.Extract(12, out Image energyMealEffectPreview, out Image energyBelt, out Image energyBarEnd, out Image energyBarMiddle, out Image hungerBelt, out Image background, out Image duckAvatarArea, out Image hungerMealEffectPreview, out Image detailsButton, out Image hungerBarEnd, out Image hungerBarMiddle);

        // Set old values
        var oldEnergyLevel = ExtensionMethods.Lerp(duck.attributes.sleepiness, 0, 136);
        // The old lengths must be taken before the attributes are overwritten below, or the tween
        // would start and end at the same value.
        var oldHungerLevel = ExtensionMethods.Lerp(duck.attributes.hunger, 0, 136);

        // Set new values
        duck.attributes.sleepiness = newEnergy;
        // Changes the Duck object held by this card; the change is visible to anything else that
        // holds the same Duck.
        duck.attributes.hunger = newHunger;

        // Animate change
        Co.Animate(0.2f, (f) =>
        {
            // Each bar end follows the same length-minus-63.5 offset as in PopulateCookingSection,
            // so cap and middle stay aligned while the tween runs.
            energyBarEnd.rectTransform.localPosition = Vector3.right * (ExtensionMethods.Lerp(f, oldEnergyLevel, newEnergy * 136) - 63.5f);
            energyBarMiddle.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, ExtensionMethods.Lerp(f, oldEnergyLevel, newEnergy * 136));
            hungerBarEnd.rectTransform.localPosition = Vector3.right * (ExtensionMethods.Lerp(f, oldHungerLevel, newHunger * 136) - 63.5f);
            hungerBarMiddle.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, ExtensionMethods.Lerp(f, oldHungerLevel, newHunger * 136));
        }, Co.Ease.In);
    }

    /// <summary>
    /// Sets explicit controller navigation for the five buttons: left and right move within the
    /// card, and up and down move to the neighbouring card's name or select button.
    /// </summary>
    public void InitialiseNavigation(DuckSelectionPanel.DuckSelectionPanelContext context)
    {
        var allButtons = GetComponentsInChildren<Button>(true);

        // Extract
        allButtons.Extract(out Button nameBtn, out Button changeFirstBtn, out Button changeSecondBtn, out Button changeThirdBtn, out Button selectBtn);

        // In the inventory context, left from the name button goes to the first change button; in
        // other contexts it wraps to the select button.
        nameBtn.navigation = new Navigation
        {
            mode = Navigation.Mode.Explicit,
            selectOnLeft = context == DuckSelectionPanel.DuckSelectionPanelContext.Inventory ? changeFirstBtn : selectBtn,
            selectOnRight = selectBtn,
            selectOnUp = previousDuck.GetNavigationTarget(false),
            selectOnDown = nextDuck.GetNavigationTarget(false)
        };

        changeFirstBtn.navigation = new Navigation
        {
            mode = Navigation.Mode.Explicit,
            selectOnLeft = selectBtn,
            selectOnRight = changeSecondBtn,
            selectOnUp = previousDuck.GetNavigationTarget(false),
            selectOnDown = nextDuck.GetNavigationTarget(false)
        };

        changeSecondBtn.navigation = new Navigation
        {
            mode = Navigation.Mode.Explicit,
            selectOnLeft = changeFirstBtn,
            selectOnRight = changeThirdBtn,
            selectOnUp = previousDuck.GetNavigationTarget(false),
            selectOnDown = nextDuck.GetNavigationTarget(false)
        };

        changeThirdBtn.navigation = new Navigation
        {
            mode = Navigation.Mode.Explicit,
            selectOnLeft = changeSecondBtn,
            selectOnRight = selectBtn,
            selectOnUp = previousDuck.GetNavigationTarget(false),
            selectOnDown = nextDuck.GetNavigationTarget(false)
        };

        // Up and down from select go to the neighbours' select buttons, so vertical moves stay in
        // the same column.
        selectBtn.navigation = new Navigation
        {
            mode = Navigation.Mode.Explicit,
            selectOnLeft = context == DuckSelectionPanel.DuckSelectionPanelContext.Inventory ? changeThirdBtn : nameBtn,
            selectOnRight = context == DuckSelectionPanel.DuckSelectionPanelContext.Inventory ? changeSecondBtn : nameBtn,
            selectOnUp = previousDuck.GetNavigationTarget(true),
            selectOnDown = nextDuck.GetNavigationTarget(true)
        };
    }

    /// <summary>
    /// Tells a neighbouring card where a vertical move should land: the select button when coming
    /// from a select button, otherwise the name button.
    /// </summary>
    public Selectable GetNavigationTarget(bool fromPickButton)
    {
        var allButtons = GetComponentsInChildren<Button>(true);

        // Extract
        allButtons.Extract(out Button nameBtn, out Button _, out Button cBtn, out Button _, out Button selectBtn);

        // The same button order as in InitialiseNavigation: the first Button is the name button
        // and the fifth is the select button.
        return fromPickButton ? selectBtn : nameBtn;
    }

    /// <summary>
    /// Cross-fades between the total-level view and the per-skill details; the allText array comes
    /// from Populate, so indices 3 and 4 are the total-level labels found there.
    /// </summary>
    void ToggleDetailedStats(TextMeshProUGUI[] allText)
    {
        // Guard against re-entry: a click during the 0.2-second fade is dropped, not queued.
        if (animatingStats) return;
        animatingStats = true;

        detailedStatsVisible = !detailedStatsVisible;

        if (detailedStatsVisible)
        {
            // Showing fades the total-level labels to zero alpha, then sets the details to full
            // alpha before swapping which object is active.
            Co.Animate(0.2f, (f) =>
            {
                allText[4].color = new Color(allText[4].color.r, allText[4].color.g, allText[4].color.b, 1 - f);
                allText[3].color = new Color(allText[3].color.r, allText[3].color.g, allText[3].color.b, 1 - f);
            }, Co.Ease.Linear)
                .Then(() =>
                {
                    // Set color
                    preRaceStatDetails.GetComponentsInChildren<UnityEngine.UI.RawImage>().ToList().ForEach(skillIcon =>
                    {
                        skillIcon.color = new Color(1f, 1f, 1f, 1f);
                    });
                    preRaceStatDetails.GetComponentsInChildren<TextMeshProUGUI>().ToList().ForEach(text =>
                    {
                        text.color = new Color(text.color.r, text.color.g, text.color.b, 1f);
                    });

                    // Toggle on
                    preRaceTotalLevelInfo.SetActive(false);
                    preRaceStatDetails.SetActive(true);
                    animatingStats = false;
                });
        }
        else
        {
            // Hiding fades the details out first; the total-level labels are set back to full
            // alpha only in the final step, just before they are shown again.
            Co.Animate(0.2f, (f) =>
            {
                preRaceStatDetails.GetComponentsInChildren<UnityEngine.UI.RawImage>().ToList().ForEach(skillIcon =>
                {
                    skillIcon.color = new Color(1f, 1f, 1f, 1f - f);
                });
                preRaceStatDetails.GetComponentsInChildren<TextMeshProUGUI>().ToList().ForEach(text =>
                {
                    text.color = new Color(text.color.r, text.color.g, text.color.b, 1f - f);
                });
            }, Co.Ease.Linear)
                .Then(() =>
                {
                    // Set color
                    allText[4].color = new Color(allText[4].color.r, allText[4].color.g, allText[4].color.b, 1f);
                    allText[3].color = new Color(allText[3].color.r, allText[3].color.g, allText[3].color.b, 1f);
                    
                    // Toggle off
                    preRaceTotalLevelInfo.SetActive(true);
                    preRaceStatDetails.SetActive(false);
                    // Cleared only after the swap, so the next click always starts from a fully
                    // settled state.
                    animatingStats = false;
                });
        }
    }
}
