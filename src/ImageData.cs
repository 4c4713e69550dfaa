/*
 * Holds one reward visual's spawned object, image path, count and shop item, recorded as reward
 * visuals are built.
 */
using UnityEngine;

public class ImageData
{
	public GameObject currentGameObject;

	public string imagePath;

	public int amount;

	public BaseShopItem baseShopItem;

	public ImageData(GameObject go, string path, int count, BaseShopItem item)
	{
		this.currentGameObject = go;
		this.imagePath = path;
		this.amount = count;
		this.baseShopItem = item;
	}
}
