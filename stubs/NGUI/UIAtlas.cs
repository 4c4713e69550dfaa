// Stand-in for the UI widget library's (NGUI 2.x) sprite atlas: a list of named rectangles on one
// material; nothing is drawn.
using System.Collections.Generic;
using UnityEngine;

public class UIAtlas : MonoBehaviour
{
	[System.Serializable]
	public class Sprite
	{
		public string name = "Unity Bug";

		public Rect outer = new Rect(0f, 0f, 1f, 1f);

		public Rect inner = new Rect(0f, 0f, 1f, 1f);
	}

	[SerializeField]
	private Material material;

	[SerializeField]
	private List<UIAtlas.Sprite> sprites = new List<UIAtlas.Sprite>();

	public Material spriteMaterial
	{
		get
		{
			return this.material;
		}
		set
		{
			this.material = value;
		}
	}

	public List<UIAtlas.Sprite> spriteList
	{
		get
		{
			return this.sprites;
		}
		set
		{
			this.sprites = value;
		}
	}

	internal UIAtlas.Sprite GetSprite(string name)
	{
		if (string.IsNullOrEmpty(name) || this.sprites == null)
		{
			return null;
		}
		foreach (UIAtlas.Sprite s in this.sprites)
		{
			if (s != null && s.name == name)
			{
				return s;
			}
		}
		return null;
	}
}
