/*
 * Uploads one save string to the server for the logged-in account. After InitParams, Run opens the
 * encrypted session if needed. It then sends the session id, the AES-encrypted email and password,
 * the save name, the AES-encrypted save and a salted MD5 digest of the unencrypted save. The
 * result is true only when the reply contains the save marker. GetSavingGame returns the string
 * passed to InitParams.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Security.Cryptography;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;

public class CloudSave_ServerCoroutine_StoreGameSave : CloudSave_ServerCoroutine
{
	// the call tells us the store game operation result
	protected bool storeGameResult;

	// input params
	protected string saveGame = string.Empty;

	// set input params
	public void InitParams (string _saveGame)
	{
		saveGame = _saveGame;
	}

	public override CoroutineType GetCoroutineType() { return CoroutineType.StoreGameSave; }

	// game stored, or not ?
	public override bool GetResult() { return storeGameResult; }

	public string GetSavingGame() { return saveGame; }

	public override System.Collections.IEnumerator Run()
	{
		CallOnStart();

		storeGameResult = false;

		// first, establish OpenSSL connexion
		if (CloudSave_UserSession.IsEncryptionEstablished() == false)
		{
			CloudSave_ServerCoroutine openSSL = CloudSave_ServerCoroutine.Instantiate(CoroutineType.OpenSSLSession, new CloudSave_CoroutineCallback_InfoOnly(callback));
			yield return StartCoroutine(openSSL.Run());
			openSSL.Destroy();
		}

		// OpenSSL is established and user is logged in?
		if (CloudSave_UserSession.IsEncryptionEstablished() == true && CloudSave_UserSession.IsLoggedIn() == true)
		{
			WWWForm form = new WWWForm();
			form.AddField("Action", "StoreGameSave");
			form.AddField("Hash", CloudSave_Config.gameHashCode);
			form.AddField("GameName", GetGameID());
			form.AddField("GameVersion", GetGameVersion());
			form.AddField("SID", CloudSave_UserSession.session_id);
			form.AddField("Mail", CloudSave_Utils.AES_encrypt(CloudSave_UserSession.logged_email));
			form.AddField("Password", CloudSave_Utils.AES_encrypt(CloudSave_UserSession.logged_password, true));

			string saveData = CloudSave_Utils.AES_encrypt(saveGame);
			// The digest is taken over the plain save text, not over saveData.
			string dataMD5 = CloudSave_Utils.MD5_encryptWithSalt(saveGame);

			form.AddField("SaveName", GetSaveName());
			form.AddField("SaveData", saveData);
			form.AddField("DataMD5", dataMD5);

			// In debug mode this logs the encrypted payload, not the plain save.
			if (CloudSave_Debug.debugLog) { Debug.Log(saveData); }

			WWW w = new WWW(CloudSave_Utils.GetUrlWithSecureProtocol(CloudSave_Config.URLtoServer), form);
			InfoMessage("tCloudInformationSend");
			yield return w;

			if (CloudSave_Debug.debugLog) { Debug.Log(w.text); }
			
			// A transport error ends the coroutine here after its own CallOnEnd, skipping the one
			// at the end.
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
				if (w.text.Contains("<SAVE_OK>"))
				{	
					storeGameResult = true; // yop!
				}
				else
				{
					Debug.Log(w.text);
					// Replies without the marker are shown to the user unchanged.
					InfoMessage(w.text);
				}

				w.Dispose();
			}
		}

		CallOnEnd();
	}
}
