/*
 * Builds a row of page-indicator sprites by cloning a reference sprite, and marks one as selected
 * by swapping its sprite name. Initialize is the entry point. It clears the row for one page or
 * fewer, rebuilds it only when the page count changes, and then selects the current page.
 * Positions are laid out once, at creation, from m_spriteWidth and the gap. Calling Initialize
 * again with the same count but a different alignment or gap therefore leaves existing sprites
 * where they are.
 */
using UnityEngine;
using System.Collections.Generic;

public class PageIndicator : NUIElement
{
	public enum eAlignment
	{
		LEFT,
		CENTER,
		RIGHT
	}

	// members
	public Transform	indicatorsParent			= null;
	public UISprite		referenceSprite				= null;
	public string		unSelectedSpriteImageName	= null;
	public string		selectedSpriteImageName		= null;
	public int		    m_spriteWidth				= 0;
	public int		    m_spriteGap					= 0;

	// variables
	private List<UISprite>	m_pageIndicators			= new List<UISprite>();
	private int				m_selectedPageIndex			= -1;

	// ------------------------------------------------------------------------------------
	public static PageIndicator Create(Transform parent)
	{
        PageIndicator indicator = Create<PageIndicator>();
        Util.SetParentAndReset(indicator.cachedTransform, parent);
        return indicator;
    }

    public void Reset()
	{
		for (int i = 0; i < m_pageIndicators.Count; i++)
		{
			// Each cloned indicator object is destroyed. Resetting the index to -1 means
			// SetPageAsSelected will not touch a sprite that no longer exists.
			Destroy(m_pageIndicators[i].gameObject);
		}
		m_pageIndicators.Clear();
		m_selectedPageIndex = -1;
	}

	// function to create container sprites
	private void CreatePageIndicators(int maxCount, eAlignment alignment = eAlignment.LEFT)
	{
		HdDebug.Assert(maxCount > 0);
		// Example: 5 sprites of width 20 with a gap of 10 give 5*20 + 4*10 = 140.
		int totalWidth = (maxCount * m_spriteWidth) + ((maxCount - 1) * m_spriteGap);
		// The division is done in integers before conversion to float, so an odd total such as 141
		// yields 70.
		float halfWidth = totalWidth / 2;

		float startx = 0;
		if(alignment == eAlignment.LEFT)
		{
			startx = 0;
		}
		else if(alignment == eAlignment.CENTER)
		{
			// Centre alignment with total 140 and width 20: startx = -70 + 10 = -60, and the fifth
			// sprite lands at -60 + 4*30 = 60, symmetric about zero.
			startx = -halfWidth + m_spriteWidth / 2;
		}
		else if(alignment == eAlignment.RIGHT)
		{
			// Right alignment with the same numbers: startx = -140 + 10 = -130, and the last
			// sprite lands at -10.
			startx = -totalWidth + m_spriteWidth / 2;
		}

		for (int i = 0; i < maxCount; i++)
		{
			// Assigning transform.parent keeps the world transform, which is why local position
			// and scale are set explicitly below, using the reference's local scale read first.
			GameObject	newGo		= Instantiate(referenceSprite.gameObject) as GameObject;							HdDebug.Assert(newGo != null);
			Vector3		scale		= referenceSprite.transform.localScale;
			newGo.SetActive(true);
			UISprite	newSprite	= newGo.GetComponent<UISprite>();													HdDebug.Assert(newSprite != null);
			newGo.transform.parent					= indicatorsParent;
			newGo.transform.localPosition			= new Vector3(startx, 0f, 0f);
			newGo.transform.localScale				= scale;
			newSprite.spriteName					= unSelectedSpriteImageName;
			m_pageIndicators.Add(newSprite);

			startx += m_spriteWidth + m_spriteGap;
		}
	}

	public void Initialize(int maxCount, int currentSelectedIndex, eAlignment alignment = eAlignment.LEFT, int gapWidth = 10)
	{
		// One page or none needs no indicator, so any existing row is removed.
		if(maxCount <= 1)
		{
			Reset();
		}
		else
		{
			m_spriteGap = gapWidth;
			// With an unchanged count the existing sprites are kept and only the selection is
			// updated.
			if(maxCount != m_pageIndicators.Count)
			{
				Reset();
				CreatePageIndicators(maxCount, alignment);
			}
			SetPageAsSelected(currentSelectedIndex);
		}
	}

	public void SetPageAsSelected(int currentSelectedIndex)
	{
		// Precondition: the index must lie in 0..count-1. Only the upper bound is asserted, and a
		// negative index throws from the list indexer.
		HdDebug.Assert(currentSelectedIndex < m_pageIndicators.Count);
		if(m_selectedPageIndex != -1)
		{
			// Only the previously selected sprite is reset, so at most one sprite shows the
			// selected image at a time.
			m_pageIndicators[m_selectedPageIndex].spriteName = unSelectedSpriteImageName;
		}

		m_pageIndicators[currentSelectedIndex].spriteName	= selectedSpriteImageName;
		m_selectedPageIndex									= currentSelectedIndex;
	}
} // PageIndicator class
