// Stand-in for the game engine's LayerMask (4.x scripting API). The engine's built-in layers keep their
// numbers; any other layer name gets the next free user layer (8..31) the first time it is named.
using System.Collections.Generic;

namespace UnityEngine
{
	public struct LayerMask
	{
		private static readonly List<string> layerNames = new List<string>
		{
			"Default", "TransparentFX", "Ignore Raycast", "", "Water", "", "", ""
		};

		private int m_Mask;

		public int value { get { return m_Mask; } set { m_Mask = value; } }

		public static implicit operator int(LayerMask mask) { return mask.m_Mask; }

		public static implicit operator LayerMask(int intVal)
		{
			LayerMask mask;
			mask.m_Mask = intVal;
			return mask;
		}

		public static int NameToLayer(string layerName)
		{
			if (string.IsNullOrEmpty(layerName)) return -1;
			int layer = layerNames.IndexOf(layerName);
			if (layer >= 0) return layer;
			if (layerNames.Count >= 32) return -1;
			layerNames.Add(layerName);
			return layerNames.Count - 1;
		}
	}
}
