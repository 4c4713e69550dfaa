/*
 * A header plate for one weapon type. It shows the type's icon and localized name and stretches
 * its side lines, collider and sale badge to a given width.
 */
using UnityEngine;

public class WeaponTypePlate : BaseShopItemPlate
{
	public UISprite typeIcon;

	public UISprite lineLeft;

	public UISprite lineRight;

	public UILabel nameLabel;

	public SaleBadge saleBadge;

	/// <summary>
	/// Stays null until SetType is called.
	/// </summary>
	private WeaponData.Type? _weaponType;

	protected override void Awake()
	{
		base.Awake();
		GetComponent<UIBaseButton>().onClick += delegate
		{
			if (this.onClick != null)
			{
				// Passes null because this plate is not bound to a shop item, and Init ignores its
				// argument.
				this.onClick(null);
			}
		};
	}

	public override void Init(BaseShopItem item)
	{
	}

	public void SetWidth(float width)
	{
		Util.SetLocalX(lineLeft.cachedTransform, (0f - width) / 2f);
		Util.SetLocalX(lineRight.cachedTransform, width / 2f);
		_collider.size = new Vector3(width, _collider.size.y, _collider.size.z);
		// Right-aligns the badge 10 units inside the edge. At width 200, the badge sits at (200 -
		// badge width)/2 - 10.
		Util.SetLocalX(saleBadge.transform, (width - UIUtil.GetWidth(saleBadge.saleBadge)) / 2f - 10f);
	}

	public void SetType(WeaponData.Type type)
	{
		_weaponType = type;
		typeIcon.spriteName = type + "Type";
		UIUtil.ResizeToSpriteSize(typeIcon, 1.5f);
		nameLabel.text = type.ToLocalizedName(true);
	}

	public WeaponData.Type? GetWeaponType()
	{
		return _weaponType;
	}
}
