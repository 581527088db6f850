/*
 * Runs the prize-reveal scene for a chest whose rarity and prizes sit in static fields, filled by
 * PopulatePrizes before the scene loads or replaced by the debug fields in Start. Start pauses
 * visuals, builds one hidden icon per prize at the chest's screen position, and plays the intro.
 * Once the intro sets canOpen, the first click in Update starts the opening sequence: camera
 * dolly, chest animation, VFX burst, icons fanned out, winnings banner and Done button. Only when
 * that banner sequence finishes is canLeaveScene set, so Done, Select or Cancel can load the
 * tournament or the current area. OnDestroy unpauses visuals.
 */
using System;
using System.Collections.Generic;
using Overworld;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Mivoza;

namespace PrizeRevealScene
{
    public class PrizeRevealManager : MonoBehaviour
    {
        public enum PrizeType
        {
            Costume,
            Hat,
            Shoe,
            Fish,
            Crop,
            Currency,
            MaterialItem
        }

        /// <summary>
        /// Small, Medium and Large share values with Common, Uncommon and Rare, so they are the
        /// same rarities; the VFX manager's &gt;= tests depend on this declaration order.
        /// </summary>
        public enum PrizeRarity
        {
            Common,
            Uncommon,
            Rare,
            SuperRare,
            Small = Common,
            Medium = Uncommon,
            Large = Rare
        }


        /// <summary>
        /// SerializeReference lets the item field keep its runtime subclass when serialized, which
        /// the StackableItem and type-based background checks rely on.
        /// </summary>
        [Serializable]
        public class Prize
        {
            [SerializeReference, SerializeField]
            public InventoryItem item;
            public string GetLabel()
            {
                // An empty slot shows the "Select item:" prompt instead of an item name.
                if (item == null)
                    return "Select item:";
                return "Item (" + item.name + ")";
            }
        }
        
        /// <summary>
        /// Checked and cleared in OnDoneButtonClick, so it affects only the next exit from this
        /// scene.
        /// </summary>
        public static bool returnToTournament;


        public PrizeRevealVFXManager vfxManager;
        public GameObject cameraObject;
        public GameObject treasureChest;
        public Canvas prizeIconCanvas;
        public Image congratulationsImage;
        public TapToReveal tapToRevealBubble;
        public RectTransform yourWinningsBanner;
        public Button doneButton;
        public GameObject prizeIcon;

        [Header("Animation Curves")]
        public AnimationCurve cameraSpinAnimationCurve;
        public AnimationCurve congratulationsPopAnimationCurve;

        [Header("Prize Backgrounds")]
        public Texture2D normalPrizeBackground;
        public Texture2D costumePrizeBackground;
        public Texture2D hatPrizeBackground;
        public Texture2D shoePrizeBackground;
        public Texture2D specialPrizeBackground;

        /// <summary>
        /// Static, so it outlives scene loads and is shared by PopulatePrizes, Start and
        /// AddPrizesToInventory.
        /// </summary>
        public static PrizeRarity rarity;
        // The prizes the player is set to receive.
        public static List<Prize> prizes;
        
        public AudioClip openSound;
        
        [Header("Debug Mode")]
        public bool debug;
        public PrizeRarity debugRarity;
        public List<Prize> debugPrizes;

        /// <summary>
        /// Holds one icon per prize, in the same order as prizes, and is filled in Start.
        /// </summary>
        List<GameObject> prizeIconObjects;
        Animator treasureChestAnimator;

        /// <summary>
        /// canOpen opens the click window after the intro, hasClicked makes the opening sequence
        /// run once, and canLeaveScene gates leaving until the Done button has finished scaling in.
        /// </summary>
        bool canOpen;
        bool hasClicked;
        bool canLeaveScene;

        /// <summary>
        /// This is the chest's position in main-camera screen space, and it becomes the start
        /// position of every icon on the canvas.
        /// </summary>
        Vector2 prizeIconOrigin;
        public Transform[] starsClockwise;
        public Transform[] starsAnticlockwise;
        Vector3 titlePosition;
        float bobAmount;
        bool wobble;
        bool bobWinnings;

