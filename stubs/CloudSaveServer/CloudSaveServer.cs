// Plain stand-in for the cloud save server (Server.php): HTTP form POSTs on 127.0.0.1 only. An RSA key pair,
// the AES key and IV of each session, accounts kept as the salted MD5 of their password, saves kept in memory
// and printed when stored, reset mails printed instead of sent; errors answer <ERROR_CODE>code<ERROR_INFO>info.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;

public class CloudSaveServer
{
	class Session
	{
		public byte[] key, iv;
	}

	public string gameHash = "GAME_HASH_CODE_PLACEHOLDER";
	public string salt = "SALT_PLACEHOLDER";
	public Dictionary<string, string> accounts = new Dictionary<string, string>();
	public Dictionary<string, string> saves = new Dictionary<string, string>();

	HttpListener listener = new HttpListener();
	RSACryptoServiceProvider rsa = new RSACryptoServiceProvider(1024);
	Dictionary<string, Session> sessions = new Dictionary<string, Session>();

	public static void Main(string[] args)
	{
		if (args.Length < 1)
		{
			Console.WriteLine("usage: CloudSaveServer PORT [EMAIL:PASSWORD...]");
			Environment.Exit(2);
		}
		CloudSaveServer server = new CloudSaveServer();
		for (int i = 1; i < args.Length; ++i)
		{
			int colon = args[i].IndexOf(':');
			server.AddAccount(args[i].Substring(0, colon), args[i].Substring(colon + 1));
		}
		server.Start(int.Parse(args[0]));
		Console.WriteLine("CloudSaveServer on http://127.0.0.1:" + args[0] + "/");
		System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);
	}

	public void AddAccount(string email, string password)
	{
		accounts[email] = MD5(password);
	}

	public void Start(int port)
	{
		listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
		listener.Start();
		listener.BeginGetContext(OnRequest, null);
	}

	public void Stop()
	{
		listener.Close();
	}

	void OnRequest(IAsyncResult result)
	{
		HttpListenerContext context;
		try
		{
			context = listener.EndGetContext(result);
			listener.BeginGetContext(OnRequest, null);
		}
		catch (Exception)
		{
			return;
		}
		string answer;
		lock (this)
		{
			answer = Answer(ReadForm(context.Request));
		}
		byte[] body = Encoding.UTF8.GetBytes(answer);
		context.Response.OutputStream.Write(body, 0, body.Length);
		context.Response.Close();
	}

	static Dictionary<string, string> ReadForm(HttpListenerRequest request)
	{
		Dictionary<string, string> form = new Dictionary<string, string>();
		string body = new StreamReader(request.InputStream, Encoding.UTF8).ReadToEnd();
		foreach (string pair in body.Split('&'))
		{
			string[] kv = pair.Split(new[] { '=' }, 2);
			if (kv.Length == 2)
				form[Uri.UnescapeDataString(kv[0].Replace('+', ' '))] = Uri.UnescapeDataString(kv[1].Replace('+', ' '));
		}
		return form;
	}

	static string Error(string code, string info)
	{
		return "<ERROR_CODE>" + code + (info.Length > 0 ? "<ERROR_INFO>" + info : string.Empty);
	}

	string Answer(Dictionary<string, string> form)
	{
		string action = Field(form, "Action");
		if (Field(form, "Hash") != gameHash)
			return Error("tCloudErrorWrongGameHash", string.Empty);
		if (action == "OpenSSLconnexion")
		{
			string sid = Guid.NewGuid().ToString("N");
			sessions[sid] = new Session();
			RSAParameters key = rsa.ExportParameters(false);
			return sid + "<SSL_CONNEXION_SEPARATOR>" + Convert.ToBase64String(key.Modulus) + "<SSL_CONNEXION_SEPARATOR>" + Convert.ToBase64String(key.Exponent);
		}
		Session session;
		if (!sessions.TryGetValue(Field(form, "SID"), out session))
			return Error("tCloudErrorUnknownSession", string.Empty);
		if (action == "EstablishAESSecurity")
			return EstablishAES(session, Field(form, "AES_KEYS"));
		if (session.key == null)
			return Error("tCloudErrorUnknownSession", string.Empty);
		try
		{
			string email = Decrypt(session, Field(form, "Mail"));
			if (!accounts.ContainsKey(email))
				return Error("tCloudErrorUnknownEmail", email);
			if (action == "SendResetPassword")
			{
				Console.WriteLine("mail to " + email + " (" + Field(form, "lang") + "): reset your password at the link in this mail");
				return "<SEND_RESETPASSWORD_OK>";
			}
			if (accounts[email] != Decrypt(session, Field(form, "Password")))
				return Error("tCloudErrorWrongPassword", string.Empty);
			if (action == "ChangePassword")
			{
				accounts[email] = Decrypt(session, Field(form, "NewPassword"));
				Console.WriteLine("password changed for " + email);
				return "<CHANGE_PASSWORD_OK>";
			}
			if (action == "StoreGameSave")
			{
				string data = Decrypt(session, Field(form, "SaveData"));
				if (MD5(data) != Field(form, "DataMD5"))
					return Error("tCloudErrorSaveCorrupted", string.Empty);
				saves[email + "/" + Field(form, "SaveName")] = data;
				Console.WriteLine("save " + Field(form, "SaveName") + " of " + email + " stored: " + data);
				return "<SAVE_OK>";
			}
		}
		catch (Exception e)
		{
			return Error("tCloudErrorDecryption", e.Message);
		}
		return Error("tCloudErrorUnknownAction", action);
	}

	static string Field(Dictionary<string, string> form, string name)
	{
		string value;
		return form.TryGetValue(name, out value) ? value : string.Empty;
	}

	string EstablishAES(Session session, string keys)
	{
		string[] parts;
		try
		{
			parts = Encoding.UTF8.GetString(rsa.Decrypt(Convert.FromBase64String(keys), false)).Split(new[] { "<AES_KEYS_SEPARATOR>" }, StringSplitOptions.None);
		}
		catch (Exception)
		{
			parts = new string[0];
		}
		if (parts.Length != 2 || parts[0].Length != 32 || parts[1].Length != 16)
			return "MALFORMED KEYS";
		session.key = Encoding.UTF8.GetBytes(parts[0]);
		session.iv = Encoding.UTF8.GetBytes(parts[1]);
		return "AES security established";
	}

	static string Decrypt(Session session, string data)
	{
		byte[] bytes = Convert.FromBase64String(data);
		using (Aes aes = Aes.Create())
			return Encoding.UTF8.GetString(aes.CreateDecryptor(session.key, session.iv).TransformFinalBlock(bytes, 0, bytes.Length));
	}

	string MD5(string text)
	{
		using (MD5 md5 = System.Security.Cryptography.MD5.Create())
			return BitConverter.ToString(md5.ComputeHash(Encoding.UTF8.GetBytes(text + salt))).Replace("-", "").ToLowerInvariant();
	}
}
