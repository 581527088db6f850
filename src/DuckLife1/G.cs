/*
 * Holds static game settings: challenge progress, language, build flags, and preferences read
 * straight from PlayerPrefs. SaveData and LoadData store the 20 challenge flags as a string of 't'
 * and 'f' characters. The haptics and mute properties read and write their own keys on every
 * access.
 */
using UnityEngine;

namespace DuckLife1 {
    public class G : MonoBehaviour {
		public static int currentchallenge = 0;
		public static bool[] challengescomplete = new bool[20];
		public static int[] combotarget;
		public static int challengetarget = 2000;
		public static Languages language = Languages.English;
		public static bool lite = false;
		public static bool showpromo = false;
		public static bool iscombo = false;
		public static int combodone = 0;
		public static string[] combolevels;

		public static void SaveData() {
			PlayerPrefs.SetString("challengescomplete", ConvertBoolToString(challengescomplete));
		}
		public static void LoadData() {
			challengescomplete = ConvertStringToBool(PlayerPrefs.GetString("challengescomplete"));
		}

		private static string ConvertBoolToString(bool[] input) {
			var s = "";
			for (int i = 0; i < input.Length; i++) {
				s += input[i] ? "t" : "f";
			}
			return s;
		}
		/// <summary>
		/// Always returns 20 slots. A missing key reads as an empty string, which leaves every flag
		/// false.
		/// </summary>
		private static bool[] ConvertStringToBool(string input) {
			bool[] s = new bool[20];
			for (int i = 0; i < input.Length; i++) {
				s[i] = input[i] == 't';
			}
			return s;
		}

		public static bool hapticsEnabled {
			get {
				// On first read, haptics default to on for iPhone builds and off elsewhere, and
				// that default is stored.
				if (!PlayerPrefs.HasKey("hapticsEnabled")) {
					PlayerPrefs.SetInt("hapticsEnabled", Application.platform == RuntimePlatform.IPhonePlayer ? 1 : 0);
				}
				return PlayerPrefs.GetInt("hapticsEnabled") == 1;
			}
			set {
				PlayerPrefs.SetInt("hapticsEnabled", value ? 1 : 0);
			}
		}

		public static bool desktop {
			get {
				// Any platform other than iPhone or Android counts as desktop.
				return Application.platform != RuntimePlatform.IPhonePlayer && Application.platform != RuntimePlatform.Android;
			}
        }
        public static bool mute {
			get {
				return PlayerPrefs.GetInt("mute") == 1;
			}
			set {
				PlayerPrefs.SetInt("mute", value ? 1 : 0);
				// Writes the preference to disk at once rather than waiting for a later save.
				PlayerPrefs.Save();
			}
		}

		public enum Languages {
			English,
			French
		}
	}
}
