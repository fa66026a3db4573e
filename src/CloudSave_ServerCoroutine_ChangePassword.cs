/*
 * Asks the cloud save server to replace the logged-in player's password. Run opens an encrypted
 * session first when none exists, then posts the email and both passwords encrypted. GetResult
 * reports true only when the answer contains the OK marker. InitParams supplies the two passwords
 * before Run.
 */
using UnityEngine;

public class CloudSave_ServerCoroutine_ChangePassword : CloudSave_ServerCoroutine
{
	// the call tells us the change password operation result
	protected bool changePasswordResult;

	// input params
	protected string oldPassword = string.Empty;
	protected string newPassword = string.Empty;

	// set input params
	public void InitParams (string _oldPassword, string _newPassword)
	{
		oldPassword = _oldPassword;
		newPassword = _newPassword;
	}

	public override CoroutineType GetCoroutineType() { return CoroutineType.ChangePassword; }

	// password changed, or not ?
	public override bool GetResult() { return changePasswordResult; }

	public override System.Collections.IEnumerator Run()
	{
		CallOnStart();

		// Reset first, so every path below that does not reach the OK marker ends with false.
		changePasswordResult = false;

		// first, establish OpenSSL connexion
		if (CloudSave_UserSession.IsEncryptionEstablished() == false)
		{
			// The nested coroutine gets the callback wrapped in InfoOnly and is destroyed once it
			// ends; if it failed to set up the session, the check below skips the request.
			CloudSave_ServerCoroutine openSSL = CloudSave_ServerCoroutine.Instantiate(CoroutineType.OpenSSLSession, new CloudSave_CoroutineCallback_InfoOnly(callback));
			yield return StartCoroutine(openSSL.Run());
			openSSL.Destroy();
		}

		// OpenSSL is established and user is logged in?
		if (CloudSave_UserSession.IsEncryptionEstablished() == true && CloudSave_UserSession.IsLoggedIn() == true)
		{
			WWWForm form = new WWWForm();
			form.AddField("Action", "ChangePassword");
			form.AddField("Hash", CloudSave_Config.gameHashCode);
			form.AddField("GameName", GetGameID());
			form.AddField("GameVersion", GetGameVersion());
			form.AddField("SID", CloudSave_UserSession.session_id);
			form.AddField("Mail", CloudSave_Utils.AES_encrypt(CloudSave_UserSession.logged_email));
			form.AddField("Password", CloudSave_Utils.AES_encrypt(oldPassword, true));
			form.AddField("NewPassword", CloudSave_Utils.AES_encrypt(newPassword, true));

			WWW w = new WWW(CloudSave_Utils.GetUrlWithSecureProtocol(CloudSave_Config.URLtoServer), form);
			InfoMessage("tCloudInformationSend");
			yield return w;

			if (w.error != null)
			{
				InfoMessage("tCloudServerCantBeReached");
				Debug.LogError("Server can't be reached.\n" + w.error);
			}
			else if (w.text.Contains("<CHANGE_PASSWORD_OK>"))
			{
				changePasswordResult = true;
			}
			else
			{
				Debug.Log(w.text);
				InfoMessage(w.text);
			}

			w.Dispose();
		}

		// Reached on every path, including an unreachable server or a missing session.
		CallOnEnd();
	}
}
