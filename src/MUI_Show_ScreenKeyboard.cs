/*
 * Opens the on-screen keyboard for an input field when clicked, passing the label text or an empty
 * string and the object to hide.
 */
using UnityEngine;

public class MUI_Show_ScreenKeyboard : MonoBehaviour {

	public MUI_ScreenKeyboard keyboard;
	public MUI_InputText inputField;
	public TextMesh inputLabel;
	public GameObject hideScreen;
	
	
	public void Click()
	{
		if (keyboard != null)
		{
			inputField.SetKeyboardInputActive(false);
			keyboard.Show( inputField, inputLabel!=null ? inputLabel.text : string.Empty, hideScreen );
		}
	}
	
}
