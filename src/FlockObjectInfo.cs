/*
 * Serializable records that pair a name and id with thought strings, plus an array wrapper.
 */
using UnityEngine;

[System.Serializable]
public class FlockObjectInfos
{
    public FlockObjectInfo[] thoughtInfo;
}

[System.Serializable]
public class FlockObjectInfo
{
    public string name;
    public int id;
    public string[] thoughts;
}
