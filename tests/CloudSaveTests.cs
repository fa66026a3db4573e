/*
 * Runs the cloud save screens and server coroutines through the Example helpers against one
 * CloudSaveServer. The server starts in a static field on a free loopback port with two accounts,
 * both with the password secret. The session, config, PlayerPrefs and scene are static and shared
 * between tests, so each test begins with Login or CloudScene. The change-password test uses its
 * own account and changes the password back to secret.
 */
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using UnityEngine;
using Xunit;
using Type = CloudSave_ServerCoroutine.CoroutineType;

public class CloudSaveTests
{
	/// <summary>
	/// Counts end callbacks, to check that a coroutine reports its end exactly once even when the
	/// server cannot be reached.
	/// </summary>
	class EndCount : CloudSave_CoroutineCallback
	{
		public int ends;
		public void OnStartCoroutine(CloudSave_ServerCoroutine coroutine) { }
		public void OnEndCoroutine(CloudSave_ServerCoroutine coroutine) { ++ends; }
		public void InfoMessage(string strMsg) { }
		public void InfoMessage(string strMsg1, string strMsg2) { }
	}

	/// <summary>
	/// Static initializers run in text order, so url has its port before StartServer reads it.
	/// </summary>
	static string url = "http://127.0.0.1:" + FreePort() + "/";
	static CloudSaveServer server = StartServer();

	static CloudSaveServer StartServer()
	{
		CloudSaveServer s = new CloudSaveServer();
		s.AddAccount("ann@example.com", "secret");
		s.AddAccount("cp@example.com", "secret");
		s.Start(new System.Uri(url).Port);
		return s;
	}

	/// <summary>
	/// Port 0 lets the system pick a free port, which is released at once; since nothing listens
	/// there afterwards, the tests also use it as a closed server.
	/// </summary>
	static int FreePort()
	{
		TcpListener l = new TcpListener(IPAddress.Loopback, 0);
		l.Start();
		int port = ((IPEndPoint)l.LocalEndpoint).Port;
		l.Stop();
		return port;
	}

	static CloudSave_Controller Login(string email, string password)
	{
		// Empties the AES key and IV left by an earlier test, so the checks on them see only what
		// the current test caused.
		CloudSave_UserSession.AES_Key = CloudSave_UserSession.AES_IV = string.Empty;
		CloudSave_UserSession.logged_email = email;
		CloudSave_UserSession.logged_password = password;
		CloudSave_Config.URLtoServer = url;
		return Example.CloudScene();
	}

	static string ChangePassword(CloudSave_Screen_ChangePassword screen, string old, string password, string repeat)
	{
		screen.ActivateScreen();
		Example.Type(screen.oldPasswordField, old);
		Example.Type(screen.newPasswordField, password);
		Example.Type(screen.repeatNewPasswordField, repeat);
		screen.OnClickChangePassword();
		Example.RunCoroutines();
		return screen.messageField.text;
	}

	[Fact]
	public void ChangePasswordScreenChangesItOnTheServer()
	{
		CloudSave_Screen_ChangePassword screen = Login("cp@example.com", "secret").changePasswordScreen;
		// With remembering on, the new password is written to PlayerPrefs as well as to the
		// session.
		PlayerPrefs.SetInt("CloudSave_rememberpassword", 1);
		Assert.Equal("Your password has been changed.", ChangePassword(screen, "secret", "newpass", "newpass"));
		Assert.Equal("cp@example.com", screen.emailText.text);
		Assert.Equal("newpass", CloudSave_UserSession.logged_password);
		Assert.Equal("newpass", PlayerPrefs.GetString("CloudSave_password"));

		// With remembering off, changing back to secret updates the session but leaves newpass in
		// PlayerPrefs. The attempt just before fails because the password is already newpass.
		PlayerPrefs.SetInt("CloudSave_rememberpassword", 0);
		Assert.Equal("Wrong password.", ChangePassword(screen, "secret", "other", "other"));
		Assert.Equal("Your password has been changed.", ChangePassword(screen, "newpass", "secret", "secret"));
		Assert.Equal("newpass", PlayerPrefs.GetString("CloudSave_password"));
		// Showing the screen again empties the old-password field and the message.
		screen.ActivateScreen();
		Assert.Equal(new[] { string.Empty, string.Empty }, new[] { screen.oldPasswordField.text, screen.messageField.text });

		screen.OnClickBack();
		Assert.False(screen.gameObject.activeSelf);
	}

	[Fact]
	public void ChangePasswordScreenChecksItsFieldsFirst()
	{
		// The account does not exist, yet each message comes from the screen's own checks: the AES
		// key stays empty, so no session was opened. abc has 3 characters, one short of the
		// minimum of 4.
		CloudSave_Screen_ChangePassword screen = Login("nobody@example.com", "x").changePasswordScreen;
		Assert.Equal("Please enter your old password.", ChangePassword(screen, string.Empty, "newpass", "newpass"));
		Assert.Equal("The new password must have at least 4 characters.", ChangePassword(screen, "old", "abc", "abc"));
		Assert.Equal("The repeated password differs.", ChangePassword(screen, "old", "abcd", "abce"));
		Assert.Equal(string.Empty, CloudSave_UserSession.AES_Key);
	}

