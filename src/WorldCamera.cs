/*
 * Moves a follow camera around a target, taking its viewing angle and distance from box-shaped
 * zones. When the smoothed target point lies inside a zone, that zone's values are used. Otherwise
 * every zone is weighted by nearness and the values are averaged. MoveCamera runs each frame from
 * Update, smoothing the followed point and the distance before placing the camera behind its
 * rotation. Start snaps the main camera first, and fishing mode replaces the followed point with a
 * fixed position. SaveState and Return let callers store a pose and later animate back to it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

using Mivoza;
using static Mivoza.Co;

using System.Linq;

[ExecuteInEditMode]
public class WorldCamera : MonoBehaviour
    {
        public List<Zone> zones = new();

        /// <summary>
        /// Holds one camera setting. Angles are in radians: longitude is measured from straight up
        /// (+Y) and latitude turns around the Y axis. Distance is the gap from the followed point.
        /// </summary>
        [Serializable]
        public class Zone
        {
            public Bounds bounds = new Bounds(new Vector3(0f, 0f, 0f), new Vector3(10f, 10f, 10f));
            [Range(-6.28f, 6.28f)] public float longitude = 1;
            [Range(-6.28f, 6.28f)] public float latitude = 4;
            [Range(5, 25)] public float distance = 10;
            [Space]
            public Color colour;
            [Space]
            public bool previewInEditor;

            bool highAngle => longitude < 1;

            void DeselectOthers()
            {
                if(previewInEditor)
                {
                    foreach(var zone in FindObjectOfType<WorldCamera>().zones)
                        if(zone != this)
                            zone.previewInEditor = false;
                }
            }
        }

        public bool showPreview = false;
        public Transform target;

        /// <summary>
        /// Holds the lagged follow point. Zone lookups and placement read it rather than
        /// target.position, so zone changes also happen smoothly.
        /// </summary>
        Vector3 smoothTargetPosition;
        Vector3 velocty;

        float longitude = 0;
        float latitude = 0;
        float distance = 0;
        Quaternion rotation;

        /// <summary>
        /// Assigned in Awake, so the most recently awakened instance is the one held here.
        /// </summary>
        public static WorldCamera instance;

        public Routine moveOnLoadRoutine;

        void Awake() {
            instance = this;
        }

        void AddZone()
        {
            // Last() needs at least one zone. The new zone copies the last one's values, takes a
            // random fully saturated hue, and becomes the only one previewed.
            var lastZone = zones.Last();
            foreach(var zone in zones)
                zone.previewInEditor = false;
            zones.Add(new Zone
            {
                bounds = lastZone.bounds,
                distance = lastZone.distance,
                latitude = lastZone.latitude,
                longitude = lastZone.longitude,
                previewInEditor = true,
                colour = Color.HSVToRGB(UnityEngine.Random.value, 1, 1)
            });
        }

        void Start() {
            (rotation, distance) = CalculateTargetValuesForCamera();

            Camera.main.transform.position = CalculateTargetPositionForCamera(longitude, latitude, distance);
            Camera.main.transform.rotation = GetRotation(longitude, latitude);
            OutlineHelper.RenderBehindTransparents();

            // Hands a cut move (no smoothing) to DoForDuration with a duration of 1, so the camera
            // starts out locked to its target.
            moveOnLoadRoutine = DoForDuration(1, () => MoveCamera(cut: true));
        }

        void Update ()
        {
            MoveCamera();
        }

        Vector3 targetPositionVelocity;

        float distanceVelocity;
        float currentDistance;

        internal void MoveCamera(bool cut = false)
        {
            // A smooth time of zero makes SmoothDamp reach its goal at once, which is how cut
            // snaps.
            var time = cut ? 0f : 0.2f;
            var rawTargetPosition = target.position;

            if(fishingMode)
            {
                rawTargetPosition = fishingTargetPos;
            }

            // The follow point must be updated before CalculateTargetValuesForCamera, because the
            // zone lookup reads it.
            smoothTargetPosition = Vector3.SmoothDamp(smoothTargetPosition, rawTargetPosition, ref targetPositionVelocity, time);
            (rotation, distance) = CalculateTargetValuesForCamera();

            transform.rotation = rotation;
            
            if(fishingMode)
            {
                // Fishing keeps the zone rotation but fixes the distance at 10, still eased
                // through currentDistance.
                distance = 10f;
            }
            
            currentDistance = Mathf.SmoothDamp(currentDistance, distance, ref distanceVelocity, time);
            // Puts the camera currentDistance units behind its own forward direction, so it looks
            // straight at the smoothed point.
            transform.position = smoothTargetPosition + (transform.rotation * Vector3.back * currentDistance);
        }

        public (Quaternion, float) CalculateTargetValuesForCamera()
        {
            // A zone that contains the point wins outright, with no blending.
            if(GetZoneContainingTarget(out var containingZone))
                return (GetRotation(containingZone.longitude, containingZone.latitude), containingZone.distance);

            // The blend below needs at least two zones, because ElementAt(1) is read. The two
            // nearest gaps set the scale for every weight.
            var sortedList = zones.OrderBy(z => (smoothTargetPosition - z.bounds.ClosestPoint(smoothTargetPosition)).magnitude);
            var item0 = sortedList.ElementAt(0);
            var item1 = sortedList.ElementAt(1);

            var closestPoint1 = item0.bounds.ClosestPoint(smoothTargetPosition);
            var closestPoint2 = item1.bounds.ClosestPoint(smoothTargetPosition);

            var directionToClosestPoint1 = smoothTargetPosition - closestPoint1;
            var directionToClosestPoint2 = smoothTargetPosition - closestPoint2;

            var totalDistance = directionToClosestPoint1.magnitude + directionToClosestPoint2.magnitude;

            var totalWeight = 0f;
            float longitudeAverage = 0, latitudeAverage = 0, distanceAverage = 0;

            // Create a list to store all the rotations and their corresponding weights
            var rotations = new List<Quaternion>();
            var weights = new List<float>();

            foreach(var zone in zones)
            {
                var distance = (smoothTargetPosition - zone.bounds.ClosestPoint(smoothTargetPosition)).magnitude;
                
                // The weight is the ease curve of 1 minus gap over total, clamped at 0. For
                // example, with nearest gaps of 2 and 6 (total 8), the nearest zone gets
                // curve(0.75), the next gets curve(0.25), and any zone 8 or more away gets
                // curve(0).
                var weight = Ease.InOut.GetCurve().Evaluate((1 - (distance / totalDistance)).Max(0));

                var rotation = GetRotation(zone.longitude, zone.latitude);
                rotations.Add(rotation);
                weights.Add(weight);

                totalWeight += weight;
                longitudeAverage += zone.longitude * weight;
                latitudeAverage += zone.latitude * weight;
                distanceAverage += zone.distance * weight;
            }

            // Angles are averaged as plain numbers and turned into a single rotation afterwards.
            longitudeAverage /= totalWeight;
            latitudeAverage /= totalWeight;
            distanceAverage /= totalWeight;

            return (GetRotation(longitudeAverage, latitudeAverage), distanceAverage);
        }

        /// <summary>
        /// Sums weighted components and normalizes them. Null weights count every quaternion
        /// equally, and a weights list shorter than the quaternions throws.
        /// </summary>
        public static Quaternion AverageQuaternion(List<Quaternion> quaternions, List<float> weights)
        {
            // Convert quaternions to Vector4
            Vector4 sum = new Vector4(0f, 0f, 0f, 0f);

            for(int i = 0; i < quaternions.Count; i++)
            {
                // Check if weights list is null or has the same size as quaternions list
                if(weights != null && i >= weights.Count)
                {
                    throw new ArgumentException("weights array must have the same length as quaternions array");
                }

                var quat = quaternions[i];
                sum.x += weights != null ? weights[i] * quat.x : quat.x;
                sum.y += weights != null ? weights[i] * quat.y : quat.y;
                sum.z += weights != null ? weights[i] * quat.z : quat.z;
                sum.w += weights != null ? weights[i] * quat.w : quat.w;
            }

            // Normalize the result quaternion
            var averageQuaternion = new Quaternion(sum.x, sum.y, sum.z, sum.w);
            averageQuaternion.Normalize();

            return averageQuaternion;
        }

        /// <summary>
        /// Checks zones in list order, so where zones overlap, the first containing zone is used.
        /// </summary>
        bool GetZoneContainingTarget(out Zone zoneContainingTarget)
        {
            zoneContainingTarget = default;

            foreach(var zone in zones)
                if(zone.bounds.Contains(smoothTargetPosition))
                {
                    zoneContainingTarget = zone;
                    return true;
                }
            
            return false;
        }

        void OnDrawGizmos()
        {
            // Draws each zone as a half-transparent box in its colour, but only while showPreview
            // is on.
            if(!showPreview)
                return;
            
            foreach(var zone in zones)
            {
                Gizmos.color = zone.colour.WithAlpha(0.5f);
                Gizmos.DrawCube(zone.bounds.center, zone.bounds.size);
            }
        }

        public void SnapToTargetPositionAndRotation()
        {
            (rotation, distance) = CalculateTargetValuesForCamera();
            // Places the camera from the current smoothed point without easing. It then aims at
            // the actual target, which can differ from the smoothed point.
            transform.position = smoothTargetPosition + (rotation * Vector3.back * distance);
            transform.LookAt(target);
        }

        /// <summary>
        /// Converts spherical angles to an offset. Longitude π/2, latitude 0 and distance 10 give
        /// (10, 0, 0) from the smoothed point.
        /// </summary>
        public Vector3 CalculateTargetPositionForCamera(float longitude, float latitude, float distance)
        {            
            var x = distance * Mathf.Sin(longitude) * Mathf.Cos(latitude);
            var z = distance * Mathf.Sin(longitude) * Mathf.Sin(latitude);
            var y = distance * Mathf.Cos(longitude);

            return smoothTargetPosition + new Vector3(x, y, z);
        }

        public Quaternion GetRotation(float longitude, float latitude)
        {           
            var x = Mathf.Sin(longitude) * Mathf.Cos(latitude);
            var z = Mathf.Sin(longitude) * Mathf.Sin(latitude);
            var y = Mathf.Cos(longitude);

            // Looks back along the offset direction toward the point. For example, longitude 0
            // gives direction (0, 1, 0), so the camera faces straight down.
            return Quaternion.LookRotation(-new Vector3(x, y, z));
        }

        Quaternion savedRotation;
        Vector3 savedPosition;

        public bool fishingMode;
        public Vector3 fishingTargetPos;

        public void SaveState()
        {
            // Return animates to these stored values, so SaveState must run first. Otherwise
            // Return heads to the fields' default values.
            savedRotation = transform.rotation;
            savedPosition = transform.position;
        }

        public void Return(Action then)
        {
            var startPos = transform.position;
            var endPos = savedPosition;
            var startRot = transform.rotation;
            var endRot = savedRotation;

            // Eases position and rotation together over 0.5 seconds, then calls then.
            Animate(0.5f, f =>
            {
                transform.position = f.Lerp(startPos, endPos);
                transform.rotation = f.Lerp(startRot, endRot);
            }, Ease.InOut)
            .Then(then);
        }
    }
