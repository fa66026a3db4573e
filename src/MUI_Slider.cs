/*
 * Maps a 0..1 value to the x position of a square in a unit-wide track, and back. The value is
 * read from MUI_data by the val key, or held locally once SetCustomVal is called. Down, Click and
 * MoveSlider all run Process, which stores the value and then calls the callback.
 */
using UnityEngine;

public class MUI_Slider : MonoBehaviour {

	public float margin = 0.2f;
	public Transform square;
	public eSlider val;

	protected bool isCustom = false;
	protected float customVal;
	protected System.Action<MUI_Slider, float> valChangedCallback;

	public void SetCustomVal( float v )
	{
		isCustom = true;
		customVal = v;
		UpdateSquarePos();
	}

	public void SetValChangedCallback( System.Action<MUI_Slider, float> callback )
	{
		valChangedCallback = callback;
	}

	public float GetCustomVal()
	{
		return customVal;
	}

	void OnEnable () {
		square.parent = transform;
		UpdateSquarePos();
	}

	public void UpdateSquarePos()
	{
		Vector3 v = square.localPosition;
		// Example with margin 0.2: value 0 gives -0.4, 0.5 gives 0 and 1 gives 0.4.
		v.x = -0.5f+margin/2+(isCustom ? customVal : MUI_data.GetFloat(val))*(1-margin);
		square.localPosition = v;
	}

	void Down()
	{
		Process();
	}
	void Click()
	{
		Process();
	}

	void MoveSlider()
	{
		Process();
	}

	void Process()
	{
		Vector3 v = square.position;
		v.x = MUI_Input.hitPointMUI.x;
		square.position = v;
		v = square.localPosition;
		v.x = Mathf.Clamp( v.x, -0.5f+margin/2, 0.5f-margin/2 );
		float val = (v.x+0.5f-margin/2)/(1-margin);

		if (isCustom)
		{
			customVal = val;
		}
		else
		{
			MUI_data.SetFloat(this.val, val);
		}

		UpdateSquarePos();

		if (valChangedCallback != null)
		{
			valChangedCallback(this, val);
		}
	}
}
