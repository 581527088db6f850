/*
 * Sets up one clothes shop scene that can act as a hat, costume or shoe shop, chosen by a static
 * type that is set before the component wakes. Inspector fields hold one set of scene objects
 * shared by all three shops, plus a separate set for each shop; private properties pick out the
 * set that matches the current type. On Awake the mannequin gets a new appearance and one concrete
 * shop manager component from the Shops namespace is added. InitShopManager then fills that
 * manager from both sets, and only the chosen shop's backgrounds and shopkeeper are left active.
 * SetShopType must run before Awake for its choice to reach that instance.
 */
using System.Collections.Generic;
using TMPro;
using Shops;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Holds no shop behaviour of its own; it selects a shop variant and passes Inspector references
/// into the added shop manager.
/// </summary>
public class ClothesShopManager : MonoBehaviour
{
    /// <summary>
    /// Each value picks one group of Inspector fields through the private properties below.
    /// </summary>
    public enum ClothesShopType
    {
        Hat,
        Costume,
        Shoe
    }

    /// <summary>
    /// Static, so the value outlives any single instance and is read by whichever instance wakes
    /// next, and it stays set until changed again. It starts as Shoe, so a scene loaded with no
    /// earlier SetShopType call opens as the shoe shop.
    /// </summary>
    private static ClothesShopType clothesShopType = ClothesShopType.Shoe;
    /// <summary>
    /// Each private property from here down follows one pattern: it reads clothesShopType at the
    /// moment of the call and returns the matching hat, costume or shoe field, and any value other
    /// than Hat or Costume falls through to the shoe field. For example, after SetShopType(Costume)
    /// this returns costumeShopKeeper.
    /// </summary>
    private GameObject shopKeeper
    {
        get
        {
            switch (clothesShopType)
            {
                case ClothesShopType.Hat :
                    return hatShopKeeper;
                case ClothesShopType.Costume :
                    return costumeShopKeeper;
                default :
                    return shoeShopKeeper;
            }
        }
    }
    /// <summary>
    /// Has an explicit Shoe case as well as the default, but both return the shoe field, so it
    /// behaves like the other properties.
    /// </summary>
    private Image shopkeeperBlinkingEyes
    {
        get
        {
            switch (clothesShopType)
            {
                case ClothesShopType.Hat :
                    return hatShopkeeperBlinkingEyes;
                case ClothesShopType.Costume :
                    return costumeShopkeeperBlinkingEyes;
                case ClothesShopType.Shoe :
                    return shoeShopkeeperBlinkingEyes;
                default :
                    return shoeShopkeeperBlinkingEyes;
            }
        }
    }
    private Image shopkeeperOpenMouth
    {
        get
        {
            switch (clothesShopType)
            {
                case ClothesShopType.Hat :
                    return hatShopkeeperOpenMouth;
                case ClothesShopType.Costume :
                    return costumeShopkeeperOpenMouth;
                case ClothesShopType.Shoe :
                    return shoeShopkeeperOpenMouth;
                default :
                    return shoeShopkeeperOpenMouth;
            }
        }
    }
    /// <summary>
    /// InitShopManager uses this to decide whether a closed-mouth image is handed over at all.
    /// </summary>
    private bool useClosedMouth
    {
        get
        {
            switch (clothesShopType)
            {
                case ClothesShopType.Hat :
                    return hatUseClosedMouth;
                case ClothesShopType.Costume :
                    return costumeUseClosedMouth;
                default :
                    return shoeUseClosedMouth;
            }
        }
    }
    
    private Image shopkeeperClosedMouth
    {
        get
        {
            switch (clothesShopType)
            {
                case ClothesShopType.Hat :
                    return hatShopkeeperClosedMouth;
                case ClothesShopType.Costume :
                    return costumeShopkeeperClosedMouth;
                default :
                    return shoeShopkeeperClosedMouth;
            }
        }
    }

