/*
 * Plays one-shot and looping sound effects, each on a new GameObject with its own AudioSource
 * under a shared "SFX" parent. Every play goes through PlayClip(Clip). That method skips playback
 * when sound is disabled in the profile, or while LoadingTutorial.instance exists unless
 * playIfLoading is set, and it records each clip in playingClips. Non-looping sources are removed
 * and destroyed one second after their clip length, and looping ones remain until StopClip. The
 * object-attached variants pan by the object's horizontal viewport position and lower volume
 * linearly with its distance from a point in front of the camera.
 */
using Sirenix.OdinInspector;
using Sirenix.Utilities;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Mivoza
{
	/// <summary>
	/// Example usage: SFX.PlayClip ( clipA );
	///
	/// Manage playing audio clips easily by just having to call this class.
	/// </summary>
	public class SFX
	{
		public static Transform _container;

		private static List<Clip> playingClips;

		public static Transform container
		{
			get
			{
				if (!_container)
				{
					_container = new GameObject("SFX").transform;
				}

				return _container;
			}
		}

		/// <summary>
		/// Returns 1 within 10 units of a point cameraFocusDistance ahead of the camera, 0 beyond
		/// 30, and a linear blend between these, so a distance of 20 units gives 0.5.
		/// </summary>
		public static float GetVolumeAtPosition(Vector3 worldPosition, float cameraFocusDistance = 20)
		{
			Vector3 cameraFocusPosition = CameraFinder.main.transform.position + (CameraFinder.main.transform.forward * cameraFocusDistance);

			float min = 10;
			float max = 30;

			float currentDistance = Vector3.Distance(worldPosition, cameraFocusPosition);

			return Mathf.InverseLerp(max, min, currentDistance);
		}

		public static void StopClip(AudioClip clip)
		{
			if (playingClips == null)
			{
				return;
			}

			// Removal happens on a copy because playingClips is still being enumerated by Where.
			List<Clip> newPlayingClips = new List<Clip>();
			newPlayingClips.AddRange(playingClips);
			playingClips.Where(c => c.clip == clip).ForEach(c =>
			{
				newPlayingClips.Remove(c);
				c.loop = false;
				c.source.Stop();
			});
			playingClips = newPlayingClips;
		}

		public static AudioSource PlayClip(AudioClip clip, bool playIfLoading = false, bool usePitch = false)
		{
			return PlayClip(new Clip() { clip = clip }, playIfLoading);
		}

		public static AudioSource PlayClipOnObject(AudioClip audioClip, GameObject gameObject, float distance) => PlayClipOnObject(audioClip, gameObject, maxDistance: distance);

		public static AudioSource PlayClipOnObject(AudioClip audioClip, GameObject gameObject, float maxDistance = 20, float maxVolume = 1)
		{
			// Returns null without playing when the object already starts out beyond maxDistance.
			if (DistanceToCameraCentre(gameObject) > maxDistance)
			{
				return null;
			}

			AudioSource clip = PlayClip(audioClip);

			if (clip == null)
			{
				return null;
			}

			clip.volume = 0f;
			Co.DoForDuration(audioClip.length, () =>
			{
				if (!gameObject || !gameObject.activeSelf)
				{
					return;
				}

				clip.panStereo = CameraFinder.main.WorldToViewportPoint(gameObject.transform.position).x.Lerp(-1, 1);

				float distance = DistanceToCameraCentre(gameObject);
				// Volume falls off linearly: with maxDistance 20 and distance 5, volume is
				// maxVolume × sfxVolume × 0.75.
				clip.volume = maxVolume * SaveData.settings.sfxVolume * (maxDistance - distance) / maxDistance;
			});

			return clip;
		}

		public static AudioSource PlayLoopingClipOnObject(AudioClip audioClip, GameObject gameObject, float maxDistance = 20)
		{
			if (DistanceToCameraCentre(gameObject) > maxDistance)
			{
				return null;
			}

			AudioSource clip = PlayClip(new Clip() { clip = audioClip, loop = true });

			if (clip == null)
			{
				return null;
			}

			clip.volume = 0f;
			clip.loop = true;
			gameObject.Update(() =>
			{
				clip.panStereo = CameraFinder.main.WorldToViewportPoint(gameObject.transform.position).x.Lerp(-1, 1);

				float distance = DistanceToCameraCentre(gameObject);
				// Once the object is out of range the source is stopped, and this callback never
				// plays it again.
				if (distance > maxDistance)
				{
					clip.Stop();
					return;
				}
				clip.volume = SaveData.settings.sfxVolume * (maxDistance - distance) / maxDistance;
			});

			return clip;
		}

		internal static float DistanceToCameraCentre(GameObject gameObject)
		{
			return DistanceToCameraCentre(gameObject.transform.position);
		}
		internal static float DistanceWidthToCamera(GameObject gameObject)
		{
			return DistanceWidthToCamera(gameObject.transform.position);
		}

		internal static float DistanceToCameraCentre(Vector3 position)
		{
			return Vector3.Distance(position, CameraFinder.main.transform.TransformPoint(Vector3.forward * 10));
		}

		internal static float DistanceWidthToCamera(Vector3 position)
		{
			// Only x is replaced, so this equals the absolute x difference between position and
			// the point ten units in front of the camera.
			return Vector3.Distance(position, (position).WithX(CameraFinder.main.transform.TransformPoint(Vector3.forward * 10).x));
		}

		public static AudioSource PlayClip(AudioClip clip, Vector3 worldPosition)
		{
			float pan = CameraFinder.main.WorldToViewportPoint(worldPosition).x.Lerp(-1, 1);

			return PlayClip(new Clip() { clip = clip, pan = pan });
		}

		public static AudioSource PlayClip(Clip clip, bool playIfLoading = false)
		{
			if (!SaveData.profile.soundEnabled)
			{
				return null;
			}

			if (clip.clip == null)
			{
				Debug.Log("SFX ERROR - could not find AudioClip file to play");
				return null;
			}

			if (!playIfLoading && LoadingTutorial.instance)
			{
				return null;
			}

			GameObject source = new GameObject(clip.clip.name);
			source.transform.parent = container;

			AudioSource player = source.AddComponent<AudioSource>();

			player.clip = clip.clip;
			player.loop = clip.loop;
			player.pitch = clip.pitch;
			// The clip's own volume is scaled by the saved SFX volume setting.
			player.volume = clip.volume * SaveData.settings.sfxVolume;
			player.panStereo = clip.pan;

			clip.source = player;
			if (playingClips == null)
			{
				playingClips = new List<Clip>();
			}
			playingClips.Add(clip);

			player.Play();

			if (!clip.loop)
			{
				// Loop is checked again at cleanup time, so a clip switched to looping after it
				// started playing is kept.
				Co.Wait(clip.clip.length + 1f).Then(() =>
				{
					if (!clip.loop)
					{
						playingClips.Remove(clip);
						GameObject.Destroy(source);
					}
				});
			}

			return player;
		}

		#region Classes

		/// <summary>
		/// Holds the playback settings passed into PlayClip; PlayClip fills in source, and
		/// worldPosition only sets pan.
		/// </summary>
		public class Clip
		{
			public AudioClip clip;
			public float pitch = 1;
			public float pan = 0;
			public bool loop;
			public float volume = 1;
			public Vector3 worldPosition
			{
				set
				{
					pan = CameraFinder.main.WorldToViewportPoint(value).x.Lerp(-1, 1);
				}
			}
			public AudioSource source;
		}
		#endregion
	}
}
