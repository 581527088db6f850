using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A door panel of the pro running tube. It starts open or shut; a button panel opens every shut
/// door at once.
/// </summary>
public class RunProDoors : MonoBehaviour
{
    static readonly List<RunProDoors> doors = new List<RunProDoors>();
    public bool open;

    public void Init(bool startOpen)
    {
        if (!doors.Contains(this)) doors.Add(this);
        SetOpen(startOpen);
    }

    public static void Open()
    {
        doors.RemoveAll(door => !door);
        foreach (var door in doors) door.SetOpen(true);
    }

    void SetOpen(bool value)
    {
        open = value;
        // An open door lets the runner through.
        foreach (var doorCollider in GetComponentsInChildren<Collider>()) doorCollider.enabled = !value;
    }

    void OnDestroy() => doors.Remove(this);
}
