/*
 * Keeps an ordered list of Flume segments, created lazily by the first AddFlume. GetFlumes and
 * GetLength handle a group that was never filled. gold, RemoveLast and GetEndJoint index into the
 * list directly.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class FlumeGroup : MonoBehaviour
{
    private List<Flume> flumes;

    public bool gold { get => flumes[0].gold; }

    public List<Flume> GetFlumes() {
        return flumes ?? new List<Flume>();
    }

    public void AddFlume(Flume flume) {

        if (flumes == null) { flumes = new List<Flume>(); }

        flumes.Add(flume);
    }

    public void RemoveLast() {
        var flume = flumes[flumes.Count - 1];
        flumes.RemoveAt(flumes.Count - 1);
        Destroy(flume.gameObject);
    }

    public Vector3 GetEndJoint() {
        return flumes[flumes.Count - 1].endJoint;
    }

    public float GetLength() {
        if (flumes == null) { return 0.0f; }
        // Total length is the sum of each segment's joint-to-joint distance.
        return flumes.Sum(f => f.length);
    }
}
