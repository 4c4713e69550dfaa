using UnityEngine;

/// <summary>
/// Image filters for UI glows.
/// </summary>
public static class ImageProcessing
{
	/// <summary>
	/// A size x size blurred copy of source: the source is scaled down, then each pass averages
	/// every pixel's four diagonal neighbours at a distance growing with the pass, spread pixels
	/// apart at the first pass. Null when there is no source.
	/// </summary>
	public static Texture2D CreateBlurredTextureGPU(Texture2D source, int size, float spread, int passes)
	{
		if (source == null || size <= 0)
		{
			return null;
		}
		Texture2D result = new Texture2D(size, size);
		for (int y = 0; y < size; y++)
		{
			for (int x = 0; x < size; x++)
			{
				result.SetPixel(x, y, source.GetPixel(x * source.width / size, y * source.height / size));
			}
		}
		for (int pass = 0; pass < passes; pass++)
		{
			int d = Mathf.Max(1, Mathf.RoundToInt(spread * (pass + 1)));
			Texture2D next = new Texture2D(size, size);
			for (int y = 0; y < size; y++)
			{
				for (int x = 0; x < size; x++)
				{
					Color sum = result.GetPixel(x - d, y - d) + result.GetPixel(x + d, y - d) + result.GetPixel(x - d, y + d) + result.GetPixel(x + d, y + d);
					next.SetPixel(x, y, sum * 0.25f);
				}
			}
			result = next;
		}
		result.Apply();
		return result;
	}
}
