/*
 * Supplies a sample game's answers to the cloud-save code through CloudSave_GameInterface: English
 * texts looked up by key, a fixed game ID, version and save slot, and a console message when the
 * player accepts importing from the old cloud. CloudSave_ServerCoroutine reads the ID, version and
 * slot through CloudSave_GameInterface.instance.
 */
using System;
using System.Collections.Generic;

public class ExampleGame : CloudSave_GameInterface
{
	/// <summary>
	/// Keys are the text IDs that the cloud screens ask for. The "%d" in the password message is
	/// returned as written and is not filled here.
	/// </summary>
	static Dictionary<string, string> texts = new Dictionary<string, string>
	{
		{ "tCloudChangePasswordTitle", "Change your password" },
		{ "tCloudPasswordChangedInfo", "Your password has been changed." },
		{ "tCloudOldPasswordEmptyMessage", "Please enter your old password." },
		{ "tCloudPasswordTooShortMessage", "The new password must have at least %d characters." },
		{ "tCloudEnterRepeatPasswordDiffersMessage", "The repeated password differs." },
		{ "tCloudConnectionInProgress", "Connecting..." },
		{ "tCloudServerCantBeReached", "The server can't be reached." },
		{ "tCloudRSASecurityEstablished", "RSA security established." },
		{ "tCloudRSAAESSecurityEstablished", "Secure connection established." },
		{ "tCloudRSAAESKeysFailed", "The secure keys could not be exchanged." },
		{ "tCloudInformationSend", "Sending..." },
		{ "tCloudErrorWrongGameHash", "This game is not known to the server." },
		{ "tCloudErrorUnknownSession", "The session has expired." },
		{ "tCloudErrorUnknownEmail", "No account has the email" },
		{ "tCloudErrorWrongPassword", "Wrong password." },
		{ "tCloudErrorSaveCorrupted", "The save was corrupted on the way." },
		{ "tCloudErrorDecryption", "The server could not decrypt the data:" },
		{ "tCloudErrorUnknownAction", "The server does not know the action" },
	};

	public override string GetTextsLanguageID() { return "en"; }

	public override string TranslateText(string trl)
	{
		string text;
		// An unknown key comes back unchanged, so a missing entry shows its ID instead of failing;
		// for example, "tCloudFoo" returns "tCloudFoo".
		return texts.TryGetValue(trl, out text) ? text : trl;
	}

	public override string GetGameID() { return "ExampleGame"; }
	public override string GetGameVersion() { return "1.0"; }
	public override string GetSaveName() { return "slot1"; }

	/// <summary>
	/// CloudSave_Controller.On_ImportOldCloudMessage_Yes calls this before it closes its message
	/// screen.
	/// </summary>
	public override void OnImportFromOldCloud()
	{
		Console.WriteLine("the game imports its save from the old cloud");
	}
}
