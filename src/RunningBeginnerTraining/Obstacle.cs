/*
 * Base class whose Init takes a difficulty and outputs the obstacle's length.
 */
using UnityEngine;

namespace RunningBeginnerTraining
{
	public abstract class Obstacle : MonoBehaviour
	{
		public abstract void Init(float difficulty, out float length);
	}
}
