/*
 * Component that holds one GameObject reference, set in the Unity inspector.
 */
using UnityEngine;


public class Context : MonoBehaviour
{
	public GameObject	Reference;
}
