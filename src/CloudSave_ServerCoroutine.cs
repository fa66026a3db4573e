/*
 * Base for server requests. Instantiate creates a new GameObject, adds the subclass picked by the
 * CoroutineType, and stores the callback that the protected helpers notify; each notification is
 * skipped when the callback is null. Subclasses supply Run, the result and the type, and Destroy
 * removes the whole GameObject.
 */
using UnityEngine;

public abstract class CloudSave_ServerCoroutine : MonoBehaviour {

	public enum CoroutineType {
		OpenSSLSession, StoreGameSave, SendResetPassword, ChangePassword
	}

	protected CloudSave_CoroutineCallback callback;

	public static CloudSave_ServerCoroutine Instantiate(CoroutineType type, CloudSave_CoroutineCallback callback) {
		GameObject go = new GameObject("CloudSave_ServerCoroutine_" + type);
		// The component type is looked up by the object's name, so the ChangePassword subclass,
		// for example, must be named exactly CloudSave_ServerCoroutine_ChangePassword.
		CloudSave_ServerCoroutine coroutine = (CloudSave_ServerCoroutine)go.AddComponent(System.Type.GetType(go.name));
		coroutine.callback = callback;
		return coroutine;
	}

	public void Destroy() {
		Destroy(gameObject);
	}

	protected void CallOnStart() {
		if (callback != null) { callback.OnStartCoroutine(this); }
	}

	protected void CallOnEnd() {
		if (callback != null) { callback.OnEndCoroutine(this); }
	}

	protected void InfoMessage(string strMsg) {
		if (callback != null) { callback.InfoMessage(strMsg); }
	}

	protected string GetGameID() { return CloudSave_GameInterface.instance.GetGameID(); }
	protected string GetGameVersion() { return CloudSave_GameInterface.instance.GetGameVersion(); }
	protected string GetSaveName() { return CloudSave_GameInterface.instance.GetSaveName(); }

	public abstract CoroutineType GetCoroutineType();
	public abstract bool GetResult();
	public abstract System.Collections.IEnumerator Run();
}
