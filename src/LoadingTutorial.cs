/*
 * Shows a loading screen where a dog character reads one tip while the next scene loads. Show
 * creates the screen, stores the target scene and completion callback and loads the tip sets.
 * Start picks a tip, opens the dialogue and slides the character in; AnimateMouth talks until the
 * text stops scrolling, then ChangeScene loads the scene, closes the dialogue and slides out, and
 * Finish calls the callback and destroys the screen. ShouldShowTutorial decides beforehand whether
 * a transition gets this screen.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Mivoza;

public class LoadingTutorial : MonoBehaviour {
	[System.Serializable]
	public class TutorialTexts {
		public TutorialText[] tutorials;
		public TutorialTexts (string assetName) {
			// Parses into a temporary object and copies its array, since a constructor cannot
			// replace the object being built.
			TutorialTexts texts = JsonUtility.FromJson<TutorialTexts>(ResourcesCache.LoadTextAsset(assetName).text);
			tutorials = texts.tutorials;
		}
	}

	[System.Serializable]
	public class TutorialText {
		public string id;
		public string text;
		public Tutorial.Expression expression;
	}

	public Tutorial.Expression[] expressions;
	public Transform dougContainer;

	private Tutorial.Expression expression;
	private System.Action onComplete;
	private string targetScene = "Tutorial Test";
	public static LoadingTutorial instance;
	private static TutorialTexts preSpringMeadowsTutorials;
	private static TutorialTexts flockTutorials;
	private static TutorialTexts overworldTutorials;
	private static TutorialTexts tournamentTutorials;
	private static TutorialTexts trainingTutorials;
	private static TutorialTexts raceTutorials;
	private int mouthId = 0;

	/// <summary>
	/// The first transition of a session never shows a tip.
	/// </summary>
	static bool firstTransition = true;
	
	Tutorial.Expression GetExpression (Tutorial.Expression.Type type) {
		// Throws if no expression of that type is assigned.
		return expressions.First(e => e.type == type);
	}

	public static void Show (string targetScene, System.Action completeAction) {
		instance = ResourcesCache.Instantiate("Loading Tutorial").GetComponent<LoadingTutorial>();
		instance.targetScene = targetScene;
		instance.onComplete = completeAction;

		DontDestroyOnLoad(instance.gameObject);
		// All six tip sets are read again on every Show.
		preSpringMeadowsTutorials = new TutorialTexts("TutorialsPreSpringMeadows");
		flockTutorials = new TutorialTexts("TutorialsFlock");
		overworldTutorials = new TutorialTexts("TutorialsOverworld");
		tournamentTutorials = new TutorialTexts("TutorialsTournament");
		trainingTutorials = new TutorialTexts("TutorialsTraining");
		raceTutorials = new TutorialTexts("TutorialsRace");
	}

	private string PickTutorial () {
		if (targetScene == null) {
			return PickTutorial(overworldTutorials);
		} else if (targetScene.Contains("Beginner") || targetScene.Contains("Pro")) {
			if (SaveData.profile.flockDucks.Count < 2) {
				return PickTutorial(preSpringMeadowsTutorials);
			} else {
				return PickTutorial(trainingTutorials);
			}
		} else if (targetScene == "The Flock") {
			return PickTutorial(flockTutorials);
		} else if (targetScene == "Tournament") {
			return PickTutorial(tournamentTutorials);
		} else if (targetScene == "Race") {
			return PickTutorial(raceTutorials);
		} else {
			return PickTutorial(overworldTutorials);
		}
	}

	private string PickTutorial (TutorialTexts tutorialSet) {
		// Tips come in file order, each marked as seen when picked. Once all are seen, every seen
		// id containing the first character of the set's first id is forgotten and the pick is
		// retried, so the set starts over.
		List<TutorialText> validTutorials = tutorialSet.tutorials.Where(t => !SaveData.profile.seenTutorials.Contains(t.id)).ToList();
		if (!validTutorials.Any()) {
			SaveData.profile.seenTutorials = SaveData.profile.seenTutorials.Where(t => !t.Contains(tutorialSet.tutorials[0].id[0])).ToList();
			return PickTutorial(tutorialSet);
		}
		TutorialText chosen = validTutorials.First();
		SaveData.profile.seenTutorials.Add(chosen.id);
		return chosen.text;
	}

	private void Start () {
		print(CameraFinder.main);
		if (!CameraFinder.main) {
			CameraFinder.UpdateMainCamera();
		}


		string text = PickTutorial();

		Dialogue.scale = 1.5f;
		Dialogue.speakerHighlightColour = ExtensionMethods.HexToColor("D63C3C");
		Dialogue.SetName("Doug the Dog");
		Dialogue.ShowSimple(text, new Vector2(0.15f, 0), 500, CameraFinder.main.ViewportToScreenPoint(new Vector3(0.1f, 0.3f)));
		Dialogue.canvasSortOrder = 32001;

		expression = GetExpression(Tutorial.Expression.Type.Normal);
		expression.container.gameObject.Activate();
		expression.eyelids.enabled = false;

		// Slides in from below over 0.2 s on unscaled time.
		dougContainer.SetLocalPosY(-1300);
		Co.Animate(0.2f, f => {
			dougContainer.SetLocalPosY(Mathf.Lerp(-1400, -540, f));
		}, Co.Ease.Out).Then(AnimateMouth).Unscaled();
	}

	public static bool ShouldShowTutorial (string targetScene) {
		if (firstTransition) {
			firstTransition = false;
			return false;
		}
		if (!SaveData.profile.tutorialComplete) { return false; }
		if (Tutorial.showTutorial) { return false; }
		// No tip when leaving the map for the scene it was entered from, when reloading the
		// current scene, or for the listed menu and result scenes.
		if (Game.sceneName == "World Map" && targetScene == WorldMap.originSceneName) { return false; }
		if (targetScene == Game.sceneName) { return false; }
		if (targetScene == "World Map") { return false; }
		if (targetScene == "Prize Reveal") { return false; }
		if (targetScene == "Race Results") { return false; }
		if (targetScene == "Champion Reveal") { return false; }
		if (targetScene == "Pre-Race Screen") { return false; }
		if (targetScene == "Cloud Pipes") { return false; }
		if (targetScene == "Beach Clean Up") { return false; }
		if (targetScene == "Title Screen") { return false; }

		return true;
	}

	void AnimateMouth () {
		// Cycles the mouth sprites every 0.05 to 0.15 s while the text scrolls, then closes the
		// mouth, shows the eyelids for 0.15 s and waits 2 s before changing scene.
		Co.Wait(Random.Range(0.05f, 0.15f)).Then(() => {
			mouthId++;
			expression.mouth.sprite = expression.mouthOptions[mouthId % expression.mouthOptions.Length];
			if (Dialogue.IsTextScrolling()) {
				AnimateMouth();
			} else {
				expression.mouth.sprite = expression.mouthOptions[0];
				expression.eyelids.enabled = true;
				Co.Wait(0.15f).Then(() => expression.eyelids.enabled = false).Wait(2).Then(ChangeScene).Unscaled();
			}
		}).Unscaled();
	}

	void ChangeScene () {
		SaveData.Save();
		// The dialogue is kept across the load and closed only ten frames after the target scene
		// is active.
		DontDestroyOnLoad(Dialogue.instance.gameObject);
		Game.LoadScene(targetScene);
		Co.WaitUntil(() => Game.sceneName == targetScene).WaitForFrames(10).Then(() => {
			Resources.UnloadUnusedAssets();
			Dialogue.Close();
		})
		.Animate(0.2f, f => {
			dougContainer.SetLocalPosY(Mathf.Lerp(-540, -1400, f));
		}, Co.Ease.In)
		.Then(Finish).Unscaled();
	}

	void Finish () {
		onComplete?.Invoke();
		SavingSpinner.LoadForSeconds(2);

		// The screen is destroyed a frame later, after the callback has run.
		Co.WaitOneFrame().Then(() => {
			Destroy(gameObject);
		});
	}
}
