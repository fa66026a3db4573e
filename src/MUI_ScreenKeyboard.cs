/*
 * Shows an on-screen keyboard for an input field and hides another screen meanwhile. Update polls
 * until the keyboard is done, then copies its text to the field, gives the field keyboard focus,
 * restores the hidden screen and hides itself.
 */
using UnityEngine;

public class MUI_ScreenKeyboard : MonoBehaviour {

	public TextMesh label;

	protected MUI_InputText field;
	protected GameObject hideScreen;
	protected TouchScreenKeyboard keyboard;

	public void Show( MUI_InputText _field, string _label, GameObject _hideScreen )
	{
		field = _field;
		hideScreen = _hideScreen;
		if (hideScreen != null) hideScreen.SetActive(false);
		if (label != null) label.text = _label;
		gameObject.SetActive(true);
		keyboard = TouchScreenKeyboard.Open(field.text);
	}

	void Update () {
		if (keyboard == null || !keyboard.done) return;
		field.text = keyboard.text;
		field.SetKeyboardInputActive(true);
		if (hideScreen != null) hideScreen.SetActive(true);
		keyboard = null;
		gameObject.SetActive(false);
	}
}
