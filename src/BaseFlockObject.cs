/*
 * Name and thoughts come from the subclass's GetInfo and are recomputed on every read; the helper
 * overload parses a JSON asset under Thoughts and returns the entry at index id.
 */
using Mivoza;
using UnityEngine;
using UnityEngine.Serialization;


public abstract class BaseFlockObject : MonoBehaviour
{
	public int id;
	protected abstract FlockObjectInfo GetInfo();
	
	public AIGrid currentGrid { get; set; }
	
	protected FlockObjectInfo GetInfo(string textAssetName) =>
		JsonUtility.FromJson<FlockObjectInfos>(ResourcesCache.LoadTextAsset($"Thoughts/{textAssetName}").text)
			.thoughtInfo[id];

	public string GetName() => GetInfo().name;

	public string[] GetThoughts() => GetInfo().thoughts;

	public string name => GetName();
	public string[] thoughts => GetThoughts();
}
