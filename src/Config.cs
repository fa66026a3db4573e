/*
 * Holds static settings read by the cloud-save code: the encryption switch, the server address,
 * the hashing values, the password and timeout limits, and the scene name. A second class holds
 * debug switches for logging and test behavior.
 */
using UnityEngine;
using System.Security.Cryptography;
using System.Xml.Serialization;

/// <summary>
/// CloudSave Configurations.
/// </summary>
public static class CloudSave_Config {
	public static bool useEncryption = false;
	public static string gameHashCode = "GAME_HASH_CODE_PLACEHOLDER";
	public static string URLtoServer = "http://cloudsave.example/Game/Server.php";
	public static string md5salt = "SALT_PLACEHOLDER";
	public static int minPasswordLength = 4;
	public static int backgroundLoginTimeout = 10;
	public static int backgroundStoreTimeout = 15;
	public static string cloudSaveSceneName = "CloudSave";
}

/// <summary>
/// CloudSave Debug configurations.
/// </summary>
public static class CloudSave_Debug {
	/// <summary>
	/// All four debug fields are mutable statics, so they can be changed at run time.
	/// </summary>
	public static bool debugLog = false;
	public static bool testDeleteCloudPlayerPrefs = false;
	public static bool testEditorDontAutoLoginToMainMenu = true;
	public static int testMinDelayBetweenSaves = 1;
}