    /// <summary>
    /// The day and night backgrounds are passed to the manager together; Awake also toggles both on
    /// or off as a pair.
    /// </summary>
    private SpriteRenderer shopBackgroundDay
    {
        get
        {
            switch (clothesShopType)
            {
                case ClothesShopType.Hat :
                    return hatShopBackgroundDay;
                case ClothesShopType.Costume :
                    return costumeShopBackgroundDay;
                default :
                    return shoeShopBackgroundDay;
            }
        }
    }

    private SpriteRenderer shopBackgroundNight
    {
        get
        {
            switch (clothesShopType)
            {
                case ClothesShopType.Hat :
                    return hatShopBackgroundNight;
                case ClothesShopType.Costume :
                    return costumeShopBackgroundNight;
                default :
                    return shoeShopBackgroundNight;
            }
        }
    }

    private MeshRenderer itemDetailsPreviewRenderer
    {
        get
        {
            switch (clothesShopType)
            {
                case ClothesShopType.Hat :
                    return hatItemDetailsPreviewRenderer;
                case ClothesShopType.Costume :
                    return costumeItemDetailsPreviewRenderer;
                default:
                    return shoeItemDetailsPreviewRenderer;
            }
        }
    }

    private string shopName
    {
        get
        {
            switch (clothesShopType)
            {
                case ClothesShopType.Hat :
                    return hatShopName;
                case ClothesShopType.Costume :
                    return costumeShopName;
                default :
                    return shoeShopName;
            }
        }
    }

    private string shopkeeperName
    {
        get
        {
            switch (clothesShopType)
            {
                case ClothesShopType.Hat :
                    return hatShopkeeperName;
                case ClothesShopType.Costume :
                    return costumeShopkeeperName;
                default :
                    return shoeShopkeeperName;
            }
        }
    }

    private Color dialogueHighlightColour
    {
        get
        {
            switch (clothesShopType)
            {
                case ClothesShopType.Hat :
                    return hatDialogueHighlightColour;
                case ClothesShopType.Costume :
                    return costumeDialogueHighlightColour;
                default :
                    return shoeDialogueHighlightColour;
            }
        }
    }

    /// <summary>
    /// Returns the Inspector array itself, so the manager receives the same array object, not a
    /// copy.
    /// </summary>
    private VoiceClip[] voiceClips
    {
        get
        {
            switch (clothesShopType)
            {
                case ClothesShopType.Hat :
                    return hatVoiceClips;
                case ClothesShopType.Costume :
                    return costumeVoiceClips;
                default :
                    return shoeVoiceClips;
            }
        }
    }
    
    /// <summary>
    /// The four tier properties return the Inspector lists themselves. Since List&lt;int&gt; is a
    /// reference type, the shop manager ends up holding the same list objects, and edits made
    /// through either side are visible to both.
    /// </summary>
    private List<int> tierOneItemIds
    {
        get
        {
            switch (clothesShopType)
            {
                case ClothesShopType.Hat :
                    return hatTierOneItemIds;
                case ClothesShopType.Costume :
                    return costumeTierOneItemIds;
                default :
                    return shoeTierOneItemIds;
            }
        }
    }
    
    private List<int> tierTwoItemIds
    {
        get
        {
            switch (clothesShopType)
            {
                case ClothesShopType.Hat :
                    return hatTierTwoItemIds;
                case ClothesShopType.Costume :
                    return costumeTierTwoItemIds;
                default :
                    return shoeTierTwoItemIds;
            }
        }
    }
    
    private List<int> tierThreeItemIds
    {
        get
        {
            switch (clothesShopType)
            {
                case ClothesShopType.Hat :
                    return hatTierThreeItemIds;
                case ClothesShopType.Costume :
                    return costumeTierThreeItemIds;
                default :
                    return shoeTierThreeItemIds;
            }
        }
    }
    
    private List<int> tierFourItemIds
    {
        get
        {
            switch (clothesShopType)
            {
                case ClothesShopType.Hat :
                    return hatTierFourItemIds;
                case ClothesShopType.Costume :
                    return costumeTierFourItemIds;
                default :
                    return shoeTierFourItemIds;
            }
        }
    }

