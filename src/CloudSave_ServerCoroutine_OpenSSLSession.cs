/*
 * Sets up the encrypted session shared through CloudSave_UserSession in two server round trips.
 * Run requests a session id and the server's RSA public key, then EstablishAESSecurity generates
 * an AES key and IV, RSA-encrypts them and posts them back. If the session already reports
 * encryption established, Run skips both requests. GetResult reads the same shared session state,
 * so it is meaningful only after Run has finished. The other server coroutines run this one first
 * when no encrypted session exists.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Security.Cryptography;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;

public class CloudSave_ServerCoroutine_OpenSSLSession : CloudSave_ServerCoroutine
{
	protected int aesTry;

	// the call shoud be : attempt new OpenSSL connexion?
	public override CoroutineType GetCoroutineType() { return CoroutineType.OpenSSLSession; }

	// yop, connexion established, or not ?
	public override bool GetResult() { return CloudSave_UserSession.IsEncryptionEstablished(); }

	public override System.Collections.IEnumerator Run()
	{
		CallOnStart();

		if (CloudSave_UserSession.IsEncryptionEstablished() == false)
		{
			// Keys from any earlier attempt are wiped first, so a request that fails here leaves
			// no old keys in the session.
			CloudSave_UserSession.publicModulus = string.Empty;
			CloudSave_UserSession.publicExponent = string.Empty;
			CloudSave_UserSession.AES_Key = string.Empty;
			CloudSave_UserSession.AES_IV = string.Empty;

			WWWForm form = new WWWForm();
			form.AddField("Action", "OpenSSLconnexion");
			form.AddField("Hash", CloudSave_Config.gameHashCode);
			form.AddField("GameName", GetGameID());
			form.AddField("GameVersion", GetGameVersion());

			WWW w = new WWW(CloudSave_Utils.GetUrlWithSecureProtocol(CloudSave_Config.URLtoServer), form);
			InfoMessage("tCloudConnectionInProgress");
			yield return w;

			if (CloudSave_Debug.debugLog) { Debug.Log(w.text); }
		
			if (w.error != null)
			{
				InfoMessage("tCloudServerCantBeReached");
			
				Debug.LogError("Server can't be reached. Did you configure the CloudSave_Config.cs script ?\nMake sure the Server.php script is correctly placed, and your CloudSave_Config.cs (in game) AND CloudSave_Config.php (on server) scripts are corrects.\n" + w.error);
				CallOnEnd();
				yield return false;
				yield break;
			}
			else 
			{
				string text = w.text;

				if (text.Contains("<SSL_CONNEXION_SEPARATOR>"))
				{	
					// The reply is read as session id, modulus and exponent joined by the
					// separator, taken from indices 0, 1 and 2.
					string[] keyInfos = text.Split(new string[]{"<SSL_CONNEXION_SEPARATOR>"}, StringSplitOptions.None);

					CloudSave_UserSession.session_id = keyInfos[0];
					CloudSave_UserSession.publicModulus = keyInfos[1];
					CloudSave_UserSession.publicExponent = keyInfos[2];

					// Only the first 4 characters of the exponent are kept, e.g. a 6-character
					// value is cut to its first 4.
					if (CloudSave_UserSession.publicExponent.Length > 4)
					{
						CloudSave_UserSession.publicExponent = CloudSave_UserSession.publicExponent.Substring(0, 4);
					}

					InfoMessage("tCloudRSASecurityEstablished");
					w.Dispose();

					// Waiting on the nested coroutine keeps CallOnEnd from firing until the AES
					// exchange, including its retries, has finished.
					yield return StartCoroutine(EstablishAESSecurity());
				}
				else
				{
					Debug.Log("Server problem: " + text);
					// Any reply without the separator is shown to the user unchanged.
					InfoMessage(text);
				}
			}
		}
		else
		{
			InfoMessage("tCloudRSAAESSecurityEstablished");
		}

		CallOnEnd();
	}

	protected IEnumerator EstablishAESSecurity()
	{
		// A fresh key and IV are generated on every attempt, including each retry.
		CloudSave_Utils.generateAESkeyAndIV();

		if (CloudSave_UserSession.publicModulus.Equals(string.Empty) == false && CloudSave_UserSession.publicExponent.Equals(string.Empty) == false)
		{
			WWWForm form = new WWWForm();
			form.AddField("Action", "EstablishAESSecurity");
			form.AddField("SID", CloudSave_UserSession.session_id);
			form.AddField("Hash", CloudSave_Config.gameHashCode);
			form.AddField("GameName", GetGameID());
			form.AddField("GameVersion", GetGameVersion());
			// Key and IV are sent as one RSA-encrypted string joined by a separator.
			form.AddField("AES_KEYS", CloudSave_Utils.RSA_encrypt(CloudSave_UserSession.AES_Key + "<AES_KEYS_SEPARATOR>" + CloudSave_UserSession.AES_IV));

			WWW w = new WWW(CloudSave_Utils.GetUrlWithSecureProtocol(CloudSave_Config.URLtoServer), form);
			InfoMessage("tCloudInformationSend");
			yield return w;

			if (CloudSave_Debug.debugLog) { Debug.Log(w.text); }

			if (w.error != null)
			{
				CloudSave_UserSession.AES_Key = string.Empty;
				CloudSave_UserSession.AES_IV = string.Empty;

				InfoMessage("tCloudServerCantBeReached");

				Debug.LogError("Server can't be reached. Did you configure the CloudSave_Config.cs script ?\nMake sure the Server.php script is well placed, and your CloudSave_Config.cs (in game) AND CloudSave_Config.php (on server) scripts are corrects.\n" + w.error);
				yield return false;
			}
			else 
			{
				// Malformed keys (try again)
				if (w.text.Contains("MALFORMED KEYS"))
				{
					Debug.Log(w.text);
					CloudSave_UserSession.AES_Key = string.Empty;
					CloudSave_UserSession.AES_IV = string.Empty;

					// aesTry is an instance field that starts at 0 and is never reset, so one
					// instance retries at most 5 times, which makes 6 attempts in all.
					if (aesTry < 5)
					{
						++aesTry;
						w.Dispose();
						yield return StartCoroutine(EstablishAESSecurity());
					}
					else
					{
						InfoMessage("tCloudRSAAESKeysFailed");
					}
				}
			}
		}
	}
}
