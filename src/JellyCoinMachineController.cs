/*
 * Runs a jelly-shooting prize machine. Shoot spends a jelly coin and launches the jelly from a
 * swinging shooter, FixedUpdate drives the moving obstacles, and Update follows the jelly with the
 * camera. When the jelly drops below y -3.2, the nearest prize transform decides the reward by its
 * index. The saved upgrade level chooses which machine is active and scales the currency prizes.
 * The skill prize is redrawn after each win, from the skills whose trainers are in the flock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sirenix.Utilities;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Mivoza;
using static Music;
using static SaveData;
using static Mivoza.Co;
using TMPro;

public class JellyCoinMachineController : MonoBehaviour
{
    
    /// <summary>
    /// Bodies whose objects are inactive are skipped in FixedUpdate, so these arrays can list
    /// obstacles from every machine variant.
    /// </summary>
    public Rotator[] rotators;
    public Flipper[] flippers;
    public Wobble[] wobbles;
    
    [Serializable]
    public class Rotator
    {
        public Rigidbody2D rigidbody2D;
        /// <summary>
        /// Assigned directly as angularVelocity every physics step, in degrees per second.
        /// </summary>
        public float rotationSpeed;
    }

    [Serializable]
    public class Flipper
    {
        public Rigidbody2D rigidbody2D;
        public float flipSpeed;
        /// <summary>
        /// flipAmount is the peak angle in degrees; flipSpeed multiplies Time.time inside the sine.
        /// </summary>
        public float flipAmount;
    }

    [Serializable]
    public class Wobble
    {
        public Rigidbody2D rigidbody2D;
        public float minX;
        /// <summary>
        /// World x bounds that the body ping-pongs between; speed sets how fast it travels.
        /// </summary>
        public float maxX;
        public float speed;
    }

    public Transform shooterPivot;
    public Transform shooter;
    public Transform starBurst;
    public Transform scruffyGraphic;
    /// <summary>
    /// The index is the prize id in WinPrize, and element 3 shows the skill icon, so the order
    /// matters; only ids 0 to 5 award anything.
    /// </summary>
    public Transform[] prizeTransforms;
    public Rigidbody2D jelly;

    /// <summary>
    /// True from Shoot until the jelly lands; it drives the camera target, button positions,
    /// gamepad selection and the drumroll loop.
    /// </summary>
    private bool shooting;
    private Vector3 velocity;

    public ParticleSystem jellyParticles;
    public ParticleSystem coinParticles;
    public ParticleSystem[] confettis;
    public Cog[] cogs;
    [Serializable]
    public class Cog
    {
        public Transform transform;
        public Transform shadowTransform;
        public float rotationSpeed;
        public float rotationOffset;
    }
    public TextMeshProUGUI coinCounter;
    public RopeAnimationUI ropeAnimationUI;
    public GameObject[] jellyCoinMachines;
    /// <summary>
    /// One-based: Start uses level - 1 as the index into jellyCoinMachines, so the level must be
    /// between 1 and the array length.
    /// </summary>
    private int jellyCoinLevel;

    public AudioClip shootSound;
    public AudioClip splatSound;
    public AudioClip winSound;
    public AudioClip drumroll;
    public AudioClip drumrollEnd;

    public SpriteRenderer skillBg;
    public RectTransform shootButton;
    public RectTransform exitButton;

    void Awake()
    {
        // Read in Awake so the level is set before Start picks the machine.
        jellyCoinLevel = GetSaveDataLevel(UpgradeManager.UpgradeUICategory.Misc, 2);
    }

    void Start()
    {
        Co.WaitUntil(() => !PopupManager.popupShowing).Then(() => ropeAnimationUI.AnimateIn(1f));
        jellyCoinMachines.ForEach(x => x.SetActive(false));
        // Only the machine for the saved level stays active, which makes FixedUpdate ignore the
        // obstacles of the others.
        jellyCoinMachines[jellyCoinLevel - 1].SetActive(true);

        InitSkill();
    }

    private Duck.Skill skill;
    /// <summary>
    /// Draws a skill and shows it on prize 3, using its icon on the sprite and its colour on the
    /// background; GiveLevels calls this again after each skill prize.
    /// </summary>
    void InitSkill()
    {
        skill = GetRandomSkill();
        GraphicsCache.GetSkillIcon(skill, texture2D => prizeTransforms[3].GetComponentInChildren<SpriteRenderer>().sprite = texture2D.ToSprite());
        skillBg.color = Duck.GetSkillColour(skill);
    }

    void Update()
    {
        float time = Time.timeSinceLevelLoad;
        
        // The pivot swings ±35 degrees and the shooter ±35 degrees at twice the rate, so the aim
        // combines both: at time π/4 the pivot is at about 24.7 degrees and the shooter at 35.
        shooterPivot.transform.SetRotation(35 * Mathf.Sin(time));
        shooter.transform.SetLocalRotation(35 * Mathf.Sin(time * 2));

        Vector3 desiredPos = new Vector3(0, 2f, -12.1f);
        // While shooting, the rig moves in to z -10 and follows the jelly's height, clamped to
        // 0..3.3.
        if (shooting)
        {
            desiredPos = new Vector3(0, jelly.position.y.Clamp(0, 3.3f), -10f);
        }

        transform.position = Vector3.SmoothDamp(transform.position, desiredPos, ref velocity, 0.5f);
        
        // Landing picks the prize nearest the jelly in 2D; OrderBy is stable, so on a tie the
        // earlier array entry wins. This runs once per shot, because the not-shooting block below
        // parks the jelly at y 20 in the same frame.
        if (jelly.position.y < -3.2f)
        {
            shooting = false;
            SetKinematic(true);
            Transform prize = prizeTransforms.OrderBy(p => Vector2.Distance(p.position, jelly.position)).First();
            WinPrize(Array.IndexOf(prizeTransforms, prize));
            jellyParticles.transform.position = prize.position;
            jellyParticles.Play();
            coinParticles.transform.position = prize.position;
            coinParticles.Play();
            CameraShaker.Rattle();
            RumbleManager.Fast();
            foreach (ParticleSystem confetti in confettis)
            {
                confetti.Play();
            }
            ropeAnimationUI.AnimateIn();
        }
        // Parking the jelly at y 20 keeps it above the landing line while idle; clearing the trail
        // stops a streak being drawn to the park position.
        if (!shooting)
        {
            jelly.position = Vector2.up * 20f;
            jelly.GetComponent<TrailRenderer>().Clear();
        }
        
        this.starBurst.SetRotation(time * 10);

        foreach (Cog cog in cogs)
        {
            cog.transform.SetRotation(time * cog.rotationSpeed + cog.rotationOffset);
            cog.shadowTransform.SetRotation(time * cog.rotationSpeed + cog.rotationOffset);
        }
        // Gives the scruffy graphic a noisy sway between -rotationSize and rotationSize degrees,
        // at a rate set by rotationSpeed.
        this.scruffyGraphic.SetLocalRotation(Mathf.PerlinNoise1D(time * rotationSpeed).Lerp(-rotationSize, rotationSize));

        coinCounter.text = $"{SaveData.profile.jellyCoins}";

        // The buttons show at y 115 only when not shooting and the rig has gone back past z -12
        // (idle is -12.1), so after a landing they reappear once the camera has nearly returned.
        int desiredButtonPos = shooting ? -100 : transform.position.z < -12f ? 115 : -100;
        shootButton.SetAnchoredPosY(Mathf.SmoothDamp(shootButton.anchoredPosition.y, desiredButtonPos, ref shootVelocity, 0.1f));
        exitButton.SetAnchoredPosY(Mathf.SmoothDamp(exitButton.anchoredPosition.y, desiredButtonPos, ref exitVelocity, 0.1f));
        // Dimmed to half alpha with no coins; Shoot also refuses then.
        shootButton.GetComponent<CanvasGroup>().alpha = SaveData.profile.jellyCoins > 0 ? 1 : 0.5f;

        // On gamepad, when nothing is selected and no popup shows, it selects Shoot if coins
        // remain, otherwise Exit; while shooting, selection is cleared so a press can't reach a
        // button.
        var controlsAvailable = GameInputManager.usingGamepad && !shooting && EventSystem.current.currentSelectedGameObject == null && !PopupManager.popupShowing;
        if (controlsAvailable)
        {
            if (SaveData.profile.jellyCoins > 0)
            {
                shootButton.GetComponent<Button>().Select();
            }
            else
            {
                exitButton.GetComponent<Button>().Select();
            }
        }
        else
        {
            if (shooting)
            {
                EventSystem.current.SetSelectedGameObject(null);
            }
        }
    }

    private float shootVelocity;
    private float exitVelocity;

    /// <summary>
    /// Ids: 0 gives one arcade coin, 1 a common clothing item in colour 0 to 5, 2 a rare item, 3
    /// gives three levels in the current skill, 4 gives 125 × level duck dollars and 5 gives 75 ×
    /// level upgrade points. At level 2 that is 250 dollars or 150 points; any other id gives
    /// nothing.
    /// </summary>
    private void WinPrize(int prizeId)
    {
        print("You won prize " + prizeId);
        Co.Wait(.5f).Then(() =>
        {
            if (prizeId == 0)
            {
                GiveItem(new CurrencyItem(CurrencyType.ArcadeCoins, 1));
            }
            if (prizeId == 1)
            {
                SaveData.profile.wonClothing = true;
                EquippableItem clothing = GetClothingItem();
                clothing.colourId = UnityEngine.Random.Range(0, 6);
                GiveItem(clothing);
            }
            if (prizeId == 2)
            {
                SaveData.profile.wonClothing = true;
                GiveItem(GetClothingItemRare());
            }
            if (prizeId == 3)
            {
                GiveLevels(skill, 3);
            }
            if (prizeId == 4)
            {
                GiveItem(new CurrencyItem(CurrencyType.DuckDollars, 125 * jellyCoinLevel));
            }
            if (prizeId == 5)
            {
                GiveItem(new CurrencyItem(CurrencyType.UpgradePoints, 75 * jellyCoinLevel));
            }
        });
    }

    /// <summary>
    /// Flips a coin between hats and costumes, then returns the first unowned id from the shuffled
    /// list. If that fails, it tries the hats again and finally falls back to GetClothingItem.
    /// </summary>
    private EquippableItem GetClothingItemRare()
    {
        List<int> alternativeHats = new List<int> { 31, 32, 34, 35, 36 }.ToList().Shuffle();
        List<int> alternativeCostumes = new List<int> { 31, 32, 34, 35 }.ToList().Shuffle();

        if (UnityEngine.Random.value > 0.5f)
        {
            for (var i = 0; i < alternativeHats.Count; i++)
            {
                if (Inventory.GetCount(new Hat(alternativeHats[i])) <= 0)
                {
                    return new Hat(alternativeHats[i]);
                }
            }
        }
        else
        {
            for (var i = 0; i < alternativeCostumes.Count; i++)
            {
                if (Inventory.GetCount(new Costume(alternativeCostumes[i])) <= 0)
                {
                    return new Costume(alternativeCostumes[i]);
                }
            }
        }

        for (var i = 0; i < alternativeHats.Count; i++)
        {
            if (Inventory.GetCount(new Hat(alternativeHats[i])) <= 0)
            {
                return new Hat(alternativeHats[i]);
            }
        }

        return GetClothingItem();
    }

    /// <summary>
    /// The ids come in four groups of six, each shuffled. The level sets which group comes first:
    /// alternative costumes at level 1, season hats at level 2 and season costumes above that.
    /// useHat decides whether each id is checked as a hat or as a costume.
    /// </summary>
    private EquippableItem GetClothingItem()
    {
        int coinLevel = jellyCoinLevel;
        bool useHat = UnityEngine.Random.value > 0.5f;
        List<int> alternativeHats = new List<int> {0, 4, 8, 12, 16, 20}.ToList().Shuffle();
        List<int> alternativeCostumes = new List<int> { 1, 5, 9, 13, 17, 21 }.ToList().Shuffle();
        List<int> seasonHats = new List<int> { 2, 6, 10, 14, 18, 22 }.ToList().Shuffle();
        List<int> seasonCostumes = new List<int> { 3, 7, 11, 15, 19, 23 }.ToList().Shuffle();

        List<int> items = new List<int>();
        if (coinLevel == 1)
        {
            items.AddRange(alternativeCostumes);
            items.AddRange(alternativeHats);
            items.AddRange(seasonHats);
            items.AddRange(seasonCostumes);
        }
        else if (coinLevel == 2)
        {
            items.AddRange(seasonHats);
            items.AddRange(alternativeCostumes);
            items.AddRange(alternativeHats);
            items.AddRange(seasonCostumes);
        }
        else
        {
            items.AddRange(seasonCostumes);
            items.AddRange(seasonHats);
            items.AddRange(alternativeCostumes);
            items.AddRange(alternativeHats);
        }

        for (var i = 0; i < items.Count; i++)
        {
            if (useHat && Inventory.GetCount(new Hat(items[i])) <= 0)
            {
                return new Hat(items[i]);
            }
            if (!useHat && Inventory.GetCount(new Costume(items[i])) <= 0)
            {
                return new Costume(items[i]);
            }
        }

        //We won this item, but we already own all the items on this machine lol
        if (!useHat)
        {
            // Every id from 0 to 23 is owned by now, so Range(0, 24), whose integer upper bound is
            // exclusive, picks one of them again at random.
            return new Costume(UnityEngine.Random.Range(0, 24));
        }

        return new Hat(UnityEngine.Random.Range(0, 24));
    }
    
    /// <summary>
    /// Energy and Running are always candidates, so the list never has fewer than two entries; each
    /// trainer in the flock adds its skill.
    /// </summary>
    private Duck.Skill GetRandomSkill()
    {
        List<Duck.Skill> skills = new List<Duck.Skill>()
        {
            Duck.Skill.Energy,
            Duck.Skill.Running,
        };

        if (SaveData.GetCharacterStatus(OverworldCharacter.SwimmingTrainer) == OverworldCharacterStatus.InFlock)
        {
            skills.Add(Duck.Skill.Swimming);
        }

        if (SaveData.GetCharacterStatus(OverworldCharacter.FlyingTrainer) == OverworldCharacterStatus.InFlock)
        {
            skills.Add(Duck.Skill.Flying);
        }

        if (SaveData.GetCharacterStatus(OverworldCharacter.ClimbingTrainer) == OverworldCharacterStatus.InFlock)
        {
            skills.Add(Duck.Skill.Climbing);
        }

        if (SaveData.GetCharacterStatus(OverworldCharacter.JumpingTrainer) == OverworldCharacterStatus.InFlock)
        {
            skills.Add(Duck.Skill.Jumping);
        }

        if (SaveData.GetCharacterStatus(OverworldCharacter.BalancingTrainer) == OverworldCharacterStatus.InFlock)
        {
            skills.Add(Duck.Skill.Balancing);
        }

        return skills.Random();
    }

    private void GiveLevels(Duck.Skill skill, int levelCount)
    {
        foreach (Duck d in SaveData.profile.flockDucks)
        {
            // Levels are capped at 100: with a count of 3, a level of 97 or more becomes 100, so
            // 98 goes to 100 while 50 goes to 53.
            if (d.stats.GetStat(skill).level >= 100 - levelCount)
            {
                d.stats.GetStat(skill).level = 100;
            }
            else
            {
                d.stats.GetStat(skill).level += levelCount;
            }
        }
        PopupManager.AddToQueue(new NewThing().InitLevels(skill, levelCount));
        InitSkill();
    }
    
    /// <summary>
    /// Adds the item, queues its popup, then waits for the popup to appear and close before
    /// reselecting Shoot without a sound.
    /// </summary>
    private void GiveItem(InventoryItem item)
    {
        Inventory.AddItem(item);
        PopupManager.AddToQueue(new NewThing().InitItem(item));
        Co.WaitUntil(() => PopupManager.popupShowing).WaitUntil(() => !PopupManager.popupShowing).Wait(.2f).Then(() =>
        {
            shootButton.GetComponent<ButtonMivoza>().SelectWithoutSound();
        });
    }

    void SetKinematic(bool enabled)
    {
        // GetComponentsInChildren includes the jelly's own body, so the whole jelly freezes on
        // landing and is released on Shoot.
        foreach (Rigidbody2D rb in jelly.GetComponentsInChildren<Rigidbody2D>())
        {
            rb.isKinematic = enabled;
        }
    }
    
    public void Exit()
    {
        Transition.ToScene("The Flock");
    }

    public void Shoot()
    {
        // Ignored mid-shot and without coins; the coin is spent before anything is launched.
        if(shooting)
            return;

        if (SaveData.profile.jellyCoins <= 0)
        {
            return;
        }

        SaveData.profile.jellyCoins--;

        SFX.PlayClip(shootSound);
        shooting = true;
        ropeAnimationUI.AnimateOut();
        
        SetKinematic(false);
        // TransformPoint applies the shooter's rotation and scale, so the spawn point follows the
        // aim and squash.
        jelly.transform.position = shooter.transform.TransformPoint(Vector3.down * 1.5f);
        jelly.gameObject.Activate();
        // Launch speed is 20, in the direction of the shooter's z angle less 90 degrees.
        jelly.velocity = (shooter.eulerAngles.z - 90).AngleToVector() * 20;
        
        Co.Animate(0.3f, f => shooter.transform.SetScaleXYZ(f.Lerp(0.6f, 0.75f)), Co.Ease.Squash);
        jelly.GetComponent<TrailRenderer>().Clear();
        
        RumbleManager.Buzz();

        print("PLAYING SOUND");
        // The looping drumroll starts silent. While shooting, its volume rises as the jelly falls
        // and the music dips the other way: y 5 gives volume 0, y -3 gives 1 and y 1 gives 0.5.
        // After landing the loop is destroyed, the end sting plays and the music dip animates back
        // from 0 to 1.
        var drumrollSource = SFX.PlayClip(new SFX.Clip
        {
            clip = drumroll, volume = 0, loop = true
        });
        Co.DoUntil(() => !shooting, () =>
        {
            drumrollSource.volume = jelly.position.y.Remap(5, -3, 0, 1);
            Music.Dip(jelly.position.y.Remap(5, -3, 1, 0));
        }).Then(() =>
        {
            Destroy(drumrollSource);
            SFX.PlayClip(drumrollEnd);
        }).Wait(0.5f).Animate(0.5f, f => Music.Dip(f.Lerp(0, 1)));
    }

    public float rotationSpeed = 1;
    public float rotationSize = 1;

    /// <summary>
    /// Obstacles are moved with angularVelocity, MoveRotation and MovePosition on their bodies, so
    /// they push the jelly instead of passing through it.
    /// </summary>
    void FixedUpdate()
    {
        foreach(var rotator in rotators)
        {
            if(!rotator.rigidbody2D.gameObject.activeInHierarchy)
                continue;
            
            rotator.rigidbody2D.angularVelocity = rotator.rotationSpeed;
        }

        foreach (var flipper in flippers)
        {
            if(!flipper.rigidbody2D.gameObject.activeInHierarchy)
                continue;
            
            var angle = Mathf.Sin(flipper.flipSpeed * Time.time) * flipper.flipAmount;
            flipper.rigidbody2D.MoveRotation(angle);
        }
        
        foreach(var wobble in wobbles)
        {
            if(!wobble.rigidbody2D.gameObject.activeInHierarchy)
                continue;
            
            // PingPong keeps x between minX and maxX: with bounds -2..2 and speed 1, at time 5
            // PingPong(5, 4) is 3, giving x = 1.
            wobble.rigidbody2D.MovePosition(new Vector2(Mathf.PingPong(Time.time * wobble.speed, wobble.maxX - wobble.minX) + wobble.minX, wobble.rigidbody2D.position.y));
        }
    }
}