    #region Inspector Variables

    /// <summary>
    /// Fields from here to the Hat Shop header are shared by all three shop types and are copied
    /// unchanged into whichever shop manager is created.
    /// </summary>
    public GameObject counter;
    public GameObject dialogueBubble;
    public CanvasGroup controlsCanvasGroup;
    public TextMeshProUGUI coinCount;
    public ButtonMivoza exitButton;

    public Sprite exitButtonCondensedSprite;

    public AudioClip cashRegisterSound;

    public GameObject shelfParent;
    public GameObject tierOneShelf;
    public GameObject tierTwoShelf;
    public GameObject tierThreeShelf;
    public GameObject tierFourShelf;

    public Transform smokeParticlesTransform;

    public Button tierUpButton;
    public Button tierDownButton;

    public GameObject itemDetailsWindow;
    public TextMeshProUGUI itemDetailsTitle;
    public TextMeshProUGUI itemDetailsDescription;
    public CanvasGroup itemDetailsBuyButtonCanvasGroup;
    public Button itemDetailsBuyButton;
    public GameObject itemDetailsRunningStat;
    public GameObject itemDetailsSwimmingStat;
    public GameObject itemDetailsFlyingStat;
    public GameObject itemDetailsClimbingStat;
    public GameObject itemDetailsJumpingStat;
    public GameObject itemDetailsBalancingStat;

    /// <summary>
    /// Per-shop fields start here; only the group for the active type reaches the shop manager.
    /// Awake still calls SetActive on the backgrounds and shopkeeper of all three groups, so those
    /// objects must be assigned for every shop.
    /// </summary>
    [Header ("Hat Shop")]
    public GameObject hatShopKeeper;
    public Image hatShopkeeperBlinkingEyes;

    public Image hatShopkeeperOpenMouth;

    /// <summary>
    /// When false, hatShopkeeperClosedMouth is never handed to the shop manager and may be left
    /// empty.
    /// </summary>
    public bool hatUseClosedMouth;
    public Image hatShopkeeperClosedMouth;

    public SpriteRenderer hatShopBackgroundDay;
    public SpriteRenderer hatShopBackgroundNight;

    public MeshRenderer hatItemDetailsPreviewRenderer;

    public string hatShopName;
    public string hatShopkeeperName;
    public Color hatDialogueHighlightColour;

    public VoiceClip[] hatVoiceClips;

    public List<int> hatTierOneItemIds;
    public List<int> hatTierTwoItemIds;
    public List<int> hatTierThreeItemIds;
    public List<int> hatTierFourItemIds;

    [Header ("Costume Shop")]
    public GameObject costumeShopKeeper;

    public Image costumeShopkeeperBlinkingEyes;

    public Image costumeShopkeeperOpenMouth;

    /// <summary>
    /// Same role as hatUseClosedMouth, for the costume shopkeeper.
    /// </summary>
    public bool costumeUseClosedMouth;
    public Image costumeShopkeeperClosedMouth;

    public SpriteRenderer costumeShopBackgroundDay;
    public SpriteRenderer costumeShopBackgroundNight;

    public MeshRenderer costumeItemDetailsPreviewRenderer;
    
    public string costumeShopName;
    public string costumeShopkeeperName;
    public Color costumeDialogueHighlightColour;

    public VoiceClip[] costumeVoiceClips;

    public List<int> costumeTierOneItemIds;
    public List<int> costumeTierTwoItemIds;
    public List<int> costumeTierThreeItemIds;
    public List<int> costumeTierFourItemIds;

    [Header ("Shoe Shop")]
    public GameObject shoeShopKeeper;

    public Image shoeShopkeeperBlinkingEyes;

    public Image shoeShopkeeperOpenMouth;

    /// <summary>
    /// Same role as hatUseClosedMouth, for the shoe shopkeeper.
    /// </summary>
    public bool shoeUseClosedMouth;
    public Image shoeShopkeeperClosedMouth;

