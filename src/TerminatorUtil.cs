using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Battle damage of the Arnold costume's model. The model holds three damaged versions of the hand
/// and of the head (children Arnold_hand_Mesh_1..3 and Arnold_Head_mesh_1..3); the chassis health
/// picks the stage shown: none above 75%, then 1, 2 and 3 at or below 75%, 50% and 25%.
/// </summary>
public static class TerminatorUtil
{
	public static void ApplyDamageToTerminator(GameObject go, float chasisHealthPercentage)
	{
		GameObject hand1 = null, hand2 = null, hand3 = null, head1 = null, head2 = null, head3 = null;
		List<SkinnedMeshRenderer> renderers = new List<SkinnedMeshRenderer>();
		ApplyDamageToTerminator(go, ref hand1, ref hand2, ref hand3, ref head1, ref head2, ref head3, ref renderers, chasisHealthPercentage);
	}

	/// <summary>
	/// The parts are looked up once, on the first call (null references), and their skinned mesh
	/// renderers cached in damagablePartRenderers; every call then shows only the renderers of the
	/// current stage's parts.
	/// </summary>
	public static void ApplyDamageToTerminator(GameObject go, ref GameObject hand1, ref GameObject hand2, ref GameObject hand3,
		ref GameObject head1, ref GameObject head2, ref GameObject head3, ref List<SkinnedMeshRenderer> damagablePartRenderers, float chasisHealthPercentage)
	{
		if (damagablePartRenderers == null)
		{
			damagablePartRenderers = new List<SkinnedMeshRenderer>();
		}
		if (hand1 == null && hand2 == null && hand3 == null && head1 == null && head2 == null && head3 == null)
		{
			hand1 = Util.FindChildInHierarchy(go, "Arnold_hand_Mesh_1");
			hand2 = Util.FindChildInHierarchy(go, "Arnold_hand_Mesh_2");
			hand3 = Util.FindChildInHierarchy(go, "Arnold_hand_Mesh_3");
			head1 = Util.FindChildInHierarchy(go, "Arnold_Head_mesh_1");
			head2 = Util.FindChildInHierarchy(go, "Arnold_Head_mesh_2");
			head3 = Util.FindChildInHierarchy(go, "Arnold_Head_mesh_3");
			damagablePartRenderers.Clear();
			foreach (GameObject part in new GameObject[] { hand1, hand2, hand3, head1, head2, head3 })
			{
				if (part != null)
				{
					damagablePartRenderers.AddRange(part.GetComponentsInChildren<SkinnedMeshRenderer>(true));
				}
			}
		}

		int stage = chasisHealthPercentage > 75f ? 0 : (chasisHealthPercentage > 50f ? 1 : (chasisHealthPercentage > 25f ? 2 : 3));
		GameObject[] shown = stage == 0 ? new GameObject[0] : (stage == 1 ? new GameObject[] { hand1, head1 } : (stage == 2 ? new GameObject[] { hand2, head2 } : new GameObject[] { hand3, head3 }));
		foreach (SkinnedMeshRenderer renderer in damagablePartRenderers)
		{
			bool show = false;
			foreach (GameObject part in shown)
			{
				show |= part != null && renderer.transform.IsChildOf(part.transform);
			}
			renderer.enabled = show;
		}
	}
}
