/*
 * Models a quadratic curve from a start to an end point, bent toward one anchor point, with a
 * rotation blended separately from startRotation to endRotation. Positions and rotations are
 * sampled by a parameter clamped to 0–1, or by a distance that is first divided by the curve
 * length. The length is a sum of straight chords between samples and is cached against a hash of
 * the three points.
 */
using Sirenix.OdinInspector;
using System;
using System.Linq;
using UnityEngine;

namespace Mivoza
{
	#region Classes

	[System.Serializable]
	public class BezierCurve
	{
		public Vector3 startPosition;

		public Vector3 anchorPosition;

		public Vector3 endPosition;

		public Quaternion startRotation = Quaternion.identity;

		public Quaternion endRotation = Quaternion.identity;

		private int positionHash;

		public bool is2D
		{
			get
			{
				return new Vector3[] { startPosition, endPosition, anchorPosition }.All(c => c.z == 0f);
			}
		}

		public float length
		{
			get
			{
				return GetLength();
			}
		}

		private float cachedLength;

		public BezierCurve(Vector3 startPosition, Vector3 endPosition, Vector3 anchorPosition)
		{
			this.startPosition = startPosition;
			this.endPosition = endPosition;
			this.anchorPosition = anchorPosition;
		}

		public Vector3 Evaluate(float i)
		{
			// Two nested blends give the curve: with start (0,0,0), anchor (1,2,0), end (2,0,0)
			// and i = 0.5, posA is (0.5,1,0), posB is (1.5,1,0) and the result is (1,1,0).
			float distance = i.Clamp(0, 1);
			Vector3 posA = distance.Lerp(startPosition, anchorPosition);
			Vector3 posB = distance.Lerp(anchorPosition, endPosition);
			return distance.Lerp(posA, posB);
		}

		public Quaternion EvaluateRotation(float i)
		{
			i = i.Clamp(0, 1);
			return i.Lerp(startRotation, endRotation);
		}

		public Vector3 EvaluateDistance(float distance)
		{
			return Evaluate((distance / length).Clamp(0, 1));
		}

		public Quaternion EvaluateRotationAtDistance(float distance)
		{
			return EvaluateRotation((distance / length).Clamp(0, 1));
		}

		public float GetLength(float accuracy = 5)
		{
			// The cache key is the hash of the three points together, so moving any of them
			// measures again. Changing accuracy alone reuses the cached value.
			int newPositionHash = HashCode.Combine(startPosition, endPosition, anchorPosition);
			if (newPositionHash == positionHash)
			{
				return cachedLength;
			}

			float distance = 0;
			// With accuracy 5 the step is 0.2, so five chords are summed; the clamp in Evaluate
			// keeps the final sample at the end point.
			for (float t = 0; t < 1; t += 1 / accuracy)
			{
				distance += Vector3.Distance(Evaluate(t), Evaluate(t + 1 / accuracy));
			}
			cachedLength = distance;
			positionHash = newPositionHash;
			return distance;
		}
	}
	#endregion
}
