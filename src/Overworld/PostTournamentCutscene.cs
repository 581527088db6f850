/*
 * On scene start, reads this area's save record and runs a one-off cutscene only when the champion
 * is beaten and the cutscene not yet viewed. In demo builds an end-of-demo popup is queued
 * instead. Otherwise the champion is queued as a recruit, movement and HUD are frozen, and after
 * one second PlayPostTournamentCutscene places both ducks, runs the champion's dialogue, then
 * either starts the obstacle scene or ends the cutscene under a transition. The static playing
 * flag is set when the dialogue scene starts and cleared in Awake and EndPostTournamentCutscene.
 */
namespace Overworld
{
	using System.Linq;
	using UnityEngine;
	using Mivoza;
	using static Mivoza.Co;
	using static Mivoza.ExtensionMethods;

	public class PostTournamentCutscene : MonoBehaviour
	{
		/// <summary>
		/// Selects which area's save record overworldAreaSave reads and writes.
		/// </summary>
		public WorldMap.Area area;
		public OverworldNpcDuck championDuck;
		public bool playerFaceLeftDuringDialogue;
		public Vector3 playerDialoguePosition;
		public Vector3 championDialoguePosition;

		// for cutscenes where your duck needs break something apart with a tool
		public bool clearObstacle;
		public Vector3 clearObstacleCutsceneCameraPosition;
		public Vector3 clearObstacleCutsceneCameraRotationEuler;

		public Vector3 playerAfterCutscenePosition;

		/// <summary>
		/// Static, so every instance shares it; Awake clears it on each scene load so a value from
		/// an earlier scene does not linger.
		/// </summary>
		public static bool playing;

		/// <summary>
		/// Fetched from SaveData on every access rather than cached.
		/// </summary>
		protected SaveData.OverworldArea overworldAreaSave => SaveData.GetOverworldArea(area);

		void Awake() => playing = false;

		void Start()
		{
			// Hidden by default; only PlayPostTournamentCutscene shows it.
			championDuck.gameObject.SetActive(false);
			print("Beaten tournament champion: " + overworldAreaSave.beatenTournamentChampion);
			print("postTournamentCutsceneViewed: " + overworldAreaSave.postTournamentCutsceneViewed);
			if(overworldAreaSave.beatenTournamentChampion && !overworldAreaSave.postTournamentCutsceneViewed)
			{
				Debug.Log("Triggering post tournament cutscene");
				// Set before anything plays, so a later Start in this area sees it as viewed and
				// skips the cutscene even if this one is left early.
				overworldAreaSave.postTournamentCutsceneViewed = true;
				if(Demo.isDemo)
				{
					Co.Wait(0.1f).Then(() =>
					{
						PopupManager.AddToQueue(new EndOfDemo
						{
							mode = EndOfDemo.EndOfDemoPopupMode.DefeatedChampion
						});
					});
				}
				else
				{
					// The champion is the first whose homeArea matches the profile's current area,
					// not the area field; First throws if none matches.
					RecruitQueue.Push(new()
					{
						duck = Tournament.champions.First(c => c.homeArea == SaveData.profile.currentArea),
						areaRaceId = -1
					}, true);
					OverworldDuckMovement.instance.ToggleMovement(false, true);
					OverworldHUD.instance.Hide();
					Transition.targetScene = Game.sceneName;
					// Movement and HUD are frozen now, so the player cannot act during the
					// one-second gap before the scene starts.
					Co.Wait(1f).Then(PlayPostTournamentCutscene);
				}

			}
		}

		void OnDrawGizmos()
		{
			Gizmos.color = Color.magenta;
			Gizmos.DrawSphere(playerDialoguePosition, 0.2f);
			Gizmos.color = Color.yellow;
			Gizmos.DrawSphere(championDialoguePosition, 0.2f);
		}

		/// <summary>
		/// Unity calls Reset when the component is reset in the editor, so this clears the viewed
		/// flag and lets the cutscene trigger again.
		/// </summary>
		void Reset() => overworldAreaSave.postTournamentCutsceneViewed = false;

