/*
 * Harvestable resource that ducks hit for materials. On each Hit, an under-leveled tool only
 * strains. Otherwise the hit succeeds with probability breakChance, or a miss raises that chance
 * by an amount scaled by tool grade. A success adds one material, resets the chance and costs one
 * health. At zero health the resource turns unusable and shows its destroyed sprite, and Update
 * counts refresh time until it is restored. Health and a timestamp round-trip through
 * GetObjectState and SetObjectState.
 */
using System;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Serialization;
using Mivoza;

namespace The_Flock
{
    public class ResourceFlockObject : TwoDFlockObject
    {
        [Space(20)] public DuckAI.State action;
        public AbstractUpgrade.UpgradeType toolType;
        public Transform graphicContainer;
        public int initialHealth;

        public float timeToRefresh;
        public float initialBreakChance;
        public float increaseBreakChance;

        /// <summary>
        /// Seconds spent depleted. It advances only while unusable and resets on refresh.
        /// </summary>
        private float refreshTimer;

        public Sprite destroyedSprite;

        private Sprite originalSprite;

        /// <summary>
        /// Chance that the current hit succeeds. It starts at initialBreakChance, grows after each
        /// miss and resets after each success.
        /// </summary>
        [SerializeField] private float breakChance;
        /// <summary>
        /// Successful hits left before the resource is depleted.
        /// </summary>
        private int health;

        private Sprite resourceSprite;
        private MaterialItem item;

        public bool multipleSpriteOptions;
        public Sprite[] spriteOptions;

        /// <summary>
        /// While set, Hit never succeeds and never raises breakChance.
        /// </summary>
        internal bool toolUnderLeveled;

        /// <summary>
        /// Flower unless a subclass overrides it.
        /// </summary>
        internal virtual SaveData.OverworldResource overworldResource => SaveData.OverworldResource.Flower;


        public override bool canInteract => (isUsable) && (!isPickedUp);

        /// <summary>
        /// Index of the shown sprite within spriteOptions; Initialise can overwrite it.
        /// </summary>
        internal int spriteOptionsValue;

        /// <summary>
        /// Captures the prefab's sprite, fills health and chance, and builds this resource's item.
        /// With multiple options, picks one sprite using GetHashCode as the seed and stores its
        /// index.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();

            originalSprite = image.sprite;

            ResetStats();

            item = CreateItem();

            item.GetIcon(sprite => { resourceSprite = sprite; });

            if (multipleSpriteOptions)
            {
                originalSprite = spriteOptions.Random(GetHashCode());

                spriteOptionsValue = spriteOptions.ToList().FindIndex(x => x == originalSprite);

                image.sprite = originalSprite;
            }
        }

        public void DebugCanInteract()
        {
            Debug.Log($"Is usable {isUsable} isPickedUp {isPickedUp} toolUnderleveld {toolUnderLeveled}");
        }

        /// <summary>
        /// Maps the flock need to one unit of the matching material. Any other need gives null.
        /// </summary>
        private MaterialItem CreateItem()
        {
            return GetFlockNeed() switch
            {
                FlockNeed.Lumber => new MaterialItem(MaterialItem.MaterialType.Lumber, 1),
                FlockNeed.Flower => new MaterialItem(MaterialItem.MaterialType.Flower, 1),
                FlockNeed.Hardwood => new MaterialItem(MaterialItem.MaterialType.Hardwood, 1),
                FlockNeed.Ruby => new MaterialItem(MaterialItem.MaterialType.Ruby, 1),
                FlockNeed.Sunflower => new MaterialItem(MaterialItem.MaterialType.Sunflower, 1),
                FlockNeed.Gold => new MaterialItem(MaterialItem.MaterialType.Gold, 1),
                _ => null
            };
        }

        /// <summary>
        /// Ignored outside Idle or during the tutorial. A building site uses the base menu; a
        /// finished resource offers only Edit.
        /// </summary>
        public override void Click()
        {
            if (TheFlockManager.instance.state != TheFlockManager.State.Idle)
                return;
            
            if (Tutorial.showTutorial)
                return;


            if (isBuildingSiteActive)
            {
                base.Click();
                return;
            }

            ContextMenu.Show(contextPosition, name, ("Edit", () => { OpenEditMenu(contextPosition); }));
        }

        /// <summary>
        /// Starts the configured action on this object and turns the duck to face it before the
        /// base hook runs.
        /// </summary>
        protected override void DuckInteract(DuckAI duckAI, bool directed, int extraData = -1)
        {
            duckAI.taskManager.StartAction(action, directed, this);
            duckAI.LookAt(transform.position);
            base.DuckInteract(duckAI, directed,extraData);
        }

