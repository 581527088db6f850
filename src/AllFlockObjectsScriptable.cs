/*
 * Asset created from the editor's asset menu that holds FlockObjectScriptable entries in one
 * array.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "AllFlockObjectsScriptable", menuName = "ScriptableObjects/TheFlock/AllFlockObjectsScriptable")]
public class AllFlockObjectsScriptable : ScriptableObject
{
    public FlockObjectScriptable[] flockObjectScriptables;    
}