        void Start()
        {
            // Clears both tournament mode flags on entering the reveal.
            Tournament.inChampionRace = false;
            Tournament.inQualifiers = false;

            // Always use the debug rarity and prizes if we're in debug mode.
            if (debug)
            {
                rarity = debugRarity;
                prizes = debugPrizes;
            }
            // Reset in OnDestroy, so visuals stay paused for the whole scene.
            TimeManager.instance.pauseVisuals = true;

            treasureChestAnimator = treasureChest.GetComponent<Animator>();

            canOpen = false;
            hasClicked = false;
            canLeaveScene = false;

            vfxManager.SetRarity(rarity);
            prizeIconOrigin = Mivoza.CameraFinder.main.WorldToScreenPoint(this.treasureChest.transform.position);
            doneButton.onClick.AddListener(OnDoneButtonClick);
            doneButton.enabled = true;

            // On Start, hide all prize icon UI and replace the backgrounds with the appropriate textures.
            // The prize icon textures will be replaced when their animation is triggered.
            prizeIconObjects = new List<GameObject>();
            // prizes must be set here, because a null list throws before any icon is built.
            foreach (var prize in prizes)
            {
                var newPrizeIcon = Instantiate(this.prizeIcon, prizeIconCanvas.transform);
                newPrizeIcon.transform.position = prizeIconOrigin;
                // Zero scale keeps the icon invisible until TriggerPrizeIconAnimation scales it
                // from 0 to 1.
                newPrizeIcon.transform.localScale = Vector3.zero;

                var titleText = prize.item.name;
                // An item named "Coin" is shown as "Coins".
                if (titleText == "Coin")
                    titleText += "s";
                // Depends on the icon prefab's child order: the first TextMeshPro is the title and
                // the second is the stack count, left empty for items that are not stackable.
                newPrizeIcon.GetComponentsInChildren<TextMeshProUGUI>()[0].text = titleText;
                newPrizeIcon.GetComponentsInChildren<TextMeshProUGUI>()[1].text =
                    prize.item is StackableItem ? ((StackableItem) prize.item).stackCount.ToString() : "";
                // The first RawImage is the type-based background and the second holds the item's
                // own icon.
                newPrizeIcon.GetComponentsInChildren<RawImage>()[0].texture =
                    GetBackgroundForPrize(prize.item);
                InitialiseIcon(newPrizeIcon.GetComponentsInChildren<RawImage>()[1], prize);

                // The icon stays inactive until its launch animation passes 0.25.
                newPrizeIcon.SetActive(false);
                prizeIconObjects.Add(newPrizeIcon);
            }

            // Moving the banner to last sibling draws it above the icons just added to the canvas.
            yourWinningsBanner.SetAsLastSibling();

            PlayOnLoadAnimation();
            congratulationsImage.transform.position = titlePosition;
        }

        void OnDestroy()
        {
            TimeManager.instance.pauseVisuals = false;   
        }

        /// <summary>
        ///     Add the prizes to the player's inventory. Done here to give visual time for the loot chest to be added.
        /// </summary>
        public static void AddPrizesToInventory()
        {
            // An empty or null list logs an error and adds nothing.
            if (prizes == null || prizes.Count == 0)
            {
                Debug.LogError("No prizes to give");
                return;
            }

            foreach (var prize in prizes)
            {
                Inventory.AddItem(prize.item);
                Debug.Log("ADD PRIZE " +prize.item.name);
            }
        }

        void Update()
        {
            // Select and Cancel are checked before the click gate on every frame, and
            // OnDoneButtonClick ignores them until canLeaveScene is set.
            if (GameInputManager.GetKeyDown(GameInputManager.Control.Select) ||
                GameInputManager.GetKeyDown(GameInputManager.Control.Cancel))
            {
                OnDoneButtonClick();
            }

            // Because of this early return, the stars spin only between canOpen and the click.
            if (hasClicked || !canOpen)
                return;

            if (GameInputManager.GetKeyDown(GameInputManager.Control.SelectOrLeftMouse))
            {
                hasClicked = true;
                PlayOpenAnimation();
            }
            
            foreach(var star in starsClockwise)
                star.SetRotation(-Time.timeSinceLevelLoad * 20);
            foreach(var star in starsAnticlockwise)
                star.SetRotation(Time.timeSinceLevelLoad * 20);
        }

        void LateUpdate()
        {
            congratulationsImage.transform.Float(Vector3.zero, 5, 2);
            if(bobWinnings)
            {
                // Bobs around y 350, where TriggerYourWinningsAnimation lands the banner;
                // bobAmount grows by 30 per second up to 10, so from 0 the swing reaches full size
                // in about a third of a second.
                yourWinningsBanner.SetLocalPosY(350 + Mathf.Sin(Time.time * 5) * bobAmount);
                bobAmount = Mathf.Min(bobAmount + Time.deltaTime*30, 10);
            }
            
        }
        