	[Fact]
	public void ImportOldCloudMessageAsksTheGameOnYesOnly()
	{
		CloudSave_Screen_ImportOldCloudMessage screen = Example.CloudScene().importOldCloudMessageScreen;
		screen.ActivateScreen();
		// No writes nothing to the log; both answers close the screen.
		Assert.Equal(string.Empty, Host.Log(screen.OnClickNo));
		Assert.False(screen.gameObject.activeSelf);
		screen.ActivateScreen();
		Assert.Contains("imports its save", Host.Log(screen.OnClickYes));
		Assert.False(screen.gameObject.activeSelf);
	}

	[Fact]
	public void StoreGameSaveSendsTheSaveOfTheLoggedInPlayer()
	{
		Login("ann@example.com", "secret");
		// The save is stored under the logged-in email plus the save name, the server's
		// email/SaveName key.
		Assert.True(Example.Run<CloudSave_ServerCoroutine_StoreGameSave>(Type.StoreGameSave, url, c => c.InitParams("gold=120")).GetResult());
		Assert.Equal("gold=120", server.saves["ann@example.com/slot1"]);

		// A wrong password makes the store fail with the translated server error and leaves the
		// stored save unchanged.
		CloudSave_UserSession.logged_password = "wrong";
		string log = Host.Log(() => Assert.False(Example.Run<CloudSave_ServerCoroutine_StoreGameSave>(Type.StoreGameSave, url, c => c.InitParams("x")).GetResult()));
		Assert.Contains("Wrong password.", log);
		Assert.Equal("gold=120", server.saves["ann@example.com/slot1"]);

		EndCount count = new EndCount();
		// At a port where nothing listens, the end callback still fires once.
		Example.Run<CloudSave_ServerCoroutine_StoreGameSave>(Type.StoreGameSave, "http://127.0.0.1:" + FreePort() + "/", c => c.InitParams("x"), count);
		Assert.Equal(1, count.ends);
	}

	[Fact]
	public void SendResetPasswordAsksForTheMailOfAKnownEmail()
	{
		// No login is needed: the email goes in through InitParams, and the server's print shows
		// the lang field sent as en.
		Login(string.Empty, string.Empty);
		Assert.Contains("mail to ann@example.com (en)", Host.Log(() =>
			Assert.True(Example.Run<CloudSave_ServerCoroutine_SendResetPassword>(Type.SendResetPassword, url, c => c.InitParams("ann@example.com")).GetResult())));
		Assert.Contains("No account has the email bob@example.com", Host.Log(() =>
			Assert.False(Example.Run<CloudSave_ServerCoroutine_SendResetPassword>(Type.SendResetPassword, url, c => c.InitParams("bob@example.com")).GetResult())));

		EndCount count = new EndCount();
		Example.Run<CloudSave_ServerCoroutine_SendResetPassword>(Type.SendResetPassword, "http://127.0.0.1:" + FreePort() + "/", c => c.InitParams("ann@example.com"), count);
		Assert.Equal(1, count.ends);
	}

	[Fact]
	public void OpenSSLSessionEstablishesTheKeysOrSaysWhyNot()
	{
		Login(string.Empty, string.Empty);
		// The generated key and IV have 32 and 16 characters, the lengths the server requires.
		Assert.True(Example.Run<CloudSave_ServerCoroutine_OpenSSLSession>(Type.OpenSSLSession, url, c => { }).GetResult());
		Assert.Equal(32, CloudSave_UserSession.AES_Key.Length);
		Assert.Equal(16, CloudSave_UserSession.AES_IV.Length);
		Assert.Contains("Secure connection established.", Host.Log(() => Example.Run<CloudSave_ServerCoroutine_OpenSSLSession>(Type.OpenSSLSession, url, c => { })));

		Login(string.Empty, string.Empty);
		string closed = "http://127.0.0.1:" + FreePort() + "/";
		Assert.Contains("The server can't be reached.", Host.Log(() => Example.Run<CloudSave_ServerCoroutine_OpenSSLSession>(Type.OpenSSLSession, closed, c => { })));
		Assert.False(CloudSave_UserSession.IsEncryptionEstablished());
		EndCount count = new EndCount();
		Example.Run<CloudSave_ServerCoroutine_OpenSSLSession>(Type.OpenSSLSession, closed, c => { }, count);
		Assert.Equal(1, count.ends);

		// With useEncryption on, no session is established and no RSA message is logged; the flag
		// is reset before the asserts.
		CloudSave_Config.useEncryption = true;
		string log = Host.Log(() => Example.Run<CloudSave_ServerCoroutine_OpenSSLSession>(Type.OpenSSLSession, url, c => { }));
		CloudSave_Config.useEncryption = false;
		Assert.DoesNotContain("RSA security established.", log);
		Assert.False(CloudSave_UserSession.IsEncryptionEstablished());
	}

