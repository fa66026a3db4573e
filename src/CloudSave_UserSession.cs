/// <summary>
/// Holds one global session: an ID, the RSA modulus and exponent in Base64, the AES key and IV, and
/// the login. An empty string means unset, and each check requires both of its fields to be
/// non-empty.
/// </summary>
public static class CloudSave_UserSession {
	public static string session_id = string.Empty;
	public static string publicModulus = string.Empty;
	public static string publicExponent = string.Empty;
	public static string AES_Key = string.Empty;
	public static string AES_IV = string.Empty;
	public static string logged_email = string.Empty;
	public static string logged_password = string.Empty;

	public static bool IsEncryptionEstablished() {
		return AES_Key.Length > 0 && AES_IV.Length > 0;
	}

	public static bool IsLoggedIn() {
		return logged_email.Length > 0 && logged_password.Length > 0;
	}
}
