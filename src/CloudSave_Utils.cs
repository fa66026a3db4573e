/*
 * Crypto and message helpers that read and write the shared CloudSave_UserSession.
 * generateAESkeyAndIV fills the key and IV that AES_encrypt uses, and RSA_encrypt needs the
 * modulus and exponent to be set first. The other helpers hash with a salt, rewrite URLs to https,
 * and split error replies from the server.
 */
using System;
using System.Security.Cryptography;
using System.Text;

public static class CloudSave_Utils {

	const string keyChars = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";

	public static void generateAESkeyAndIV() {
		// The 32 ASCII characters become 32 UTF-8 bytes, which make a 256-bit AES key; the
		// 16-character IV gives the 16 bytes that CBC needs.
		CloudSave_UserSession.AES_Key = RandomString(32);
		CloudSave_UserSession.AES_IV = RandomString(16);
	}

	static string RandomString(int length) {
		byte[] bytes = new byte[length];
		using (RandomNumberGenerator rng = RandomNumberGenerator.Create()) { rng.GetBytes(bytes); }
		StringBuilder s = new StringBuilder();
		// Each random byte picks one of the 62 letters and digits by its remainder; for example,
		// byte 65 gives keyChars[3], which is 'D'.
		foreach (byte b in bytes) { s.Append(keyChars[b % keyChars.Length]); }
		return s.ToString();
	}

	public static string RSA_encrypt(string text) {
		using (RSACryptoServiceProvider rsa = new RSACryptoServiceProvider()) {
			RSAParameters key = new RSAParameters();
			key.Modulus = Convert.FromBase64String(CloudSave_UserSession.publicModulus);
			key.Exponent = Convert.FromBase64String(CloudSave_UserSession.publicExponent);
			rsa.ImportParameters(key);
			// The false argument selects PKCS#1 v1.5 padding rather than OAEP.
			return Convert.ToBase64String(rsa.Encrypt(Encoding.UTF8.GetBytes(text), false));
		}
	}

	public static string AES_encrypt(string text, bool hashFirst = false) {
		// With hashFirst set, the 32-character salted MD5 hex is encrypted in place of the text.
		if (hashFirst) { text = MD5_encryptWithSalt(text); }
		using (Aes aes = Aes.Create()) {
			aes.Mode = CipherMode.CBC;
			aes.Key = Encoding.UTF8.GetBytes(CloudSave_UserSession.AES_Key);
			aes.IV = Encoding.UTF8.GetBytes(CloudSave_UserSession.AES_IV);
			byte[] data = Encoding.UTF8.GetBytes(text);
			return Convert.ToBase64String(aes.CreateEncryptor().TransformFinalBlock(data, 0, data.Length));
		}
	}

	public static string MD5_encryptWithSalt(string text) {
		using (MD5 md5 = MD5.Create()) {
			// BitConverter writes pairs such as "AB-0F"; removing the dashes and lowering the case
			// gives 32 hex characters such as "ab0f…".
			return BitConverter.ToString(md5.ComputeHash(Encoding.UTF8.GetBytes(text + CloudSave_Config.md5salt))).Replace("-", "").ToLowerInvariant();
		}
	}

	public static string GetUrlWithSecureProtocol(string url) {
		if (!CloudSave_Config.useEncryption) { return url; }
		int scheme = url.IndexOf("://");
		return "https://" + (scheme >= 0 ? url.Substring(scheme + 3) : url);
	}

	public static bool ParseErrorCode(string msg, out string code, out string info) {
		code = string.Empty;
		info = string.Empty;
		// For example, "x<ERROR_CODE> 12 <ERROR_INFO> bad " gives code "12", info "bad" and true.
		// Text before the marker is ignored, and without the marker the method returns false with
		// both outputs empty.
		int start = msg.IndexOf("<ERROR_CODE>");
		if (start < 0) { return false; }
		code = msg.Substring(start + "<ERROR_CODE>".Length);
		int infoStart = code.IndexOf("<ERROR_INFO>");
		if (infoStart >= 0) {
			info = code.Substring(infoStart + "<ERROR_INFO>".Length).Trim();
			code = code.Substring(0, infoStart);
		}
		code = code.Trim();
		return true;
	}
}
