/*
 * Converts lengths in screen pixels to world units for the main orthographic camera.
 */
using UnityEngine;

public class UIUtilities {
	public static float PixelToSpace(float value) {
		// For example, orthographicSize 5 on a 1000-pixel-high screen gives 10/1000 = 0.01 units
		// per pixel.
		return value * Camera.main.orthographicSize * 2 / Screen.height;
	}

	internal static float PixelToSpaceCoef()
	{
		return Camera.main.orthographicSize * 2 / Screen.height;
	}
}
