/*
 * Editor-created asset that only holds references, two tile prefabs, two materials and two audio
 * clips, and has no logic of its own.
 */
using UnityEngine;

namespace The_Flock
{
    [CreateAssetMenu(fileName = "FlockObjectInfo", menuName = "ScriptableObjects/TheFlock/FlockObjectInfo")]
    public class FlockObjectInfoScriptable : ScriptableObject
    {
        [Space(10)] public GameObject marginTilePrefab;
        public GameObject occupiedTilePrefab;
        [Space(10)] public Material placedOccupied;
        public Material placedMargin;
        public AudioClip building;
        public AudioClip buildingFallingApart;
    }
}