        /// <summary>
        /// Stores the list reference itself, so later changes to chestPrizes show up here.
        /// </summary>
        public static void PopulatePrizes(PrizeRarity chestRarity, List<Prize> chestPrizes)
        {
            rarity = chestRarity;
            prizes = chestPrizes;
        }

        /// <summary>
        /// Locate an appropriate background for the prize type.
        /// </summary>
        /// <param name="item">The prize item.</param>
        Texture2D GetBackgroundForPrize(InventoryItem item)
        {
            // Cases are tested in order, and anything that matches none of them, null included,
            // gets the normal background.
            switch (item) {
                case Costume _: return costumePrizeBackground;
                case Hat _: return hatPrizeBackground;
                case Shoe _: return shoePrizeBackground;
                case SpecialItem _: return specialPrizeBackground;
                default: return normalPrizeBackground;
            }
        }

        void InitialiseIcon(RawImage rawImage, Prize prize)
        {
            // If a material can be built for the item, it is applied; otherwise the icon falls
            // back to the item's sprite texture through the callback.
            if (!InventoryUIManager.TryCreateInventoryItemMaterial(prize.item,
                    material => rawImage.material = material))
                prize.item.GetIcon(s => rawImage.texture = s.texture);
        }

        /// <summary>
        /// Called when the Done button is pressed, can only happen when the icons are visible.
        /// </summary>
        void OnDoneButtonClick()
        {
            // Does nothing until the banner sequence sets canLeaveScene.
            if (canLeaveScene)
            {
                if (returnToTournament)
                {
                    Mivoza.Transition.ToScene("Tournament");
                    // Cleared after the transition is requested, so a later reveal returns to the
                    // area unless the flag is set again.
                    returnToTournament = false;
                }
                else
                {
                    // Loads the scene of the area stored in the save profile.
                    Mivoza.Transition.ToScene(WorldMap.GetSceneName(SaveData.profile.currentArea));
                }
            }
        }
        
        // On load, just trigger the "TAP TO REVEAL" animation.
        void PlayOnLoadAnimation()
        { 
            // Hides everything that appears later so the intro starts with only the chest and the
            // title.
            tapToRevealBubble.HideImmediately();
            yourWinningsBanner.gameObject.SetActive(false);
            doneButton.gameObject.SetActive(false);
            
            // The title pops over 0.5 s along the curve, then the bubble fades in, and canOpen
            // follows 0.25 s later, so clicks during the pop are ignored.
            Mivoza.Co.Animate(0.5f, t =>
                congratulationsImage.rectTransform.SetScaleXYZ(t),
                congratulationsPopAnimationCurve).Then(() =>
            {
                tapToRevealBubble.FadeIn();
                wobble = true;
            }).Wait(0.25f).Then(() =>
            {
                canOpen = true;
            });
        }

