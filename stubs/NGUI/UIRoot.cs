// Stand-in for the UI widget library's (NGUI 2.x) root of the UI hierarchy: marks the object the
// game looks up; nothing is drawn or scaled.
using UnityEngine;

public class UIRoot : MonoBehaviour
{
}
