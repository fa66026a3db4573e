/*
 * Holds the clips for one sound type; GetClip picks one at random, or returns null if none are
 * set.
 */
using UnityEngine;

public class MUI_SoundPack : MonoBehaviour {

	public eSoundMUI type;

	public int pitchVariationInPercent = 0;
	public AudioClip[] clip;
	public float volumeMul = 1;

	public float loopedTime = -1;

	public AudioClip GetClip(){

		if (clip==null || clip.Length<1) return null;

		return clip[ Random.Range(0, clip.Length) ];
	}
}
