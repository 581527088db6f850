/*
 * Holds the player's progress as static fields shared by every scene: coins, seeds, skill
 * experience, appearance, race completion and the latest finishing order. SaveData writes these
 * fields to PlayerPrefs, but only outside challenges. LoadData reads them back, and DeleteData
 * resets the stored copy.
 */
using UnityEngine;

namespace DuckLife1 {
    public class Globals : MonoBehaviour {
		public static bool music = true;

		public static int coins = 0;
		public static int seed = 5;
		public static int blueseed = 0;
		public static float energyxp = 0;
		public static float flyxp = 0;
		public static float runxp = 0;
		public static float swimxp = 0;

		public static int colour = 1;
		public static int hat = 0;

		/// <summary>
		/// One flag per race, indexed by race number. HatBtn forces slot 0 to true.
		/// </summary>
		public static bool[] completed = new bool[15];
		/// <summary>
		/// Finishing order: slot i holds the duck that placed i + 1, numbered 1 for the player up
		/// to 4, with 0 for an empty slot.
		/// </summary>
		public static int[] results = new int[4];
		public static int currentrace = 1;
		public static int enelvl = 0;
		public static MusicChanger.Type currentmusic = MusicChanger.Type.nothing;

		public static void SaveData() {
			// Challenge 0 means normal play, so challenge runs never overwrite saved progress.
			if (G.currentchallenge == 0) {
				PlayerPrefs.SetInt("music", music ? 1 : 0);
				PlayerPrefs.SetInt("coins", coins);
				PlayerPrefs.SetInt("seed", seed);
				PlayerPrefs.SetInt("blueseed", blueseed);
				PlayerPrefs.SetFloat("energyxp", energyxp);
				PlayerPrefs.SetFloat("flyxp", flyxp);
				PlayerPrefs.SetFloat("runxp", runxp);
				PlayerPrefs.SetFloat("swimxp", swimxp);
				PlayerPrefs.SetInt("colour", colour);
				PlayerPrefs.SetInt("hat", hat);
				var s = "";
				foreach (var item in completed) {
					s += item ? "t" : "f";
				}
				PlayerPrefs.SetString("completed", s);
			}
		}

		/// <summary>
		/// Only the stored values change. The static fields keep their current values until
		/// LoadData runs.
		/// </summary>
		public static void DeleteData() {
			PlayerPrefs.SetInt("music", 1);
			PlayerPrefs.SetInt("coins", 0);
			PlayerPrefs.SetInt("seed", 5);
			PlayerPrefs.SetInt("blueseed", 0);
			PlayerPrefs.SetFloat("energyxp", 0);
			PlayerPrefs.SetFloat("flyxp", 0);
			PlayerPrefs.SetFloat("runxp", 0);
			PlayerPrefs.SetFloat("swimxp", 0);
			PlayerPrefs.SetInt("colour", 1);
			PlayerPrefs.SetInt("hat", 0);
			PlayerPrefs.SetString("completed", "fffffffffffffff");
		}

		public static void LoadData() {
			music = PlayerPrefs.GetInt("music", 1) == 1;
			coins = PlayerPrefs.GetInt("coins");
			seed = PlayerPrefs.GetInt("seed");
			blueseed = PlayerPrefs.GetInt("blueseed");
			energyxp = PlayerPrefs.GetFloat("energyxp");
			flyxp = PlayerPrefs.GetFloat("flyxp");
			runxp = PlayerPrefs.GetFloat("runxp");
			swimxp = PlayerPrefs.GetFloat("swimxp");
			colour = PlayerPrefs.GetInt("colour");
			hat = PlayerPrefs.GetInt("hat");
			var s = PlayerPrefs.GetString("completed");
			var count = 0;
			// Each 't' or 'f' fills one completed slot in order. A missing key gives an empty
			// string and leaves the array as it is.
			foreach (var item in s) {
				completed[count] = item == 't';
				count++;
			}
			// Missing keys read as 0, so colour falls back to 1 and seed to 5. A stored seed count
			// of 0 also loads as 5.
			colour = colour == 0 ? 1 : colour;
			seed = seed == 0 ? 5 : seed;
		}
	}
}
