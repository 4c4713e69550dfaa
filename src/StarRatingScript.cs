/*
 * Shows a rating in one of two forms. Values up to 5 use a partly filled five-star bar, and values
 * above 5 use a single gold or grey star with the number beside it.
 */
using UnityEngine;

public class StarRatingScript : MonoBehaviour
{
	public GameObject fiveStarRating;

	public UISprite forground;

	public UILabel numericalStarRatingVal;

	public GameObject numericalStarRating;

	public UISprite greyStar;

	public UISprite goldStar;

	public void SetStarRating(bool _gold, float _val, bool showZeroStars = false)
	{
		// Rounds up to the next half step, with a small tolerance. For example, 3.3 gives
		// (3.79)/0.5 = 7.58, which truncates to 7 and becomes 3.5, while 3.0 gives 6.98, which
		// becomes 6 and stays 3.0.
		_val = 0.5f * (int)((_val + 0.49f) / 0.5f);
		_val = Mathf.Clamp(_val, 0f, 10f);
		if (_val <= 5f)
		{
			fiveStarRating.SetActive(true);
			numericalStarRating.SetActive(false);
			if (_val <= 0f)
			{
				if (!showZeroStars)
				{
					fiveStarRating.SetActive(false);
					return;
				}
				// A tiny positive value passes the fill check below, so the bar is shown almost
				// empty.
				_val = 0.001f;
			}
			forground.spriteName = ((!_gold) ? "StorePlate_star_grey" : "StorePlate_star_gold");
			float num = _val / 5f;
			if (num > 0f && (bool)forground && forground.fillAmount != num)
			{
				forground.fillAmount = num;
			}
		}
		else
		{
			fiveStarRating.SetActive(false);
			numericalStarRating.SetActive(true);
			goldStar.gameObject.SetActive(_gold);
			greyStar.gameObject.SetActive(!_gold);
			// Whole values print without a decimal, so 7 shows as "7" and 7.5 as "7.5".
			numericalStarRatingVal.text = ((!(_val % 1f > 0f)) ? _val.ToString("0") : _val.ToString("0.0"));
		}
	}
}
