using UnityEngine;

/// <summary>
/// SimpleBadge provides basic functionality for displaying a badge to the user.
/// In our case, we used the red sign that has a number in it, that can be used to
/// quickly inform the user about the number of new notifications.
/// </summary>
public class SimpleBadge: MonoBehaviour
{
	// variables
 	[SerializeField]
    private UISprite Bg = null;
	[SerializeField]
    private UILabel Text = null;

	// Set Functions ------------------------------------------------------------------------------------
	/// <summary>
	/// Sets the notification.
	/// </summary>
	/// <param name="count">Count.</param>
	public void SetNotification(int count)
	{
		// don't show any notification for 0
		if (count > 0)
		{
			gameObject.SetActive(true);	
			Text.text = count.ToString();
		}
		else
		{
			gameObject.SetActive(false);
		}
	}
}
