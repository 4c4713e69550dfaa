// Stand-in for the UI widget library's (NGUI 2.x) root of the UI hierarchy: the object the game
// looks up, which scales its children's pixel units to the world so that the screen's height
// spans two units (the UI camera's orthographic size of 1); nothing is drawn.
using UnityEngine;

public class UIRoot : MonoBehaviour
{
	private void Awake()
	{
		Scale();
	}

	private void Update()
	{
		Scale();
	}

	private void Scale()
	{
		float size = 2f / Screen.height;
		base.transform.localScale = new Vector3(size, size, size);
	}
}
