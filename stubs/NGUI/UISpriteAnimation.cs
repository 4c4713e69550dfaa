// Stand-in for the UI widget library's (NGUI 2.x) flip-book, with the studio's OnLastFrame: on the
// engine's frame loop it steps its sprite through the atlas sprites named with the prefix, in name
// order, and calls OnLastFrame on reaching the last one.
using System;
using System.Collections.Generic;
using UnityEngine;

public class UISpriteAnimation : MonoBehaviour
{
	public int framesPerSecond = 30;

	public string namePrefix = string.Empty;

	public bool loop = true;

	public Action OnLastFrame;

	private UISprite mSprite;

	private List<string> mSpriteNames;

	private float mDelta;

	private int mIndex;

	private bool mActive = true;

	private void Start()
	{
		this.RebuildSpriteList();
	}

	private void Update()
	{
		if (!this.mActive || this.mSpriteNames == null || this.mSpriteNames.Count < 2 || this.framesPerSecond <= 0)
		{
			return;
		}
		this.mDelta += Time.deltaTime;
		float rate = 1f / (float)this.framesPerSecond;
		while (this.mActive && rate < this.mDelta)
		{
			this.mDelta -= rate;
			if (++this.mIndex >= this.mSpriteNames.Count)
			{
				this.mIndex = 0;
				this.mActive = this.loop;
			}
			if (this.mActive)
			{
				this.mSprite.spriteName = this.mSpriteNames[this.mIndex];
				if (this.mIndex == this.mSpriteNames.Count - 1 && this.OnLastFrame != null)
				{
					this.OnLastFrame();
				}
			}
		}
	}

	private void RebuildSpriteList()
	{
		if (this.mSprite == null)
		{
			this.mSprite = base.GetComponent<UISprite>();
		}
		this.mSpriteNames = new List<string>();
		if (this.mSprite == null || this.mSprite.atlas == null || this.mSprite.atlas.spriteList == null)
		{
			return;
		}
		foreach (UIAtlas.Sprite s in this.mSprite.atlas.spriteList)
		{
			if (s != null && (string.IsNullOrEmpty(this.namePrefix) || s.name.StartsWith(this.namePrefix)))
			{
				this.mSpriteNames.Add(s.name);
			}
		}
		this.mSpriteNames.Sort(StringComparer.Ordinal);
	}

	/// <summary>
	/// Starts again from the first frame.
	/// </summary>
	public void Reset()
	{
		this.mActive = true;
		this.mIndex = 0;
		this.mDelta = 0f;
		if (this.mSprite != null && this.mSpriteNames != null && this.mSpriteNames.Count > 0)
		{
			this.mSprite.spriteName = this.mSpriteNames[this.mIndex];
		}
	}
}
