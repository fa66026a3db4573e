/*
 * Stores the music and sound slider values in PlayerPrefs under "MUI_Music" and "MUI_Sound",
 * returns 1 when a value is unset, and saves on every set.
 */
using UnityEngine;

public enum eSlider {
	Music,
	Sound
}

public enum eSoundMUI {
	Click
}

public static class MUI_Screen {
	public static int width { get { return Screen.width; } }
	public static int height { get { return Screen.height; } }
}

public static class MUI_data {

	public static float scale = 1;

	public static float GetFloat( eSlider key )
	{
		return PlayerPrefs.GetFloat("MUI_" + key, 1);
	}

	public static void SetFloat( eSlider key, float val )
	{
		PlayerPrefs.SetFloat("MUI_" + key, val);
		PlayerPrefs.Save();
	}
}
