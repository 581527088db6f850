/*
 * Plays a podium camera move: a four-second eased run along a rail, a one-second pause, then a
 * one-second eased blend to the checkpoint for the player's finishing place. The place is held in
 * a static field that PopulatePodiumDuckStats sets, so it must be set before Start builds the
 * chain and before SkipToEnd, which stops the chain and jumps straight to that checkpoint.
 */
using System.Collections.Generic;
using Mivoza;
using UnityEngine;

namespace RaceResults
{
	public class RaceResultsCamera : MonoBehaviour
	{
		/// <summary>
		/// Zero-based index into allCheckpoints, so only 0 to 3 are valid; 0 picks the first-place
		/// view.
		/// </summary>
		private static int playerRacePosition;

		[System.Serializable]
		public class CameraAnimationCheckpoint
		{
			public Vector3 position;
			public Vector3 rotationEuler;
		}

		public List<CameraAnimationCheckpoint> cameraAnimationCheckpoints;

		CameraAnimationCheckpoint[] allCheckpoints => new CameraAnimationCheckpoint[]
		{
			firstPlaceCameraCheckpoint,
			secondPlaceCameraCheckpoint,
			thirdPlaceCameraCheckpoint,
			fourthPlaceCameraCheckpoint
		};

		public CameraRails cameraRails;

		public CameraAnimationCheckpoint firstPlaceCameraCheckpoint;
		public CameraAnimationCheckpoint secondPlaceCameraCheckpoint;
		public CameraAnimationCheckpoint thirdPlaceCameraCheckpoint;
		public CameraAnimationCheckpoint fourthPlaceCameraCheckpoint;
		
		Co.Routine cameraMovementCoroutine;
		
		void Start()
		{
			cameraMovementCoroutine = Co.Animate(4, (f) => 
			{
				cameraRails.value = f;
			}, Co.Ease.InOut).Then(() =>
			{
				cameraRails.enabled = false;
			})
			.Wait(1).Animate(1, (f) => 
			{
				// The start point is re-read every frame, so each step blends from wherever the
				// previous step left the camera.
				Vector3	   oldPosition = transform.position;
				Quaternion oldRotation = transform.rotation;
				
				Vector3	   newPosition = allCheckpoints[playerRacePosition].position;
				Quaternion newRotation = Quaternion.Euler(allCheckpoints[playerRacePosition].rotationEuler);
				
				transform.position = Mivoza.ExtensionMethods.Lerp(f, oldPosition, newPosition);
				transform.rotation = Mivoza.ExtensionMethods.Lerp(f, oldRotation, newRotation);
			}, Co.Ease.InOut);
		}

		// Update is called once per frame
		void Update()
		{
			
		}
		
		public static void PopulatePodiumDuckStats(int playerPosition)
		{
			playerRacePosition = playerPosition;
		}

		public void SkipToEnd()
		{
			// Stopped first so a still-running step can't move the camera after the snap.
			cameraMovementCoroutine.Stop();
			cameraRails.enabled = false;
			
			CameraAnimationCheckpoint newPosition = allCheckpoints[playerRacePosition];
				
			transform.position = newPosition.position;
			transform.rotation = Quaternion.Euler(newPosition.rotationEuler);
		}
	}
}