	[Fact]
	public void OpenSSLSessionTriesTheKeysSixTimesAtMost()
	{
		string malformed = "http://127.0.0.1:" + FreePort() + "/";
		HttpListener listener = new HttpListener();
		listener.Prefixes.Add(malformed);
		listener.Start();
		List<string> actions = new List<string>();
		// The fake server answers the first request with a fresh public key of its own and every
		// later one with MALFORMED KEYS, the reply CloudSaveServer gives for keys it cannot read.
		string modulus = System.Convert.ToBase64String(new RSACryptoServiceProvider(1024).ExportParameters(false).Modulus);
		new Thread(() =>
		{
			while (listener.IsListening)
			{
				HttpListenerContext context = listener.GetContext();
				string form = new StreamReader(context.Request.InputStream).ReadToEnd();
				// Records the first form value, which takes the body to start with Action=, seven
				// characters: Action=OpenSSLconnexion&Hash=... gives OpenSSLconnexion.
				actions.Add(form.Substring(7, form.IndexOf('&') - 7));
				byte[] answer = Encoding.UTF8.GetBytes(form.Contains("OpenSSLconnexion") ? "sid<SSL_CONNEXION_SEPARATOR>" + modulus + "<SSL_CONNEXION_SEPARATOR>AQAB" : "MALFORMED KEYS");
				context.Response.OutputStream.Write(answer, 0, answer.Length);
				context.Response.Close();
			}
		}) { IsBackground = true }.Start();

		Login(string.Empty, string.Empty);
		string log = Host.Log(() => Example.Run<CloudSave_ServerCoroutine_OpenSSLSession>(Type.OpenSSLSession, malformed, c => { }));
		listener.Close();
		Assert.Contains("The secure keys could not be exchanged.", log);
		// One OpenSSLconnexion request, then six EstablishAESSecurity tries before the coroutine
		// gives up.
		Assert.Equal(7, actions.Count);
		Assert.Equal(6, actions.FindAll(a => a == "EstablishAESSecurity").Count);
		Assert.False(CloudSave_UserSession.IsEncryptionEstablished());
	}

	[Fact]
	public void ScreenTextsAndServerErrorsAreTranslated()
	{
		CloudSave_Screen screen = Example.CloudScene().changePasswordScreen;
		// One frame is enough for the title's translation key to be replaced by its text.
		Engine.RunFrame();
		Assert.Equal("Change your password", screen.GetComponentsInChildren<UnityEngine.UI.Text>(true)[0].text);

		string code, info;
		// The part after <ERROR_INFO> is optional and comes back empty when absent; text without
		// <ERROR_CODE> is not an error code.
		Assert.True(CloudSave_Utils.ParseErrorCode("<ERROR_CODE>tCloudErrorUnknownEmail<ERROR_INFO>bob", out code, out info));
		Assert.Equal(new[] { "tCloudErrorUnknownEmail", "bob" }, new[] { code, info });
		Assert.True(CloudSave_Utils.ParseErrorCode("<ERROR_CODE>tCloudErrorWrongPassword", out code, out info));
		Assert.Equal(new[] { "tCloudErrorWrongPassword", string.Empty }, new[] { code, info });
		Assert.False(CloudSave_Utils.ParseErrorCode("tCloudInformationSend", out code, out info));

		// The info part is put into the translated message.
		Assert.Equal("No account has the email bob", CloudSave_Screen.TranslateTextWithErrorParse("<ERROR_CODE>tCloudErrorUnknownEmail<ERROR_INFO>bob"));
		Assert.Equal("Sending...", CloudSave_Screen.TranslateTextWithErrorParse("tCloudInformationSend"));
	}

	[Fact]
	public void GameInterfaceKeepsItsFirstInstance()
	{
		Example.CloudScene();
		CloudSave_GameInterface first = CloudSave_GameInterface.instance;
		CloudSave_GameInterface second = new GameObject("Second").AddComponent<CloudSave_GameInterface>();
		// The second instance is destroyed by the next frame, so its bool conversion gives false.
		// Its own GetSaveName logs that it must be implemented and returns empty.
		Engine.RunFrame();
		Assert.False(second);
		Assert.Same(first, CloudSave_GameInterface.instance);
		Assert.Contains("must be implemented", Host.Log(() => Assert.Equal(string.Empty, second.GetSaveName())));

		// Destroying the first instance clears instance, and a new one takes its place as soon as
		// it is added, without a frame.
		Object.Destroy(first.gameObject);
		Engine.RunFrame();
		Assert.Null(CloudSave_GameInterface.instance);
		CloudSave_GameInterface third = new GameObject("Game").AddComponent<ExampleGame>();
		Assert.Same(third, CloudSave_GameInterface.instance);
	}
}
