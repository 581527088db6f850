/*
 * Stores each profile as Base64-encoded JSON in a per-key file under Unity's persistent data path.
 * On load, any profile still kept in PlayerPrefs under that key is moved into the file first.
 */
using System;
using System.IO;
using UnityEngine;

namespace SteamCloudSaving {
public static class SaveLoadFile
{
	const string fileStarter = "/SteamCloud_DuckLife9_";
	const string fileType = ".duck";
	static string GenerateFilePath(string saveDataKey) {
		return Application.persistentDataPath + fileStarter + saveDataKey + fileType; 
	}
	/// <summary>
	/// The JsonUtility output is UTF-8 Base64 encoded before writing, and it replaces any existing
	/// file.
	/// </summary>
	public static void Save(SaveData.Profile profile, string saveDataKey) {
		var saveProfile = SendProfileToJson(profile);
		saveProfile = Base64Encode(saveProfile);
		File.WriteAllText(GenerateFilePath(saveDataKey), saveProfile);
	}
	/// <summary>
	/// Instead of removing the file, this overwrites it with a default profile; a missing file
	/// stays missing.
	/// </summary>
	public static void DeleteSave(string saveDataKey) {
		if (File.Exists(GenerateFilePath(saveDataKey))) {
			Debug.Log("Delete Profile");
			Save(new SaveData.Profile(), saveDataKey);
		}
	}
	public static SaveData.Profile Load(string saveDataKey) {
		var saveData = PlayerPrefs.GetString(saveDataKey, "");
		// The PlayerPrefs key is deleted after it is read, so later loads read the file written
		// just below.
		if (saveData != "") {
			// Load old PlayerPrefs data
			Debug.Log("Loaded old save");
			PlayerPrefs.DeleteKey(saveDataKey);
			var oldSave = JsonUtility.FromJson<SaveData.Profile>(saveData);
			Save(oldSave, saveDataKey);
			return oldSave;
		}
		Debug.Log("FilePath: " + GenerateFilePath(saveDataKey));
		if (File.Exists(GenerateFilePath(saveDataKey))) {
			return SaveData.CleanseProfile(GetProfileFromJson(Base64Decode(File.ReadAllText(GenerateFilePath(saveDataKey)))));
		} else {
			// If there is no file yet, a fresh default profile is returned.
			return new SaveData.Profile();
		}
	}

	public static string LoadString(string saveDataKey) {
		var path = GenerateFilePath(saveDataKey);
		if (!File.Exists(path)) { return ""; }
		return Base64Decode(File.ReadAllText(path));
	}
	public static void SaveString(string saveDataKey, string data) {
		SaveData.Profile profile;
		try {
			// Parsing first means only text that JsonUtility accepts is stored; empty input
			// becomes a default profile.
			profile = JsonUtility.FromJson<SaveData.Profile>(string.IsNullOrEmpty(data) ? "{}" : data);
		} catch (Exception e) {
			Debug.LogError("Error parsing save data" + e);
			return;
		}
		Save(profile, saveDataKey);
	}

	public static SaveData.Profile GetProfileFromJson(string profile) {
		if (string.IsNullOrEmpty(profile)) {
			Debug.Log("Set profile");
			profile = "{}";
		}
		try {
			return JsonUtility.FromJson<SaveData.Profile>(profile);
		} catch (Exception e) {
			Debug.LogError("Error loading save file" + e);

			return new SaveData.Profile();
		}
	}

	public static string SendProfileToJson(SaveData.Profile profile) {
		return JsonUtility.ToJson(profile);
	}

	public static string Base64Encode(string plainText) {
        var plainTextBytes = System.Text.Encoding.UTF8.GetBytes(plainText);
        // For example, "{}" encodes to "e30=".
        return System.Convert.ToBase64String(plainTextBytes);
    }
    public static string Base64Decode(string base64EncodedData) {
        // Convert.FromBase64String throws FormatException for text that is not valid Base64.
        var base64EncodedBytes = System.Convert.FromBase64String(base64EncodedData);
        return System.Text.Encoding.UTF8.GetString(base64EncodedBytes);
    }
}
}