		public void PlayPostTournamentCutscene()
		{
			playing = true;
			championDuck.gameObject.SetActive(true);
			OverworldMainDuck.instance.CachePosition(playerDialoguePosition);
			var player = OverworldDuckMovement.instance;
			// stop player from moving
			player.ToggleMovement(false, true);
			player.gameObject.transform.position = playerDialoguePosition;
			// Holds the rigidbody at the dialogue spot for half a second, on top of the one-off
			// transform write above.
			DoForDuration(0.5f, () => OverworldDuckMovement.instance.rb.position = playerDialoguePosition);
			player.duckAnimation.Idle(playerFaceLeftDuringDialogue ? DuckAnimation.LEFT : DuckAnimation.RIGHT, DuckAnimation.IdleType.Breathe);

			championDuck.gameObject.transform.position = championDialoguePosition;

			// The player cannot leave the dialogue until it ends; the last step of the chain below
			// sets this back to true.
			Dialogue.canExit = false;
			OverworldMainDuck.instance.ResetInteractableNpc();
			OverworldMainDuck.instance.TrySetInteractableNpc(championDuck);
			OverworldNpcManager.instance.dialogueInProgress = true;

			championDuck.MovePlayerToTalkingPosition();

			// Chain: start the dialogue after five frames, wait until it is running, turn the
			// champion toward the player, wait until it closes, then branch on clearObstacle.
			WaitForFrames(5).
			// hack, trying to start dialog the next frame didn't work..
			Then(championDuck.StartDialogue).
			WaitUntil(Dialogue.InProgress).
			Then(() =>
			{
				// face toward player
				bool shouldFaceRight = CameraFinder.main.WorldToScreenPoint(championDuck.avatar.transform.position).x <
					CameraFinder.main.WorldToScreenPoint(OverworldMainDuck.instance.avatar.transform.position).x;
				// Compares the two avatars' screen x: if the champion is left of the player on
				// screen, it faces right, otherwise left.
				championDuck.GetComponentInChildren<DuckAnimation>().Idle(shouldFaceRight ? DuckAnimation.RIGHT : DuckAnimation.LEFT, championDuck.idleAnimationType);
				championDuck.GetComponentInChildren<DuckAnimation>().ForceLastAnimation();
			}).
			WaitUntil(() => !Dialogue.InProgress()).
			Then(() =>
			{
				Dialogue.canExit = true;

				if(clearObstacle)
				{
					PlayObstacleClearCutscene();
				}
				else
				{
					// Only this branch ends the cutscene from here; the clearObstacle branch does
					// not call EndPostTournamentCutscene in this method.
					Transition.ToAction(EndPostTournamentCutscene);
				}
			});
		}

		protected virtual void EndPostTournamentCutscene()
		{
			playing = false;
			// Turns back on the world camera that PlayObstacleClearCutscene disables.
			WorldCamera.instance.enabled = true;
			championDuck.gameObject.SetActive(false);
			// The navmesh agent is off while the transform is moved; the position is written again
			// five frames later, before movement is restored.
			OverworldDuckMovement.instance.agent.enabled = false;
			OverworldDuckMovement.instance.transform.position = playerAfterCutscenePosition;

			// Wait 5 frames and set transform position again so the player stays at the after-cutscene position
			Co.WaitForFrames(5).Then(() =>
			{
				OverworldDuckMovement.instance.transform.position = playerAfterCutscenePosition;
				OverworldDuckMovement.instance.ToggleMovement(true, true);
			});

			OverworldHUD.instance.StopHiding();
		}

		protected virtual void PlayObstacleClearCutscene()
		{
			OverworldHUD.instance.Hide();
			WorldCamera.instance.enabled = false;
			// Crystal Desert has its own cutscene animation that doesn't require camera repositioning
			if(this is CrystalDesertPostTournamentCutscene) { return; }
			CameraFinder.main.transform.position = clearObstacleCutsceneCameraPosition;
			CameraFinder.main.transform.rotation = Quaternion.Euler(clearObstacleCutsceneCameraRotationEuler);
		}
	}
}