    public SpriteRenderer shoeShopBackgroundDay;
    public SpriteRenderer shoeShopBackgroundNight;
    
    public MeshRenderer shoeItemDetailsPreviewRenderer;

    public string shoeShopName;
    public string shoeShopkeeperName;
    public Color shoeDialogueHighlightColour;

    public VoiceClip[] shoeVoiceClips;
    
    public List<int> shoeTierOneItemIds;
    public List<int> shoeTierTwoItemIds;
    public List<int> shoeTierThreeItemIds;
    public List<int> shoeTierFourItemIds;

    /// <summary>
    /// Shared by every shop type even though, in the Inspector, it appears under the Shoe Shop
    /// header, because a Header attribute groups all fields that follow it.
    /// </summary>
    public Avatar mannequinAvatar;
    public AudioClip whooshSound;

    #endregion

    /// <summary>
    /// Runs once per instance and reads clothesShopType only here and in the calls it makes, so
    /// later SetShopType calls do not change this shop.
    /// </summary>
    private void Awake()
    {
        // Applied before any shop manager is added, so the mannequin starts from a newly
        // constructed Duck.Appearance.
        mannequinAvatar.SetAppearance(new Duck.Appearance());

        // Only the local matching the current type is assigned; the other two stay null and are
        // not used afterwards.
        Shops.HatShopManager hatShopManager = null;
        Shops.CostumeShopManager costumeShopManager = null;
        Shops.ShoeShopManager shoeShopManager = null;

        // The three checks are independent ifs on the same value, so for each of the three named
        // types exactly one branch adds a component. Fields are filled in only after AddComponent
        // returns; Unity runs the new component's Awake inside AddComponent on an active object,
        // so that Awake cannot rely on them, while Start runs later.
        if (clothesShopType == ClothesShopType.Hat)
        {
            hatShopManager = gameObject.AddComponent<Shops.HatShopManager>();
            InitShopManager(hatShopManager);
        }

        if (clothesShopType == ClothesShopType.Costume)
        {
            costumeShopManager = gameObject.AddComponent<Shops.CostumeShopManager>();
            InitShopManager(costumeShopManager);
        }

        if (clothesShopType == ClothesShopType.Shoe)
        {
            shoeShopManager = gameObject.AddComponent<Shops.ShoeShopManager>();
            InitShopManager(shoeShopManager);
        }
        
        // Shows only the selected shop. For example, with type Costume the three costume objects
        // are activated and the six hat and shoe objects are deactivated.
        hatShopBackgroundDay.gameObject.SetActive(clothesShopType == ClothesShopType.Hat);
        hatShopBackgroundNight.gameObject.SetActive(clothesShopType == ClothesShopType.Hat);
        hatShopKeeper.SetActive(clothesShopType == ClothesShopType.Hat);
        costumeShopBackgroundDay.gameObject.SetActive(clothesShopType == ClothesShopType.Costume);
        costumeShopBackgroundNight.gameObject.SetActive(clothesShopType == ClothesShopType.Costume);
        costumeShopKeeper.SetActive(clothesShopType == ClothesShopType.Costume);
        shoeShopBackgroundDay.gameObject.SetActive(clothesShopType == ClothesShopType.Shoe);
        shoeShopBackgroundNight.gameObject.SetActive(clothesShopType == ClothesShopType.Shoe);
        shoeShopKeeper.SetActive(clothesShopType == ClothesShopType.Shoe);
    }

    /// <summary>
    /// Only stores the type; callers must set it before the scene's ClothesShopManager wakes.
    /// </summary>
    public static void SetShopType(ClothesShopType type)
    {
        clothesShopType = type;
    }
    
