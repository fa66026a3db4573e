/*
 * Makes a TextMesh editable. A click makes it the single field that takes keyboard input, and each
 * frame that field appends typed characters, while a backspace deletes the last character.
 */
using UnityEngine;

[RequireComponent(typeof(TextMesh))]
public class MUI_InputText : MonoBehaviour {

	protected static MUI_InputText keyboardInputField;

	public string text {
		get { return GetComponent<TextMesh>().text; }
		set { GetComponent<TextMesh>().text = value; }
	}

	public void SetKeyboardInputActive( bool active )
	{
		if (active) keyboardInputField = this;
		else if (keyboardInputField == this) keyboardInputField = null;
	}

	void Click () {
		SetKeyboardInputActive(true);
	}

	void Update () {
		if (keyboardInputField != this) return;
		foreach (char c in Input.inputString) {
			if (c == '\b') {
				if (text.Length > 0) text = text.Remove(text.Length-1);
			}
			else {
				text += c;
			}
		}
	}
}
