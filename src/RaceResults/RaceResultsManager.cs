/*
 * Shows the post-race podium and then reveals the result. PopulatePodiumDucks stores the finishing
 * order and the player's place in static fields, and Start reads them when the scene loads. Start
 * dresses the podium and crowd avatars and hides every reveal element. It then starts AnimateUI, a
 * timed chain of waits, fades and moves. A select or left-click at any point calls SkipToEnd,
 * which stops that chain and applies the final layout directly. Player position 0 means a win:
 * Done leads to the prize reveal, and an automatic transition also fires. Any other place shows
 * Retry and an EXIT button back to the world map.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Assertions;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Mivoza;
using System.Linq;

namespace RaceResults
{
    public class RaceResultsManager : MonoBehaviour
    {
        public Avatar firstPlaceDuckAvatar;
        public Avatar secondPlaceDuckAvatar;
        public Avatar thirdPlaceDuckAvatar;
        public Avatar fourthPlaceDuckAvatar;
        public GameObject youWinText;
        public GameObject tooBadText;
        public GameObject youWinParticles;
        public GameObject tooBadParticles;
        public GameObject winBanner;
        public GameObject loseBanner;
        public Image positionNumber;
        public Button retryButton;
        public Button doneButton;

        public Sprite firstPlaceSprite;
        public Sprite secondPlaceSprite;
        public Sprite thirdPlaceSprite;
        public Sprite fourthPlaceSprite;

        public AudioClip backgroundSfx;
        public AudioClip first;
        public AudioClip youWin;

        public GameObject crowdDuckContainer;
        public List<string> crowdAnimationClipNames;

        public bool debugMode;
        public int debugPlayerPosition;

        /// <summary>
        /// These are static, so values set by PopulatePodiumDucks outlive any one instance and are
        /// read by the next Start.
        /// </summary>
        static List<Duck> podiumDucks = new List<Duck> {};
        private static Duck firstPlaceDuck;
        private static Duck secondPlaceDuck;
        private static Duck thirdPlaceDuck;
        private static Duck fourthPlaceDuck;
        private static int playerRacePosition;
        private static int finishedDucksCount;
        private List<Avatar> crowdDucks;
        private Co.Routine uiAnimationCoroutine;

        /// <summary>
        /// A new list is built on each access. It is indexed by playerRacePosition, so that
        /// position must be 0 to 3.
        /// </summary>
        private List<Sprite> placementSprites => new List<Sprite>
            { firstPlaceSprite, secondPlaceSprite, thirdPlaceSprite, fourthPlaceSprite };

        bool skipped = false;
        void Start()
        {
            // Resets the time scale to normal, whatever value it held before.
            Time.timeScale = 1;
            if (playerRacePosition == 0)
            {
                // A winner moves on to the prize reveal after 12.072 s. The scene-name check skips
                // the move if the player has already left, and the background clip is stopped 0.3
                // s after the transition starts.
                Co.Wait(12.072f).Then(() =>
                {
                    if (Game.sceneName == "Race Results") {
                        Co.Wait(.3f).Then(() => { SFX.StopClip(backgroundSfx); });
                        Transition.ToScene("Prize Reveal");
                    }
                });
            }
            retryButton.onClick.AddListener(() => { Transition.ToScene("Race"); });
            if (playerRacePosition > 0)
            {
                doneButton.GetComponentInChildren<TextMeshProUGUI>().text = "EXIT";
            }
            
            doneButton.onClick.AddListener(() =>
            {
                if (playerRacePosition == 0)
                {
                    Transition.ToScene("Prize Reveal");
                }
                else
                {
                    Transition.ToScene(WorldMap.GetSceneName(SaveData.profile.currentArea));
                }
            });

            // With no podium data, four random ducks are made and debugPlayerPosition is used as
            // the player's place.
            if (!podiumDucks.Any())
            {
                PopulatePodiumDucks(new List<Duck> {
                    new Duck {appearance = Duck.Appearance.RandomAppearance()},
                    new Duck {appearance = Duck.Appearance.RandomAppearance()},
                    new Duck {appearance = Duck.Appearance.RandomAppearance()},
                    new Duck {appearance = Duck.Appearance.RandomAppearance()}
                }, debugPlayerPosition);
            }

            // Each crowd duck gets a random look, one of three beaks, and a random clip started at
            // a random normalised time, so the crowd does not move in step.
            crowdDucks = crowdDuckContainer.GetComponentsInChildren<Avatar>().ToList();
            foreach (Avatar crowdDuck in crowdDucks) {
                crowdDuck.SetAppearance(Duck.Appearance.RandomAppearance());
                crowdDuck.SetBeak(new List<int> { 0, 2, 11 }.Random());
                crowdDuck.GetComponent<Animator>().Play(crowdAnimationClipNames.Random(), 0, Random.Range(0f, 1f));
            }

            firstPlaceDuckAvatar.SetAppearance(firstPlaceDuck.appearance);
            firstPlaceDuckAvatar.SetBeak(2);
            firstPlaceDuckAvatar.GetComponent<Animator>().Play("ResultsHop");
            firstPlaceDuckAvatar.gameObject.SetActive(podiumDucks.Count > 0);

            // The last finisher gets beak 6 and the sad clip; the others wave with beak 7. For
            // example, with 3 finishers, second waves, third is sad and fourth is hidden.
            if (finishedDucksCount > 1)
            {
                secondPlaceDuckAvatar.SetAppearance(secondPlaceDuck.appearance);
                secondPlaceDuckAvatar.SetBeak(finishedDucksCount == 2 ? 6 : 7);
                secondPlaceDuckAvatar.GetComponent<Animator>().Play(finishedDucksCount == 2 ? "ResultsSad" : "ResultsWave");
                secondPlaceDuckAvatar.gameObject.SetActive(true);
            }
            else
            {
                secondPlaceDuckAvatar.gameObject.SetActive(false);
            }
            
            if (finishedDucksCount > 2)
            {
                thirdPlaceDuckAvatar.SetAppearance(thirdPlaceDuck.appearance);
                thirdPlaceDuckAvatar.SetBeak(finishedDucksCount == 3 ? 6 : 7);
                thirdPlaceDuckAvatar.GetComponent<Animator>().Play(finishedDucksCount == 3 ? "ResultsSad" : "ResultsWave");
                thirdPlaceDuckAvatar.gameObject.SetActive(true);
            }
            else
            {
                thirdPlaceDuckAvatar.gameObject.SetActive(false);
            }
            if (finishedDucksCount > 3)
            {
                fourthPlaceDuckAvatar.SetAppearance(fourthPlaceDuck.appearance);
                fourthPlaceDuckAvatar.SetBeak(6);
                fourthPlaceDuckAvatar.GetComponent<Animator>().Play("ResultsSad");
                fourthPlaceDuckAvatar.gameObject.SetActive(true);
            }
            else
            {
                fourthPlaceDuckAvatar.gameObject.SetActive(false);
            }
            
            // The sprite is assigned now but kept hidden until the reveal chain fades it in.
            positionNumber.sprite = placementSprites[playerRacePosition];
            // Every reveal element starts hidden so that AnimateUI, or SkipToEnd, decides when it
            // appears.
            positionNumber.enabled = false;
            winBanner.gameObject.SetActive(false);
            loseBanner.gameObject.SetActive(false);
            youWinText.SetActive(false);
            tooBadText.SetActive(false);
            youWinParticles.SetActive(false);
            tooBadParticles.SetActive(false);
            retryButton.gameObject.SetActive(false);
            doneButton.gameObject.SetActive(false);
            
            // The routine is kept so SkipToEnd can stop it.
            uiAnimationCoroutine = AnimateUI();
        }

        private void Update()
        {
            // This is checked every frame, so each later press runs SkipToEnd again and reapplies
            // the final state.
            if (GameInputManager.GetKeyDown(GameInputManager.Control.SelectOrLeftMouse))
            {
                SkipToEnd();
            }
        }

        /// <summary>
        /// The timeline starts with background music at 0 s. At 2 s the win jingle plays, and 0.5 s
        /// later the result text fades in over 0.3 s. Particles and a banner follow, then the
        /// "first" clip on a win. After that the number pops, shrinks into the corner, and the
        /// buttons fade in before they become clickable.
        /// </summary>
        Co.Routine AnimateUI()
        {
            var resultText = playerRacePosition == 0 ? youWinText : tooBadText;
            // Picks the last Image found under the result text, which is the one that gets faded.
            var resultTextImage = resultText.GetComponentsInChildren<Image>()[^1];

            var positionNumberStartPosition = positionNumber.transform.position;
            // Both offsets scale with screen width against a 1920-pixel reference. At 1920×1080
            // this gives (200, 880); at 1280 wide the offsets become about 133.
            var positionNumberEndPosition =
                new Vector3(200 * Screen.width / 1920f, Screen.height - 200 * Screen.width / 1920f, 0f);

            SFX.PlayClip(backgroundSfx).volume = SaveData.settings.musicVolume;
            return Co.Wait(2f).Then(() =>
                {
                    if (playerRacePosition == 0)
                    {
                        SFX.PlayClip(youWin);
                    }
                })
                .Wait(.5f)
                .Then(() => {
                    // Alpha is zeroed before the object is activated, so it never shows at full
                    // opacity for a frame.
                    resultTextImage.color = Color.white.WithAlpha(0);
                    resultText.SetActive(true);
                })
                .Animate(0.3f, f => { resultTextImage.color = Color.white.WithAlpha(f); }, Co.Ease.InOut)
                .Then(() =>
                {
                    (playerRacePosition == 0 ? youWinParticles : tooBadParticles).SetActive(true);
                    if (playerRacePosition == 0)
                    {
                        winBanner.gameObject.SetActive(true);
                    }
                    else
                    {
                        loseBanner.gameObject.SetActive(true);
                    }
                })
                .Wait(.5f)
                .Then(() => {
                    if (playerRacePosition == 0)
                    {
                        SFX.PlayClip(first);
                    }
                })
                .Wait(0.5f)
                .Then(() =>
                {
                    positionNumber.color = Color.white.WithAlpha(0);
                    positionNumber.enabled = true;
                })
                .Animate(0.3f, f =>
                {
                    positionNumber.color = Color.white.WithAlpha(f);
                    positionNumber.transform.localScale = f.Lerp(Vector3.one, Vector3.one * 1.2f);
                }, Co.Ease.InOut)
                .Animate(0.4f, f => { positionNumber.transform.localScale = f.Lerp(Vector3.one * 1.2f, Vector3.one * 0.8f); }, Co.Ease.Hump)
                .Then(() => { positionNumberStartPosition = positionNumber.transform.position; })
                .Animate(1f, f =>
                {
                    positionNumber.transform.localScale = f.Lerp(Vector3.one * 1.2f, Vector3.one * 0.5f);
                    positionNumber.transform.position = f.Lerp(positionNumberStartPosition, positionNumberEndPosition);
                }, Co.Ease.InOut)
                .Wait(0.5f)
                .Then(() =>
                {
                    // Buttons become visible but transparent and disabled, so they cannot be
                    // pressed mid-fade. Retry appears only after a loss.
                    doneButton.interactable = false;
                    doneButton.GetComponent<Image>().color =
                        doneButton.GetComponent<Image>().color.WithAlpha(0);
                    doneButton.gameObject.SetActive(true);
                    
                    if (playerRacePosition > 0)
                    {
                        retryButton.interactable = false;
                        retryButton.GetComponent<Image>().color =
                            retryButton.GetComponent<Image>().color.WithAlpha(0);
                        retryButton.gameObject.SetActive(true);
                    }
                })
                .Animate(0.3f, f =>
                {
                    doneButton.GetComponent<Image>().color =
                        doneButton.GetComponent<Image>().color.WithAlpha(f);
                    if (playerRacePosition > 0) {
                        retryButton.GetComponent<Image>().color =
                            retryButton.GetComponent<Image>().color.WithAlpha(f);
                    }
                }, Co.Ease.InOut)
                .Then(() =>
                {
                    doneButton.interactable = true;
                    // Gives Done focus so keyboard or controller input can confirm straight away.
                    doneButton.Select();
                    if (playerRacePosition > 0) {
                        retryButton.interactable = true;
                    }
                });
        }

        /// <summary>
        /// Stops the reveal chain, tells the camera to skip, then sets each element to its end
        /// state. Nothing is interpolated, and the clips that the chain plays are not played here.
        /// </summary>
        private void SkipToEnd()
        {
            skipped = true;
            uiAnimationCoroutine.Stop();
            CameraFinder.main.GetComponent<RaceResultsCamera>().SkipToEnd();
            var wonRace = playerRacePosition == 0;
            doneButton.gameObject.SetActive(true);
            doneButton.interactable = true;
            doneButton.Select();
            doneButton.GetComponent<Image>().color = Color.white;
            // Retry is shown only when the player did not win.
            retryButton.gameObject.SetActive(!wonRace);
            retryButton.interactable = true;
            retryButton.GetComponent<Image>().color = Color.white;
            youWinText.SetActive(wonRace);
            youWinText.GetComponent<Image>().color = Color.white;
            youWinParticles.SetActive(wonRace);
            tooBadText.SetActive(!wonRace);
            tooBadText.GetComponent<Image>().color = Color.white;
            tooBadParticles.SetActive(!wonRace);
            positionNumber.enabled = true;
            positionNumber.color = Color.white;
            positionNumber.transform.localScale = Vector3.one * 0.5f;
            // At 1920×1080 this gives (200, 880), which matches the animated end position at that
            // size.
            positionNumber.transform.position = new Vector3(100 + 100 * Screen.width / 1920f,
                Screen.height - 100 - 100 * Screen.height / 1080f, 0f);
            if (playerRacePosition == 0)
            {
                winBanner.SetActive(true);
                // A very high animator speed makes the banner animation reach its end almost at
                // once.
                winBanner.GetComponent<Animator>().speed = 999;
            }
            else
            {
                loseBanner.SetActive(true);
                loseBanner.GetComponent<Animator>().speed = 999;
            }
        }
        
        /// <summary>
        /// Stores the finishing order, with ducks[0] as the winner, and the player's place. It also
        /// passes the place to RaceResultsCamera. Slots past the list's length keep earlier values,
        /// but Start only reads slots below finishedDucksCount.
        /// </summary>
        public static void PopulatePodiumDucks(List<Duck> ducks, int playerPosition)
        {
            podiumDucks = ducks;
            finishedDucksCount = ducks.Count;
            if (finishedDucksCount > 0) {
                firstPlaceDuck = ducks[0];
            }
            if (finishedDucksCount > 1) {
                secondPlaceDuck = ducks[1];
            }
            if (finishedDucksCount > 2) {
                thirdPlaceDuck = ducks[2];
            }
            if (finishedDucksCount > 3) {
                fourthPlaceDuck = ducks[3];
            }
            playerRacePosition = playerPosition;
            RaceResultsCamera.PopulatePodiumDuckStats(playerPosition);
        }
    }
}
