/*
 * Uploads the stored "SaveData" player preference under a new random code, and fetches saved data
 * back by such a code, both through Server with results passed to the given callbacks.
 */
using System;
using UnityEngine;

namespace Mivoza
{
	public class SaveTransfer
	{
		public static string UploadData(Action<string> onSuccess, Action<string> onError)
		{
			string code = GetCode();

			string saveData = PlayerPrefs.GetString("SaveData", "{}");
			Server.url = "https://transfer.example/save-transfer.php";
			Server.Post(onSuccess, onError, "UploadData", code, saveData);

			return code;
		}

		public static void GetData(string code, Action<string> onSuccess, Action<string> onError)
		{
			Server.url = "https://transfer.example/save-transfer.php";
			Server.Get(onSuccess, onError, "GetData", code);
		}

		static string GetCode()
		{
			// If Random returns an element each time, five picks from these 21 consonants give
			// 21^5 = 4,084,101 possible codes.
			char[] validCharacters = new char[] { 'B', 'C', 'D', 'F', 'G', 'H', 'J', 'K', 'L', 'M', 'N', 'P', 'Q', 'R', 'S', 'T', 'V', 'W', 'X', 'Y', 'Z' };

			return new string(new char[] {
				validCharacters.Random(),
				validCharacters.Random(),
				validCharacters.Random(),
				validCharacters.Random(),
				validCharacters.Random(),
			});
		}
	}
}