        /// <summary>
        /// Called when the player clicks to open the chest.
        /// </summary>
        void PlayOpenAnimation()
        {
            var opener = Mivoza.SFX.PlayClip(openSound);
            // The open sound follows the music volume setting, not a sound-effect volume.
            opener.volume = SaveData.settings.musicVolume;
            
            tapToRevealBubble.FadeOut();
            treasureChestAnimator.SetTrigger("StopShaking");

            var startCameraPosition = cameraObject.transform.position;
            var startCameraAngle = Mathf.Sqrt(startCameraPosition.x * startCameraPosition.x +
                                              startCameraPosition.z * startCameraPosition.z);

            // Fade out the "Congratulations" text, camera dolly up, then trigger the Open animation.
            Mivoza.Co.Animate(0.5f, t =>
            {
                congratulationsImage.SetAlpha(1-t);
            }, Mivoza.Co.Ease.Out);
            // Timeline from the click: the title fades over the first 0.5 s; at 2 s the camera
            // eases over 1 s to 60% of its height and 70% of its z; the Open trigger fires at 3.5
            // s; the burst follows at 4.75 s; then the camera returns over 0.2 s.
            Mivoza.Co.Wait(2.0f).Animate(1f, t =>
            {
                cameraObject.transform.position = new Vector3(
                    startCameraPosition.x, 
                    (1 - 0.4f * t) * startCameraPosition.y, 
                    (1 - 0.3f * t) * startCameraPosition.z);
            }, Mivoza.Co.Ease.In).Wait(0.5f).Then(() =>
            {
                treasureChestAnimator.SetTrigger("Open");
            }).Wait(1.25f).Then(() =>
            {
                RumbleManager.LoudFast();
                
                vfxManager.OnChestOpen();
                TriggerYourWinningsAnimation();

                // Launch each prize icon with a slight delay for visual flair.
                var angleBetweenIcons = prizeIconObjects.Count > 4 ? 20f : 25;
                var launchAngle = (prizeIconObjects.Count - 1) * angleBetweenIcons * -0.5f;
                foreach (var prizeIconObject in prizeIconObjects)
                {
                    
                    TriggerPrizeIconAnimation(prizeIconObject, launchAngle);
                    launchAngle += angleBetweenIcons;
                }
            }).Animate(0.2f, t =>
            {
                // Runs from the 0.6 and 0.7 factors where the dolly ended back to the camera's
                // start position.
                cameraObject.transform.position = 
                    cameraObject.transform.position = new Vector3(
                        startCameraPosition.x,
                        (0.6f + 0.4f*t) * startCameraPosition.y, (0.7f + 0.3f*t) * startCameraPosition.z);
               
            }, Mivoza.Co.Ease.Out);
        }

        /// <summary>
        /// Trigger the "YOUR WINNINGS" banner and the Done button animation.
        /// </summary>
        void TriggerYourWinningsAnimation()
        {
            // The banner starts at local y 750 and drops to 350.
            yourWinningsBanner.SetLocalPosY(750);
            yourWinningsBanner.gameObject.SetActive(true);
            
            // The prefab scale is kept so the button can grow from zero back to it.
            var doneButtonInitialScale = doneButton.transform.localScale;
            doneButton.transform.localScale = Vector3.zero;
            doneButton.gameObject.SetActive(true);
            // Selecting the button gives it keyboard and controller focus while it is still at
            // zero scale.
            doneButton.Select();

            // Timeline from the burst: 1 s wait, a 1 s elastic drop, bobbing starts, 1 s wait,
            // then a 0.5 s button scale-up, so leaving becomes possible 3.5 s after the burst.
            Mivoza.Co.Wait(1.0f).Animate(1f, t =>
            {
                yourWinningsBanner.SetLocalPosY(
                    Mivoza.ExtensionMethods.LerpUnclamped(t, 750.0f, 350.0f));
            }, Mivoza.Co.Ease.OutElastic).Then(() =>
            {
                bobWinnings = true;
            }).Wait(1f).Animate(0.5f, t =>
            {
                doneButton.transform.localScale = doneButtonInitialScale * t;
            }, Mivoza.Co.Ease.In).Then(() =>
            {
                canLeaveScene = true;
            });

        }

        /// <summary>
        /// Trigger a single prize icon's launch animation.
        /// </summary>
        /// <param name="prizeIconObject">The GameObject of the icon to move.</param>
        /// <param name="launchAngle">The launch angle to trigger at, in degrees.</param>
        void TriggerPrizeIconAnimation(GameObject prizeIconObject, float launchAngle)
        {
            // Angle 0 points straight up and positive angles go right, along an ellipse of 768 by
            // 486; for example, 25 degrees gives an offset of about (325, 440).
            var angleInRadians = launchAngle * Mathf.Deg2Rad;
            var distanceFromOriginX = 768f;
            var distanceFromOriginY = 486f;
            var initialPosition = prizeIconObject.transform.localPosition;
            var finalPosition = initialPosition + new Vector3(
                Mathf.Sin(angleInRadians) * distanceFromOriginX,
                Mathf.Cos(angleInRadians) * distanceFromOriginY, 0f);

            // Over one second the icon moves out and scales from 0 to 1, and it is activated once
            // the animation value reaches 0.25.
            Mivoza.Co.Animate(1.0f, t =>
            {
                prizeIconObject.transform.localPosition =
                    Mivoza.ExtensionMethods.Lerp(t, initialPosition, finalPosition);
                prizeIconObject.transform.localScale = Vector3.one * t;
                if (t >= 0.25f)
                {
                    prizeIconObject.SetActive(true);
                }
            }, Mivoza.Co.Ease.InOut);
        }

    }
}
