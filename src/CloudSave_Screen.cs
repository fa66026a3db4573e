/*
 * Serves as the base for cloud-save screens that also act as coroutine callbacks. Info messages
 * are translated and written into an optional TextMesh. A string carrying an error code becomes
 * the translated code plus its untranslated detail. On Start, every child UI Text whose text
 * begins with 't' is translated, including inactive ones. All translation goes through
 * CloudSave_GameInterface.instance.
 */
using UnityEngine;

public class CloudSave_Screen : MonoBehaviour, CloudSave_CoroutineCallback {

	public TextMesh messageField;

	void Start() {
		TranslateScreenTexts();
	}

	public virtual void ActivateScreen() {}
	public virtual void DeactivateScreen() {}

	public virtual void OnStartCoroutine(CloudSave_ServerCoroutine coroutine) {}
	public virtual void OnEndCoroutine(CloudSave_ServerCoroutine coroutine) {}

	public virtual void InfoMessage(string strMsg) {
		SetInfoMessageText(TranslateTextWithErrorParse(strMsg));
	}

	public virtual void InfoMessage(string strMsg1, string strMsg2) {
		SetInfoMessageText(TranslateTextWithErrorParse(strMsg1) + " " + TranslateTextWithErrorParse(strMsg2));
	}

	public virtual void SetInfoMessageText(string strMsg) {
		if (messageField != null) {
			messageField.text = strMsg;
			// Lets a component on the text object react to the new text; nothing fails if no
			// component handles Calculate.
			messageField.gameObject.SendMessage("Calculate", SendMessageOptions.DontRequireReceiver);
		}
	}

	protected string TranslateText(string msg) {
		return CloudSave_GameInterface.instance.TranslateText(msg);
	}

	public static string TranslateTextWithErrorParse(string msg) {
		string ret;
		string scode, sinfo;
		if (CloudSave_Utils.ParseErrorCode(msg, out scode, out sinfo)) {
			ret = CloudSave_GameInterface.instance.TranslateText(scode);
			// The detail is appended after a space only when it is non-empty.
			if (sinfo.Length > 0) {
				ret = ret + " " + sinfo;
			}
		} else {
			ret = CloudSave_GameInterface.instance.TranslateText(msg);
		}
		return ret;
	}

	protected void TranslateScreenTexts() {
		UnityEngine.UI.Text[] tlist = gameObject.GetComponentsInChildren<UnityEngine.UI.Text>(true);
		foreach (UnityEngine.UI.Text t in tlist) {
			if (t.text.Length > 0) {
				// Texts not starting with a lowercase 't' keep their current content.
				if (t.text[0] == 't') {
					t.text = TranslateText(t.text);
				}
			}
		}
	}
}
