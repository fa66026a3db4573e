/*
 * Asks the server to send a password-reset mail for one address. Call InitParams before Run. Run
 * first opens the encrypted session with a nested OpenSSL coroutine if needed, then posts the
 * AES-encrypted address together with the game's text language. The result is set to true only
 * when the reply contains the success marker.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Security.Cryptography;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;

public class CloudSave_ServerCoroutine_SendResetPassword : CloudSave_ServerCoroutine
{
	// the call tells us to send the reset mail or not
	protected bool sendResetResult;

	// input params
	protected string email = string.Empty;

	// set input params
	public void InitParams (string _email)
	{
		email = _email;
	}

	public override CoroutineType GetCoroutineType() { return CoroutineType.SendResetPassword; }

	// reset mail sent, or not ?
	public override bool GetResult() { return sendResetResult; }

	public override System.Collections.IEnumerator Run()
	{
		CallOnStart();

		sendResetResult = false;

		// first, establish OpenSSL connexion
		if (CloudSave_UserSession.IsEncryptionEstablished() == false)
		{
			// The nested run is waited on and then destroyed, whatever its outcome.
			CloudSave_ServerCoroutine openSSL = CloudSave_ServerCoroutine.Instantiate(CoroutineType.OpenSSLSession, new CloudSave_CoroutineCallback_InfoOnly(callback));
			yield return StartCoroutine(openSSL.Run());
			openSSL.Destroy();
		}

		// OpenSSL is established and email is correct?
		if (CloudSave_UserSession.IsEncryptionEstablished() == true && !email.Equals(string.Empty))
		{
			WWWForm form = new WWWForm();
			form.AddField("Action", "SendResetPassword");
			form.AddField("Hash", CloudSave_Config.gameHashCode);
			form.AddField("GameName", GetGameID());
			form.AddField("GameVersion", GetGameVersion());
			form.AddField("SID", CloudSave_UserSession.session_id);
			form.AddField("Mail", CloudSave_Utils.AES_encrypt(email));
			form.AddField("lang", CloudSave_GameInterface.instance.GetTextsLanguageID());

			WWW w = new WWW(CloudSave_Utils.GetUrlWithSecureProtocol(CloudSave_Config.URLtoServer), form);
			InfoMessage("tCloudInformationSend");
			yield return w;

			if (CloudSave_Debug.debugLog) { Debug.Log(w.text); }
			
			// On a network error CallOnEnd is called here and the coroutine stops, so the
			// CallOnEnd at the end is not reached as well.
			if (w.error != null)
			{
				InfoMessage("tCloudServerCantBeReached");

				Debug.LogError("Server can't be reached. Did you configure the CloudSave_Config.cs script ?\nMake sure the Server.php script is well placed, and your CloudSave_Config.cs (in game) AND CloudSave_Config.php (on server) scripts are corrects.\n" + w.error);
				CallOnEnd();
				yield return false;
				yield break;
			}
			else 
			{
				if (w.text.Contains("<SEND_RESETPASSWORD_OK>"))
				{	
					sendResetResult = true; // true, display the OK message to the user!
				}
				else
				{
					Debug.Log(w.text);
					// Any other reply, such as a server error text, is shown to the user
					// unchanged.
					InfoMessage(w.text);
				}

				w.Dispose();
			}
		}

		CallOnEnd();
	}
}
