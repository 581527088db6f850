/*
 * Builds physics layer bitmasks with one bit per layer, from layer names or indices.
 */
using System.Linq;
using UnityEngine;

namespace Mivoza
{
	public class LayerExtensions
	{
		public static int GetLayerMask(params string[] layerNames)
		{
			// ORs each name's bit together, so layers 8 and 9 give 256 | 512 = 768.
			return layerNames.Aggregate(0, (int current, string layerName) => current | GetLayerMask(layerName));
		}

		public static int GetLayerMask(string layerName)
		{
			return 1 << LayerMask.NameToLayer(layerName);
		}

		public static int GetLayerMask(int layer)
		{
			return 1 << layer;
		}
	}
}
