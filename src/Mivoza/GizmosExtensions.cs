/*
 * Declares two static helpers: one takes label text, a position, a font size and a colour name,
 * and one takes a capsule's pose, radius, height and colour.
 */
using UnityEngine;

namespace Mivoza
{
	public class GizmosExtensions
	{
		public static void DrawLabel(string labelText, Vector3 position, int fontSize = 16, string colour = "white")
		{
		}

		public static void DrawWireCapsule(Vector3 _pos, Quaternion _rot, float _radius, float _height, Color _color = default(Color))
		{
		}
	}
}