        protected virtual void Update()
        {
            CalculateRefreshTimer();
        }

        /// <summary>
        /// Tool grade scales how much a miss raises the chance: Rusty 1, Hardwood 1.5, Gold 2, and
        /// any other grade throws. Example: with initial 0.2, increase 0.1 and a Gold tool, the
        /// chance becomes 0.4 after one miss and 0.6 after two. The grade is read even when the
        /// tool is under-leveled.
        /// </summary>
        public void Hit(Vector3 hitPosition)
        {
            var abstractUpgradeGrade = SaveData.profile.theFlock.GetAbstractUpgrade(toolType).grade;
            var gradeValue = abstractUpgradeGrade switch
            {
                AbstractUpgrade.UpgradeGrade.Rusty => 1,
                AbstractUpgrade.UpgradeGrade.Hardwood => 1.5f,
                AbstractUpgrade.UpgradeGrade.Gold => 2,
                _ => throw new ArgumentOutOfRangeException()
            };


            if (toolUnderLeveled)
            {
                // Under-leveled tools show straining, except on MiningRock, which shows nothing.
                if(this is not MiningRock)
                    assignedDuck.avatar.Straining();
            }
            else if (UnityEngine.Random.Range(0f, 1f) < breakChance)
            {
                SuccessfulHit(hitPosition);
            }
            else
            {
                breakChance += increaseBreakChance * gradeValue;
            }
        }

        /// <summary>
        /// Adds one material, resets the chance and spends one health. The resource is depleted at
        /// 0 or below, so initialHealth 3 depletes on the third success. Every success saves.
        /// </summary>
        public virtual void SuccessfulHit(Vector3 hitPosition)
        {
            Inventory.AddItem(CreateItem());
            breakChance = initialBreakChance;
            health--;
            if (health <= 0)
            {
                DestroyResource();
            }

            SaveFlockObject();
        }


        /// <summary>
        /// While depleted, counts seconds and refreshes once more than timeToRefresh has passed.
        /// The object saves on every frame it is depleted.
        /// </summary>
        private void CalculateRefreshTimer()
        {
            if (!isUsable)
            {
                refreshTimer += Time.deltaTime;
                if (refreshTimer > timeToRefresh)
                {
                    RefreshResource();
                }

                SaveFlockObject();
            }
        }


        /// <summary>
        /// Treats timeSinceLastOpen as seconds already elapsed. If that exceeds timeToRefresh,
        /// health refills. Otherwise zero health restores the depleted state with the timer already
        /// advanced: with timeToRefresh 60 and 20 s elapsed, refresh comes after about 40 more
        /// seconds.
        /// </summary>
        public override void SetObjectState(int value, float timeSinceLastOpen)
        {
            health = value;
            if (timeSinceLastOpen > timeToRefresh)
            {
                health = initialHealth;
            }
            else if (health <= 0)
            {
                isUsable = false;
                image.sprite = destroyedSprite;
                refreshTimer = timeSinceLastOpen;
            }
        }

        /// <summary>
        /// Saves health together with gameTime minus refreshTimer, the game time the depletion wait
        /// began. While usable the timer is 0, so this is simply the current game time.
        /// </summary>
        public override ValueTuple<int, float> GetObjectState()
        {
            return new ValueTuple<int, float>(health, (SaveData.profile.gameTime) - refreshTimer);
        }

        /// <summary>
        /// Successful hits since the last reset: 5 initial health with 2 left gives 3.
        /// </summary>
        public override int GetUses() => initialHealth - health;

        private void DestroyResource()
        {
            isUsable = false;
            image.sprite = destroyedSprite;
        }
        
        /// <summary>
        /// Restores usability, full health, the initial chance and the chosen sprite.
        /// </summary>
        internal void RefreshResource()
        {
            refreshTimer = 0;
            isUsable = true;
            ResetStats();
            image.sprite = originalSprite;
        }

        internal void ResetStats()
        {
            health = initialHealth;
            breakChance = initialBreakChance;
        }

        /// <summary>
        /// Applies a saved sprite index, which must lie within spriteOptions. The visible sprite
        /// changes only when health is above 0, so a depleted resource keeps its destroyed sprite
        /// until refresh shows the new one.
        /// </summary>
        public void Initialise(int newSpriteOptionsValue)
        {
            if (!multipleSpriteOptions)
                return;

            spriteOptionsValue = newSpriteOptionsValue;
            originalSprite = spriteOptions[spriteOptionsValue];

            if (health > 0)
                image.sprite = originalSprite;
        }
    }
}
