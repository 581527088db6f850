/*
 * Splits the track's Curve on the same object into consecutive zones by length, each either a
 * camera zone holding a spherical camera offset or a transition that blends its two neighbours.
 * EditCamera selects a zone and copies its settings into the component's own slider fields, and
 * ValueEdited writes them back. While a zone is selected, edit-mode Update moves the main camera
 * to a preview pose, and the selection gizmos draw a matching frustum. At run time GetZone and
 * GetDistanceIntoZone turn a distance along the track into a zone and an offset within it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Mivoza;

[ExecuteInEditMode]
public class RaceCameraZones : MonoBehaviour
{
    /// <summary>
    /// Null means no zone is selected, which turns off the preview in Update and in the gizmos.
    /// </summary>
    Zone zoneToEdit;

    private bool editingCamera
    {
        get { return zoneToEdit != null; }
    }

    private Color GetColour()
    {
        return zoneToEdit != null ? zoneToEdit.GetColour() : Color.clear;
    }

    [Serializable]
    public class Zone
    {
        public enum Type
        {
            CameraZone,
            Transition
        }

        public enum CameraType
        {
            Follow,Fixed,
            // the name the race's camera uses for a following zone
            Dynamic = Follow
        }

        public Type type;
        public float length = 20;

        [HideInInspector]
        public CameraType cameraType;
        
        [HideInInspector]
        public float longitude = 1;
        [HideInInspector]
        public float latitude = 4.7f;
        [HideInInspector]
        public float distance = 10;
        
        [HideInInspector]
        public RaceCameraZones raceCameraZones;
        [HideInInspector]
        public Color color;

        public bool IsTransition()
        {
            return type == Type.Transition;
        }

        public Color GetColour()
        {
            return type == Type.Transition ? Color.magenta : color;
        }

        public void EditCamera()
        {
            raceCameraZones.EditCamera(this);
        }

        public void StopEditingCamera()
        {
            raceCameraZones.zoneToEdit = null;
        }

        private bool showEditing
        {
            get { return raceCameraZones.zoneToEdit != this && type == Type.CameraZone; }
        }

        private bool showStopEditing
        {
            get { return raceCameraZones.editingCamera && raceCameraZones.zoneToEdit == this && type == Type.CameraZone; }
        }

        /// <summary>
        /// Spherical offset: longitude tilts away from the Y axis and latitude turns around it, and
        /// forward goes into Y, so longitude 0 puts the camera straight above the centre. With the
        /// defaults (1, 4.7, 10) the offset is about (-0.10, 5.40, -8.41). The rotation looks back
        /// along the offset at centralPosition.
        /// </summary>
        public (Vector3, Quaternion) GetCameraData(Vector3 centralPosition)
        {
            float horizontal = distance * Mathf.Sin(longitude)*Mathf.Cos(latitude);
            float vertical = distance * Mathf.Sin(longitude) * Mathf.Sin(latitude);
            float forward = distance * Mathf.Cos(longitude);

            return (centralPosition + new Vector3(horizontal, forward, vertical),
                Quaternion.LookRotation(-new Vector3(horizontal, forward, vertical)));
        }

        /// <summary>
        /// Needs a zone on each side in the list, so a transition must not be first or last. With i
        /// at 0 it gives the preceding zone's pose, and with i at 1 the following zone's pose.
        /// </summary>
        public (Vector3, Quaternion) GetTransitionData(Vector3 centralPosition, float i)
        {
            int zoneIndex = raceCameraZones.zones.IndexOf(this);
            
            var precedingData = raceCameraZones.zones[zoneIndex-1].GetCameraData(centralPosition);
            var followingData = raceCameraZones.zones[zoneIndex + 1].GetCameraData(centralPosition);

            return (ExtensionMethods.Lerp(i, precedingData.Item1, followingData.Item1), Quaternion.Lerp(precedingData.Item2, followingData.Item2, i));
        }

        /// <summary>
        /// Sums the lengths of the zones before this one. For lengths 20 and 30, the second zone
        /// gives (20, 35, 50). It returns zeros when there is no owner or the zone is not in the
        /// list.
        /// </summary>
        public (float start, float midpoint, float end) GetDistances()
        {
            float total = 0;
            if(!raceCameraZones)
                return (0,0,0);

            foreach (var zone in raceCameraZones.zones)
            {
                if (zone == this)
                    return (total, total + zone.length / 2, total + zone.length);

                total += zone.length;
            }

            return (0, 0, 0);
        }
    }

    [Space]
    public Zone.CameraType cameraType;
    [Range(0, 6.28f)]
    public float longitude;
    [Range(0, 6.28f)]
    public float latitude;

    [Range(0, 1)]
    public float previewPosition = 0.5f;
    [Range(5, 20)]
    public float distance = 10;

    [Space]
    public List<Zone> zones;

    public Gradient heatMap;

    private string editTitle
    {
        get
        {
            return zoneToEdit != null && zones.IndexOf(zoneToEdit) >= 0 ? 
                $"EDITING CAMERA ZONE {zones.IndexOf(zoneToEdit)}" : 
                $"NO CAMERA ZONE SELECTED";
        }
    }

    void AddElement()
    {
        // The colour steps 0.15 along the gradient per zone and wraps, so the 7th zone (Count 7)
        // samples 0.05.
        zones.Add(new Zone(){raceCameraZones = this, color= heatMap.Evaluate(zones.Count*0.15f % 1)});
    }

    void ValueEdited()
    {
        // Requires a selected zone, because it dereferences zoneToEdit.
        zoneToEdit.longitude = longitude;
        zoneToEdit.latitude = latitude;
        zoneToEdit.distance = distance;
        zoneToEdit.cameraType = cameraType;
    }

    void EditCamera(Zone zone)
    {
        zoneToEdit = zone;

        longitude = zoneToEdit.longitude;
        latitude = zoneToEdit.latitude;
        distance = zoneToEdit.distance;
        cameraType = zoneToEdit.cameraType;

        // Starts the preview halfway through the zone.
        previewPosition = 0.5f;
    }

    /// <summary>
    /// Index of the furthest zone GetZone has returned, starting at -1 so that any zone qualifies
    /// at first.
    /// </summary>
    private int furthestZone = -1;
    
    void Start()
    {
    }

    /// <summary>
    /// Only runs outside play mode and overwrites the main camera's transform, so scene previews
    /// move the real camera.
    /// </summary>
    void Update()
    {
        if (Application.isPlaying) return;
        if (!editingCamera) return;

        var transform = GetPreview();

        Camera.main.transform.position = transform.Item1;
        Camera.main.transform.rotation = transform.Item2;
    }

    (Vector3, Quaternion, Vector3) GetPreview()
    {
        // Uses the live slider fields, not the zone's stored values, so changes preview before
        // ValueEdited saves them.
        var curve = GetComponent<Curve>();

        float horizontal = distance * Mathf.Sin(longitude) * Mathf.Cos(latitude);
        float vertical = distance * Mathf.Sin(longitude) * Mathf.Sin(latitude);
        float forward = distance * Mathf.Cos(longitude);

        var cameraDistance = ExtensionMethods.Lerp(previewPosition, zoneToEdit.GetDistances().Item1, zoneToEdit.GetDistances().Item3);

        // A fixed camera sits at the zone's midpoint (raised 0.5) and turns to track the preview
        // point. Any other type keeps the offset around the moving preview point.
        if (cameraType == Zone.CameraType.Fixed)
        {
            var cameraPosition = curve.EvaluateDistance(zoneToEdit.GetDistances().Item2) + Vector3.up * 0.5f + new Vector3(horizontal, forward, vertical);
            var cameraLookAt = curve.EvaluateDistance(cameraDistance);

            return (cameraPosition,
                Quaternion.LookRotation((cameraLookAt - cameraPosition).normalized), cameraLookAt);
        }
        else
        {
            Vector3 cameraLookAt = curve.EvaluateDistance(cameraDistance) + Vector3.up *0.5f;
            return (cameraLookAt + new Vector3(horizontal, forward, vertical),
                Quaternion.LookRotation(-new Vector3(horizontal, forward, vertical)), cameraLookAt);
        }
    }

    /// <summary>
    /// Never goes back to a zone before the last one returned. For lengths 20 and 30, distance 25
    /// returns zone 1. A later call with distance 5 skips zone 0 because it is below furthestZone,
    /// and returns zone 1 again.
    /// </summary>
    public Zone GetZone(float distance)
    {

        float total = 0;
        for(int i = 0; i < zones.Count; i++)
        {
            var zone = zones[i];
            
            total += zone.length;
            if (total > distance && i >= furthestZone)
            {
                furthestZone = i;
                return zone;
            }
        }

        if(zones.Count == 0)
            Debug.LogError("No camera zones found, please add at least one!");
        // Distances past the end of every zone fall through to the last zone.
        return zones.Last();
    }

    /// <summary>
    /// Picks the zone purely by distance. For lengths 20 and 30, distance 25 gives 5. Past every
    /// zone, it returns the distance unchanged.
    /// </summary>
    public float GetDistanceIntoZone(float distance)
    {
        float total = 0;
        foreach (var zone in zones)
        {
            if (total + zone.length > distance)
            {
                return distance - total;
            }

            total += zone.length;
        }

        return distance;
    }

    private void OnDrawGizmosSelected()
    {
        var curve = GetComponent<Curve>();

        float total = 0;

        foreach (var zone in zones)
        {
            Gizmos.color = zone.GetColour();
            // Draws one pair of spheres per whole unit of length, one unit to each side along the
            // curve's rotated forward. A length of 20 gives pairs at 0 to 19. A larger sphere
            // marks each zone's start.
            for (int i = 0; i < zone.length; i++)
            {
                Gizmos.DrawSphere(curve.EvaluateDistance(total+i) + curve.EvaluateRotationAtDistance(total+i) * Vector3.forward * 1, 0.25f);
                Gizmos.DrawSphere(curve.EvaluateDistance(total+i) + curve.EvaluateRotationAtDistance(total+i) * Vector3.forward * -1, 0.25f);
            }

            Gizmos.DrawSphere(curve.EvaluateDistance(total), 0.5f);

            total += zone.length;
        }

        if (editingCamera)
        {
            var transform = GetPreview();

            // The matrix puts the frustum, drawn at the origin with far 10, near 0 and a 16:9
            // aspect, at the preview pose. The capsule marks the look-at point.
            Gizmos.matrix = Matrix4x4.TRS(transform.Item1, transform.Item2, Vector3.one);
            Gizmos.DrawFrustum(Vector3.zero, Camera.main.fieldOfView,10,0, (16f/9f));

            GizmosExtensions.DrawWireCapsule(transform.Item3, Quaternion.identity, 0.25f, 1, Color.yellow);
        }
    }
}
