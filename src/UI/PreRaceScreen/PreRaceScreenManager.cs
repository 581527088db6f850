/*
 * Runs the pre-race versus screen. Callers set the player, enemy, taunt and voice clip through
 * static fields via Populate, so they are already in place when this scene's Awake runs; with no
 * player set, random debug ducks are used. Awake fills both sides and starts a staged intro
 * (ropes, versus pop, enemy taunt with a mouth flap driven by Update, then the buttons popping
 * in). The race button loads the race scene, exit returns to the origin scene, and picking a duck
 * saves it and repopulates through a transition. Visuals are paused from Start until OnDestroy.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.AddressableAssets;
using TMPro;
using System;

using Mivoza;
using UnityEngine.VFX;
using System.Linq;
using Overworld;
using Lofelt.NiceVibrations;
using System.Linq.Expressions;

namespace UI.PreRaceScreen
{
    public partial class PreRaceScreenManager : MonoBehaviour
    {
        /// <summary>
        /// Cleared in Awake outside the editor, but a null player turns it back on even in a build.
        /// </summary>
        public bool debugMode = false;

        [Serializable]
        public class StatGroup
        {
            public CanvasGroup canvasGroup;
            public StatBar[] statBars;
        }

        /// <summary>
        /// Static so Populate can store the participants before an instance of this screen exists.
        /// </summary>
        static string originSceneName;
        static Duck player;
        static Duck enemy;
        static string taunt;
        static VoiceClip enemyVoiceClip;

        Co.Routine entryAnimation;

        public Image versus, versusShadow, darkCover;
        public GameObject tauntBubble;

        public ButtonMivoza ducksButton, raceButton;
        public Button exitButton;

        public AnimationCurve popAnimationCurve;
        public Texture2D[] talkingMouthSprites;
        float timeBetweenMouthSpriteSwaps = 0.15f;

        [Header("Player")]
        public TextMeshProUGUI playerName;
        public RawImage playerAvatarImage;
        bool animatePlayerBars;

        GameObject playerAvatarWithCamera;

        [Header("Enemy")]
        public TextMeshProUGUI enemyName;
        public TextMeshProUGUI enemyNameOnTaunt;
        public TextMeshProUGUI enemyTaunt;
        public RawImage enemyAvatarImage;
        bool animateEnemyBars;

        GameObject enemyAvatarWithCamera;
        Renderer enemyAvatarHeadRenderer;
        bool isEnemyTalking;
        float timeSinceLastMouthSpriteSwap;
        int activeMouthSpriteIndex;

        RaceSettings.Settings raceSettings;

        public StatGroup playerStats;
        public StatGroup enemyStats;

        private bool populated = false;

        /// <summary>
        /// Debug stats must be set before Initialise and the Populate calls, since those read
        /// player, enemy and taunt.
        /// </summary>
        private void Awake()
        {
            if(!Application.isEditor)
            {
                debugMode = false;
            }

            if (player == null)
            {
                debugMode = true;
            }

            if (debugMode)
                SetStatsForDebugMode();

            GraphicsCache.loadCount = 0;
            Initialise();
            PopulatePlayerData();
            PopulateEnemyData();

            // The exit button starts at x 77 and, after 3 s, slides to -77 over 0.2 s.
            exitButton.transform.SetAnchoredPosX(77);
            Co.Wait(3).Animate(0.2f, f =>
            {
                exitButton.transform.SetAnchoredPosX(f.Lerp(77, -77));
            }, Co.Ease.Out);
		}

        private void Start()
        {
            TimeManager.instance.pauseVisuals = true;

		}

		public void OnDestroy()
		{
            TimeManager.instance.pauseVisuals = false;
        }

		/// <summary>
		/// Swaps the beak texture when the timer passes timeBetweenMouthSpriteSwaps, otherwise
		/// accumulates time; swaps are skipped until the enemy head renderer has loaded.
		/// </summary>
		private void Update()
		{
			if (isEnemyTalking)
            {
                if (timeSinceLastMouthSpriteSwap > timeBetweenMouthSpriteSwaps && enemyAvatarHeadRenderer)
                {
                    // Wraps the index, so with four sprites it cycles 0, 1, 2, 3, 0.
                    activeMouthSpriteIndex = (activeMouthSpriteIndex + 1) % talkingMouthSprites.Length;
                    enemyAvatarHeadRenderer.material.SetTexture("_Beak", talkingMouthSprites[activeMouthSpriteIndex]);
                    timeSinceLastMouthSpriteSwap = 0f;
                }
                else
                {
                    timeSinceLastMouthSpriteSwap += Time.deltaTime;
                }
            }
        }

        /// <summary>
        /// A null duck keeps the previously stored one, while taunt and voice clip are always
        /// overwritten, even with empty or null values.
        /// </summary>
        public static void Populate(string originScene, Duck playerDuck, Duck enemyDuck, string enemyTaunt, VoiceClip voiceClip = null)
        {
            originSceneName = originScene;

            player = playerDuck != null ? playerDuck : player;
            enemy = enemyDuck != null ? enemyDuck : enemy;
            taunt = enemyTaunt;
            enemyVoiceClip = voiceClip;
        }

        /// <summary>
        /// Passes the current enemyVoiceClip back in so Populate does not clear it, then redraws
        /// both sides; once populated is true the stat animations start without the intro delay.
        /// </summary>
        public void PopulateAndRefresh(string originScene, Duck playerDuck = null, Duck enemyDuck = null, string enemyTaunt = "")
        {
            Populate(originScene, playerDuck, enemyDuck, enemyTaunt, enemyVoiceClip);
			PopulatePlayerData();
			PopulateEnemyData();
            raceButton.SelectWithoutSound();
		}

		void Initialise()
		{
            // raceSettings is filled later in the completion callback, using the asset named by
            // Race.raceName and the entry at Race.id.
            Addressables.LoadAssetAsync<GameObject>(Race.raceName).Completed += (handle) =>
            {
                raceSettings = handle.Result.GetComponent<RaceSettings>().raceSettings[Race.id];
            };

            animatePlayerBars = true;
            animateEnemyBars = false;

            // Buttons start unclickable and at scale 0; the end of the intro enables and pops them
            // in.
            ducksButton.interactable = false;
            raceButton.interactable = false;
            ducksButton.scaleWhenSelected = false;
            raceButton.scaleWhenSelected = false;

            Debug.Log("ADDED ON CLICK");
            ducksButton.onClick.AddListener(OnDucksButtonClick);
            raceButton.onClick.AddListener(OnRaceButtonClick);
            exitButton.onClick.AddListener(OnExitButtonClick);

            activeMouthSpriteIndex = 0;
            // Starting at the interval means the first beak swap happens on the second Update
            // after talking begins, since the test is a strict greater-than.
            timeSinceLastMouthSpriteSwap = timeBetweenMouthSpriteSwaps;

            versus.enabled = false;
            versusShadow.enabled = false;

            tauntBubble.SetActive(false);

            ducksButton.transform.SetScaleXYZ(0);
            raceButton.transform.SetScaleXYZ(0);

            Debug.Log("Started 0");

            Debug.Log("Taunt " + taunt);

            // Kept in a field so OnExitButtonClick can stop the chain; steps run in order: one
            // frame, first rope in, 1 s wait, versus pop over 0.5 s, second rope, 0.5 s wait, then
            // the taunt.
            entryAnimation = Co.WaitOneFrame().Then(() =>
            {
                GetComponentsInChildren<RopeAnimationUI>()[0].AnimateIn(1);
            }).Wait(1).Then(() =>
            {
                versus.enabled = true;
                versusShadow.enabled = true;
            }).Animate(0.5f, f =>
            {
                versus.rectTransform.SetScaleXYZ(f);
                versusShadow.rectTransform.SetScaleXYZ(f);
            }, popAnimationCurve).Then(() =>
            {
                GetComponentsInChildren<RopeAnimationUI>()[1].AnimateIn(1);
            }).Then(() =>
            {
                animateEnemyBars = true;
            }).Wait(0.5f).Then(() =>
            {
                Dialogue.speakerHighlightColour = GetTextColour(enemy);
                Dialogue.SetName(enemy.name);
                // With an empty taunt no dialogue is shown, and both WaitUntil checks below pass
                // at once because they test taunt == "" first.
                if (taunt != "")
                {
                    // The bubble position is converted to viewport space and shifted by 0.5, so it
                    // is given relative to the screen centre.
                    Dialogue.ShowSimple(taunt, Mivoza.CameraFinder.main.ScreenToViewportPoint(tauntBubble.transform.position) - Vector3.one * 0.5f, tauntBubble.GetComponentInChildren<Image>(true).rectTransform.rect.width, enemyAvatarImage.transform.position + Vector3.up * 200);
                }
            }).WaitUntil(() => taunt == "" || (Dialogue.instance && Dialogue.IsTextScrolling())).Then(() =>
            {
                // Voice and mouth movement start only once the dialogue text is actually
                // scrolling.
                enemyVoiceClip?.Play();
                isEnemyTalking = true;
            }).WaitUntil(() => taunt == "" || !Dialogue.IsTextScrolling()).Then(() => 
            {
                isEnemyTalking = false;
                // Resets the beak to the first sprite so the mouth does not stay on a talking
                // frame; this is skipped if the enemy head renderer has not loaded yet.
                if (enemyAvatarHeadRenderer)
                    enemyAvatarHeadRenderer.material.SetTexture("_Beak", talkingMouthSprites[0]);

                // The buttons become usable only after the taunt finishes, and the race button
                // gets the initial selection.
                ducksButton.interactable = true;
                raceButton.interactable = true;

                raceButton.Select();

                // The ducks button pops over 0.5 s and the race button follows 0.1 s later;
                // scaleWhenSelected, cleared in Initialise, is turned back on only after each pop
                // completes.
                Co.Animate(0.5f, f =>
                {
                    ducksButton.transform.SetScaleXYZ(f);
                }, Co.Ease.OutElastic).Then(() =>
                {
                    ducksButton.scaleWhenSelected = true;
                });

                Co.Wait(0.1f).Animate(0.5f, f =>
                {
                    raceButton.transform.SetScaleXYZ(f);
                }, Co.Ease.OutElastic).Then(() =>
                {
                    raceButton.scaleWhenSelected = true;
                });
            });
        }

        /// <summary>
        /// Very light colours are darkened for legibility, e.g. (1, 0.9, 0.8) sums to 2.7, above
        /// 2.5, so it becomes (0.8, 0.7, 0.6).
        /// </summary>
        Color GetTextColour(Duck duck)
        {
            var c = duck.appearance.bodyColour;

            if(c.r + c.g + c.b > (2.5f))
            {
                c += new Color(-.2f, -.2f, -.2f);
            }

            return c;
        }

		void PopulatePlayerData()
        {
            print(player);
            playerName.text = player.name.ToUpper();
            playerName.color = GetTextColour(player);

            PopulateDuckImage(isPlayer: true);

            // On the first population the stats wait 3 s for the intro; populated is only set
            // inside the delayed callback, so a repopulate before then still waits.
            float delayMultiplier = 3; // <-- for intro animation start delay

            if (populated)
                delayMultiplier = 0;

            Co.Wait(delayMultiplier).Then(() =>
            {
                populated = true;
                for (int i = 0; i < playerStats.statBars.Length; i++)
                {
                    StatBar statBar = playerStats.statBars[i];
                    // Bar index is cast to Duck.Skill, so the order of statBars must match the
                    // enum order.
                    Duck.Skill skill = (Duck.Skill)i;

                    statBar.Init(player, skill);

                    Co.Animate(1.5f, f =>
                    {
                        // Counts level and points up from 0 over 1.5 s with ease-out, rounding
                        // each frame.
                        int level = f.Lerp(0, player.stats.GetStat(skill).level).RoundToInt();
                        int points = f.Lerp(0, player.stats.GetStat(skill).skillPoints).RoundToInt();
                        statBar.SetValue(level, points);
                    }, Co.Ease.Out);
                }
            });




            // The panel fades in while sliding its anchored x from 150 to 300.
            playerStats.canvasGroup.alpha = 0;
            Co.Wait(delayMultiplier).Animate(0.5f, f =>
            {
                playerStats.canvasGroup.alpha = f;
                playerStats.canvasGroup.GetComponent<RectTransform>().SetAnchoredPosX(f.LerpUnclamped(150, 300));
            }, Co.Ease.Out);
        }

        void PopulateEnemyData()
        {
            string name = enemy.name.ToUpper();
            // Keeps only the text between the first two quote marks, e.g. BIG "QUACK" JONES shows
            // as QUACK; the taunt name still uses the full name.
            if (name.Contains('"'))
            {
                name = name.Split('"')[1];
            }
            enemyName.text = name;
            enemyName.color = GetTextColour(enemy);
            enemyNameOnTaunt.text = enemy.name;
            enemyTaunt.text = taunt;
            PopulateDuckImage(isPlayer: false);

            // 3.2 s puts the enemy panel 0.2 s behind the player's on first entry.
            float delayMultiplier = 3.2f; // <-- for intro animation start delay

            if (populated)
                delayMultiplier = 0;

            Co.Wait(delayMultiplier).Then(() =>
            {
                for (int i = 0; i < enemyStats.statBars.Length; i++)
                {
                    StatBar statBar = enemyStats.statBars[i];
                    Duck.Skill skill = (Duck.Skill)i;

                    statBar.Init(enemy, skill);

                    // Duration grows with skill points: 0.5 + points / 1000, so 400 points animate
                    // over 0.9 s.
                    Co.Animate(0.5f + (enemy.stats.GetStat(skill).skillPoints / 1000f), f =>
                    {
                        int level = f.Lerp(0, enemy.stats.GetStat(skill).level).RoundToInt();
                        int points = f.Lerp(0, enemy.stats.GetStat(skill).skillPoints).RoundToInt();
                        statBar.SetValue(level, points);
                    }, Co.Ease.Out);
                }
            });

            // Bars are also initialised immediately, so they are set up during the delay before
            // the animated Init.
            for(int i = 0; i < enemyStats.statBars.Length; i++)
            {
                enemyStats.statBars[i].Init(enemy, (Duck.Skill)i);
            }

            enemyStats.canvasGroup.alpha = 0;
            Co.Wait(delayMultiplier).Animate(0.5f, f =>
            {
                enemyStats.canvasGroup.alpha = f;
                enemyStats.canvasGroup.GetComponent<RectTransform>().SetAnchoredPosX(f.LerpUnclamped(-150, -300));
            }, Co.Ease.Out);
        }

        /// <summary>
        /// Each side gets a fresh Material copy before its outline is set, so the two images do not
        /// share one outline colour; the outline is the body colour halfway toward white.
        /// </summary>
        void PopulateDuckImage(bool isPlayer)
        {
            print("trying to populate duck graphic. Player: " + isPlayer);
            if(isPlayer)
            {
                AvatarImage.GetDuckFullBodyMotion(player.appearance, onGot: (texture, avatar) =>
                {
                    print("Finished getting player graphic");
                    playerAvatarImage.texture = texture;

                    avatar.duckAnimation.Idle(dir: DuckAnimation.Direction.SouthEast, DuckAnimation.RandomIdleType());
                    
					// After two frames, the animator's layer 0 is jumped to the middle (normalized
					// time 0.5) of its current state.
					Co.WaitForFrames(2).Then(() => { avatar.duckAnimation.animator.Play(0, 0, 0.5f); });
                                                
					avatar.blinkingEnabled = true;

                    playerAvatarImage.material = new Material(playerAvatarImage.material);
					playerAvatarImage.material.SetColor("_OutlineColor", player.appearance.bodyColour.Lerp(0.5f, Color.white));
				});
            }
            else
            {
                AvatarImage.GetDuckFullBodyMotion(enemy.appearance, onGot: (texture, avatar) =>
                {
                    print("Finished getting enemy graphic");
                    enemyAvatarImage.texture = texture;

                    avatar.duckAnimation.Idle(dir: DuckAnimation.Direction.SouthWest, DuckAnimation.RandomIdleType());

                    avatar.blinkingEnabled = true;

                    enemyAvatarImage.material = new Material(enemyAvatarImage.material);
                    enemyAvatarImage.material.SetColor("_OutlineColor", enemy.appearance.bodyColour.Lerp(0.5f, Color.white));
                    // Stored for Update's beak swaps; until this callback runs, the mouth does not
                    // animate.
                    enemyAvatarHeadRenderer = avatar.front.head;
                });
            }
		}

        /// <summary>
        /// Saves the choice as the profile's main duck, then repopulates behind a spotlight
        /// transition centred at (0.325, 0.25), keeping the same enemy and taunt.
        /// </summary>
        void OnDuckSelection(Duck selectedDuck)
        {
            SaveData.profile.mainDuck = selectedDuck;

            Transition.spotlightUvPosition = new Vector2(0.325f, 0.25f);
            Transition.ToAction(() =>
            {
                PopulateAndRefresh(originSceneName, selectedDuck, enemy, taunt);
            }, Transition.Type.spotlight);
        }

        public void OnDarkCoverClick()
        {
            if (DuckChooser.instance)
                DuckChooser.instance.Close();
        }

        /// <summary>
        /// Ignored while a popup is showing; dialogue is ended at once before leaving.
        /// </summary>
        void OnRaceButtonClick()
        {
            if (PopupManager.popupShowing)
                return;

            Dialogue.EndImmediately(setRunning: false, endBlip: true);
            Transition.ToScene("Race");
        }      

        void OnExitButtonClick()
        {
            if (PopupManager.popupShowing)
                return;

            // Stops the intro chain so its remaining steps do not run while leaving.
            entryAnimation?.Stop();

            Dialogue.EndImmediately(setRunning: false, endBlip: true);
            OverworldMainDuck.ClearCachedRaceDuck();
            Transition.ToScene(originSceneName);
        }

		/// <summary>
		/// True when some corner is strictly below-left of the point and some corner strictly
		/// above-right; with corners (0,0) to (10,10), (5,5) passes but (0,5) on the edge fails.
		/// </summary>
		bool PointIsInsideRectTransform(Vector3 point, RectTransform rectTransform)
		{
            Vector3[] worldCorners = new Vector3[4];

			rectTransform.GetWorldCorners(worldCorners);

            return worldCorners.Any(corner => corner.x < point.x && corner.y < point.y) &&
				   worldCorners.Any(corner => corner.x > point.x && corner.y > point.y);
		}

		#region debug methods

		/// <summary>
		/// Sets a fixed race and origin scene, two random ducks with random stats, and grades from
		/// Range(0, 6), which yields 0 to 5.
		/// </summary>
		void SetStatsForDebugMode()
		{
			Race.raceName = "SpringMeadowsRaceA";
			originSceneName = "Spring Meadows";

			player = new Duck
			{
				name = "Marco",
				appearance = Duck.Appearance.RandomAppearance(),
				stats = Duck.Stats.RandomStats(50, 50)
			};
            player.stats.balancing.grade = (Duck.Stats.Grade)UnityEngine.Random.Range(0, 6);
			player.stats.climbing.grade = (Duck.Stats.Grade)UnityEngine.Random.Range(0, 6);
			player.stats.energy.grade = (Duck.Stats.Grade)UnityEngine.Random.Range(0, 6);
			player.stats.running.grade = (Duck.Stats.Grade)UnityEngine.Random.Range(0, 6);
			player.stats.flying.grade = (Duck.Stats.Grade)UnityEngine.Random.Range(0, 6);
			player.stats.jumping.grade = (Duck.Stats.Grade)UnityEngine.Random.Range(0, 6);
			player.stats.swimming.grade = (Duck.Stats.Grade)UnityEngine.Random.Range(0, 6);

			enemy = new Duck
			{
				name = "Polo",
				appearance = Duck.Appearance.RandomAppearance(),
				stats = Duck.Stats.RandomStats(50, 50)
			};

			enemy.stats.balancing.grade = (Duck.Stats.Grade)UnityEngine.Random.Range(0, 6);
			enemy.stats.climbing.grade = (Duck.Stats.Grade)UnityEngine.Random.Range(0, 6);
			enemy.stats.energy.grade = (Duck.Stats.Grade)UnityEngine.Random.Range(0, 6);
			enemy.stats.running.grade = (Duck.Stats.Grade)UnityEngine.Random.Range(0, 6);
			enemy.stats.flying.grade = (Duck.Stats.Grade)UnityEngine.Random.Range(0, 6);
			enemy.stats.jumping.grade = (Duck.Stats.Grade)UnityEngine.Random.Range(0, 6);
			enemy.stats.swimming.grade = (Duck.Stats.Grade)UnityEngine.Random.Range(0, 6);

			taunt = "I'll find you... in my rear view mirror!";
		}

		#endregion
	}
}