    /// <summary>
    /// Generic over the item type, so one routine can fill the hat, costume or shoe manager through
    /// their common EquippableShopManager&lt;T&gt; base. It only assigns references and values. The
    /// shop-specific ones come from the properties above, so they follow clothesShopType as it is
    /// when the method is called.
    /// </summary>
    private void InitShopManager <T> (Shops.EquippableShopManager <T> shopManager) where T : EquippableItem
    {
        shopManager.counter = counter;
        shopManager.dialogueBubble = dialogueBubble;
        shopManager.controlsCanvasGroup = controlsCanvasGroup;
        shopManager.coinCount = coinCount;
        shopManager.exitButton = exitButton;
        shopManager.exitButtonCondensedSprite = exitButtonCondensedSprite;
        shopManager.cashRegisterSound = cashRegisterSound;

        // From here on, values are mixed: backgrounds, shopkeeper parts, names, colour, voices and
        // tier lists come from the per-shop properties; the rest are the shared fields.
        shopManager.backgroundDay = shopBackgroundDay;
        shopManager.backgroundNight = shopBackgroundNight;

        // Shelves
        shopManager.shelfParent = shelfParent;
        // Each shelf object is shared, so the same four shelves are used whichever shop is active;
        // the tier item id lists assigned further down differ per shop.
        shopManager.tierOneShelf = tierOneShelf;
        shopManager.tierTwoShelf = tierTwoShelf;
        shopManager.tierThreeShelf = tierThreeShelf;
        shopManager.tierFourShelf = tierFourShelf;

        // Smoke
        shopManager.smokeParticlesTransform = smokeParticlesTransform;

        // Tier switching
        shopManager.tierUpButton = tierUpButton;
        shopManager.tierDownButton = tierDownButton;

        // Item Details
        shopManager.itemDetailsWindow = itemDetailsWindow;
        shopManager.itemDetailsTitle = itemDetailsTitle;
        shopManager.itemDetailsDescription = itemDetailsDescription;
        shopManager.itemDetailsBuyButtonCanvasGroup = itemDetailsBuyButtonCanvasGroup;
        shopManager.itemDetailsBuyButton = itemDetailsBuyButton;
        shopManager.itemDetailsRunningStat = itemDetailsRunningStat;
        shopManager.itemDetailsSwimmingStat = itemDetailsSwimmingStat;
        shopManager.itemDetailsFlyingStat = itemDetailsFlyingStat;
        shopManager.itemDetailsClimbingStat = itemDetailsClimbingStat;
        shopManager.itemDetailsJumpingStat = itemDetailsJumpingStat;
        shopManager.itemDetailsBalancingStat = itemDetailsBalancingStat;

        // Shopkeeper
        shopManager.shopkeeper = shopKeeper;
        // These shopkeeper parts come from the group selected by clothesShopType.
        shopManager.shopkeeperBlinkingEyes = shopkeeperBlinkingEyes;
        shopManager.shopkeeperOpenMouth = shopkeeperOpenMouth;
        shopManager.useClosedMouth = useClosedMouth;
        // When the flag is false, this method leaves the manager's closed-mouth field unassigned.
        if (useClosedMouth)
            shopManager.shopkeeperClosedMouth = shopkeeperClosedMouth;

        // Item Details
        shopManager.itemDetailsPreviewRenderer = itemDetailsPreviewRenderer;

        //Shop Info
        shopManager.shopName = shopName;
        shopManager.shopkeeperName = shopkeeperName;
        // The highlight colour is taken from the active shop's group, like the names above it.
        shopManager.dialogueHighlightColour = dialogueHighlightColour;

        // Voices
        shopManager.voiceClips = voiceClips;

        // Shelves 2.0
        shopManager.tierOneItemIds = tierOneItemIds;
        // Each tier list is handed over by reference, as noted on the tier properties.
        shopManager.tierTwoItemIds = tierTwoItemIds;
        shopManager.tierThreeItemIds = tierThreeItemIds;
        shopManager.tierFourItemIds = tierFourItemIds;
        // The same Avatar whose appearance Awake reset, so the manager starts with a freshly set
        // mannequin.
        shopManager.mannequinAvatar = mannequinAvatar;
        shopManager.whooshSound = whooshSound; 
    }
}
