// The example: does the host's part (builds what a scene would hold, runs frames, gives the player's
// input) and the game's part, one job a command.
using System;
using System.Diagnostics;
using System.Threading;
using EvvoVo;
using UnityEngine;

public static class Example
{
	/// <summary>
	/// Picks the command from the first argument and hands the rest over by position. An absent or
	/// unknown command prints the usage text and ends the process with exit code 2.
	/// </summary>
	public static void Main(string[] args)
	{
		switch (args.Length > 0 ? args[0] : string.Empty)
		{
			case "chat": Chat(args); break;
			case "scroll": Scroll(float.Parse(args[1]), float.Parse(args[2])); break;
			case "slider": Slider(float.Parse(args[1]), float.Parse(args[2])); break;
			case "keyboard": Keyboard(args[1], args[2], args.Length > 3 ? args[3] : string.Empty); break;
			case "cut": Cut(float.Parse(args[1]), Text(args[2])); break;
			case "linebreak": LineBreak(float.Parse(args[1]), Text(args[2]), args); break;
			case "changepassword": ChangePassword(args); break;
			case "importoldcloud": ImportOldCloud(args[1] == "yes"); break;
			case "storesave": StoreSave(args); break;
			case "resetpassword": ResetPassword(args); break;
			default:
				Console.WriteLine("usage: Example chat HOST PORT ID NAME [MESSAGE...]\n" +
					"       Example scroll DRAG_PIXELS WHEEL\n" +
					"       Example slider FROM_X TO_X\n" +
					"       Example keyboard LABEL KEYBOARD_TEXT [TYPED]\n" +
					"       Example cut WIDTH TEXT\n" +
					"       Example linebreak WIDTH TEXT [remove] [single] [keep=N] [justify] [dontremove]\n" +
					"       Example changepassword URL EMAIL PASSWORD OLD NEW REPEAT [remember]\n" +
					"       Example importoldcloud yes|no\n" +
					"       Example storesave URL EMAIL PASSWORD SAVE\n" +
					"       Example resetpassword URL EMAIL");
				Environment.Exit(2);
				break;
		}
	}

	/// <summary>
	/// Turns each backslash-n pair typed on the command line into a real newline, so the argument
	/// a\nb gives a two-line text.
	/// </summary>
	static string Text(string arg)
	{
		return arg.Replace("\\n", "\n");
	}

	/// <summary>
	/// The object stays inactive while it is parented, placed and set up, and is switched on only
	/// after setup has run. In Unity terms, Awake and OnEnable of the new component therefore
	/// already see every field setup wrote. The position is local to parent, or to the world when
	/// parent is null.
	/// </summary>
	public static T Add<T>(string name, Vector3 position, Transform parent, Action<T> setup) where T : Component
	{
		GameObject go = new GameObject(name);
		go.SetActive(false);
		go.transform.parent = parent;
		go.transform.localPosition = position;
		T component = go.AddComponent<T>();
		setup(component);
		go.SetActive(true);
		return component;
	}

	/// <summary>
	/// Builds the shared part of a scene: a camera 10 units in front of the origin and the
	/// MUI_Input object, then one frame so they start. A present main camera is taken to mean this
	/// already ran, so CloudScene and the tests can call it again without duplicates.
	/// </summary>
	public static void Scene()
	{
		if (Camera.main) return;
		new GameObject("Camera").AddComponent<Camera>().transform.localPosition = new Vector3(0, 0, -10);
		new GameObject("MUI_Input").AddComponent<MUI_Input>();
		Engine.RunFrame();
	}

	/// <summary>
	/// Sets the pointer position and the first mouse button, then runs one frame so the scripts
	/// read that state.
	/// </summary>
	public static void Pointer(float x, float y, bool held)
	{
		Input.mousePosition = new Vector3(x, y, 0);
		Input.mouseButtons[0] = held;
		Engine.RunFrame();
	}

	/// <summary>
	/// Three frames: the button goes down at the start point, is still down at the end point, then
	/// comes up there. With equal start and end points this is a plain click.
	/// </summary>
	public static void Press(float x, float y, float toX, float toY)
	{
		Pointer(x, y, true);
		Pointer(toX, toY, true);
		Pointer(toX, toY, false);
	}

	static void Scroll(float dragPixels, float wheel)
	{
		Scene();
		MUI_Scroll list = Add<MUI_Scroll>("List", Vector3.zero, null, s =>
		{
			s.size = new Vector2(0, 10);
			s.startOffset = new Vector2(0, 5);
		});
		Engine.RunFrame();
		// Drags upward by dragPixels from screen point (500, 500), which the mapping in Type puts
		// at the world origin where the list is.
		Press(500, 500, 500, 500 + dragPixels);
		Console.WriteLine("list after the drag: " + list.transform.localPosition);
		Input.mouseScrollWheel = wheel;
		Engine.RunFrame();
		Console.WriteLine("list after the wheel: " + list.transform.localPosition);
	}

	static void Slider(float fromX, float toX)
	{
		Scene();
		// Two music sliders, four units wide and with a collider so the pointer can hit them, at y
		// 0 and y -2.
		MUI_Slider[] sliders = new MUI_Slider[2];
		for (int i = 0; i < 2; ++i)
		{
			sliders[i] = Add<MUI_Slider>("Slider", new Vector3(0, -2 * i, 0), null, s =>
			{
				s.transform.localScale = new Vector3(4, 1, 1);
				s.gameObject.AddComponent<BoxCollider>();
				s.square = new GameObject("Square").transform;
				s.val = eSlider.Music;
			});
		}
		// Only the second slider gets a custom value of 0 and a callback; the music value kept in
		// MUI_data is printed after each press so the two sliders can be compared.
		sliders[1].SetCustomVal(0);
		sliders[1].SetValChangedCallback((s, v) => Console.WriteLine("custom slider callback: " + v));
		// Screen y 500 hits the slider at world y 0, and screen y 300 hits the one at y -2, at the
		// 100 pixels per unit that Type uses: 500 + 100 * -2 = 300.
		Press(fromX, 500, toX, 500);
		Console.WriteLine("music slider in MUI_data: " + MUI_data.GetFloat(eSlider.Music));
		Press(fromX, 300, toX, 300);
		Console.WriteLine("custom slider: " + sliders[1].GetCustomVal() + ", music slider in MUI_data: " + MUI_data.GetFloat(eSlider.Music));
	}

	static void Keyboard(string label, string keyboardText, string typed)
	{
		Scene();
		// Field, label and button hang under this screen object, which the button gets as
		// hideScreen. The keyboard stays outside it and starts inactive, and the prints report
		// which of the two is shown.
		GameObject screen = new GameObject("Screen");
		MUI_InputText field = Add<MUI_InputText>("Field", new Vector3(0, 1, 0), screen.transform, f => { });
		MUI_ScreenKeyboard keyboard = Add<MUI_ScreenKeyboard>("Keyboard", Vector3.zero, null, k =>
			k.label = Add<TextMesh>("KeyboardLabel", Vector3.zero, k.transform, t => { }));
		keyboard.gameObject.SetActive(false);
		Add<MUI_Show_ScreenKeyboard>("Button", Vector3.zero, screen.transform, b =>
		{
			b.gameObject.AddComponent<BoxCollider>();
			b.keyboard = keyboard;
			b.inputField = field;
			b.inputLabel = Add<TextMesh>("Label", new Vector3(0, 2, 0), screen.transform, t => t.text = label);
			b.hideScreen = screen;
		});
		Press(500, 500, 500, 500);
		Console.WriteLine("keyboard shows \"" + keyboard.label.text + "\", screen shown: " + screen.activeSelf);
		// The device keyboard is given a text and marked done, then a frame lets the scripts pick
		// that up. The typed text arrives as ordinary key input one frame later.
		TouchScreenKeyboard.current.text = keyboardText;
		TouchScreenKeyboard.current.done = true;
		Engine.RunFrame();
		Input.inputString = typed;
		Engine.RunFrame();
		Console.WriteLine("field: " + field.text + ", screen shown: " + screen.activeSelf + ", keyboard shown: " + keyboard.gameObject.activeSelf);
	}

	static void Cut(float width, string text)
	{
		// W and the text are set before the object is switched on; after one frame the TextMesh
		// holds whatever MUI_cut_TextArea made of the text at that width.
		TextMesh mesh = Add<MUI_cut_TextArea>("Cut", Vector3.zero, null, c =>
		{
			c.W = width;
			c.GetComponent<TextMesh>().text = text;
		}).GetComponent<TextMesh>();
		Engine.RunFrame();
		Console.WriteLine(mesh.text);
	}

	static void LineBreak(float width, string text, string[] options)
	{
		// The static flag is set before the component is built, so it already holds when the
		// component wakes. IndexOf must be above 0 because options is the whole argument array and
		// slot 0 holds the command name. If keep=N is given more than once, the last one wins.
		MUI_setup_LineBreak.dontRemoveLineBreaks = Array.IndexOf(options, "dontremove") > 0;
		TextMesh mesh = Add<MUI_setup_LineBreak>("LineBreak", Vector3.zero, null, l =>
		{
			l.wantedWidth = width;
			l.removeLineBreaks = Array.IndexOf(options, "remove") > 0;
			l.removeSingleLineBreaks = Array.IndexOf(options, "single") > 0;
			l.justifyLines = Array.IndexOf(options, "justify") > 0;
			foreach (string option in options)
				if (option.StartsWith("keep=")) l.leaveFirstNbreaks = int.Parse(option.Substring(5));
			l.GetComponent<TextMesh>().text = text;
		}).GetComponent<TextMesh>();
		Engine.RunFrame();
		// Bars around each line keep leading and trailing spaces visible.
		foreach (string line in mesh.text.Split('\n'))
			Console.WriteLine("|" + line + "|");
	}

	/// <summary>
	/// Builds the cloud save objects on top of Scene and returns the existing controller on later
	/// calls. The ExampleGame object is added before the controller. The change-password screen
	/// gets a title holding a translation key, an email line, three input fields one unit apart at
	/// x -3 and a message line.
	/// </summary>
	public static CloudSave_Controller CloudScene()
	{
		Scene();
		if (CloudSave_Controller.Instance) return CloudSave_Controller.Instance;
		new GameObject("Game").AddComponent<ExampleGame>();
		return Add<CloudSave_Controller>("CloudSave", Vector3.zero, null, c =>
		{
			c.changePasswordScreen = Add<CloudSave_Screen_ChangePassword>("ChangePassword", Vector3.zero, c.transform, s =>
			{
				Add<UnityEngine.UI.Text>("Title", new Vector3(0, 4, 0), s.transform, t => t.text = "tCloudChangePasswordTitle");
				s.emailText = Add<TextMesh>("Email", new Vector3(0, 3, 0), s.transform, t => { });
				s.oldPasswordField = Field("Old", 2, s.transform);
				s.newPasswordField = Field("New", 1, s.transform);
				s.repeatNewPasswordField = Field("Repeat", 0, s.transform);
				s.messageField = Add<TextMesh>("Message", new Vector3(0, -1, 0), s.transform, t => { });
			});
			c.importOldCloudMessageScreen = Add<CloudSave_Screen_ImportOldCloudMessage>("ImportOldCloud", Vector3.zero, c.transform, s => { });
		});
	}

	static MUI_InputText Field(string name, float y, Transform screen)
	{
		return Add<MUI_InputText>(name, new Vector3(-3, y, 0), screen, f => f.gameObject.AddComponent<BoxCollider>());
	}

	/// <summary>
	/// Clicks the field by turning its world position into screen pixels, 100 per unit around (500,
	/// 500), so a field at (-3, 2) is clicked at (200, 700). The text then arrives as key input in
	/// the next frame.
	/// </summary>
	public static void Type(MUI_InputText field, string text)
	{
		Vector3 at = field.transform.position;
		Press(500 + 100 * at.x, 500 + 100 * at.y, 500 + 100 * at.x, 500 + 100 * at.y);
		Input.inputString = text;
		Engine.RunFrame();
	}

	/// <summary>
	/// Runs frames until no coroutine is left or 10 seconds have passed, then runs one more frame.
	/// </summary>
	public static void RunCoroutines()
	{
		RunFramesUntil(() => Engine.coroutineCount == 0, 10000);
		Engine.RunFrame();
	}

	static void ChangePassword(string[] args)
	{
		// Sets the session as if the player had logged in, and sets the remember-password
		// preference from the optional remember argument, before the screen is shown.
		CloudSave_Config.URLtoServer = args[1];
		CloudSave_UserSession.logged_email = args[2];
		CloudSave_UserSession.logged_password = args[3];
		PlayerPrefs.SetInt("CloudSave_rememberpassword", Array.IndexOf(args, "remember") > 0 ? 1 : 0);
		CloudSave_Screen_ChangePassword screen = CloudScene().changePasswordScreen;
		screen.ActivateScreen();
		Engine.RunFrame();
		Console.WriteLine(screen.GetComponentsInChildren<UnityEngine.UI.Text>(true)[0].text + " (" + screen.emailText.text + ")");
		Type(screen.oldPasswordField, args[4]);
		Type(screen.newPasswordField, args[5]);
		Type(screen.repeatNewPasswordField, args[6]);
		screen.OnClickChangePassword();
		RunCoroutines();
		Console.WriteLine(screen.messageField.text);
		Console.WriteLine("session password: " + CloudSave_UserSession.logged_password + ", remembered password: " + PlayerPrefs.GetString("CloudSave_password"));
	}

	static void ImportOldCloud(bool yes)
	{
		CloudSave_Screen_ImportOldCloudMessage screen = CloudScene().importOldCloudMessageScreen;
		screen.ActivateScreen();
		if (yes)
			screen.OnClickYes();
		else
			screen.OnClickNo();
		Console.WriteLine("message shown: " + screen.gameObject.activeSelf);
	}

	class PrintingCallback : CloudSave_CoroutineCallback
	{
		public void OnStartCoroutine(CloudSave_ServerCoroutine coroutine) { }
		public void OnEndCoroutine(CloudSave_ServerCoroutine coroutine) { }
		public void InfoMessage(string strMsg) { Console.WriteLine(CloudSave_Screen.TranslateTextWithErrorParse(strMsg)); }
		public void InfoMessage(string strMsg1, string strMsg2) { InfoMessage(strMsg1 + " " + strMsg2); }
	}

	/// <summary>
	/// The URL is set first and the scene is ensured. The coroutine is made by type with the given
	/// callback or a printing one, set up by init and started on itself; then frames run until no
	/// coroutine is left. T must match the class Instantiate makes for type, or the cast throws.
	/// </summary>
	public static T Run<T>(CloudSave_ServerCoroutine.CoroutineType type, string url, Action<T> init, CloudSave_CoroutineCallback callback = null) where T : CloudSave_ServerCoroutine
	{
		CloudSave_Config.URLtoServer = url;
		CloudScene();
		T coroutine = (T)CloudSave_ServerCoroutine.Instantiate(type, callback ?? new PrintingCallback());
		init(coroutine);
		coroutine.StartCoroutine(coroutine.Run());
		RunCoroutines();
		Console.WriteLine(type + (coroutine.GetResult() ? " done" : " failed"));
		return coroutine;
	}

	static void StoreSave(string[] args)
	{
		CloudSave_UserSession.logged_email = args[2];
		CloudSave_UserSession.logged_password = args[3];
		Run<CloudSave_ServerCoroutine_StoreGameSave>(CloudSave_ServerCoroutine.CoroutineType.StoreGameSave, args[1], c => c.InitParams(args[4]));
	}

	static void ResetPassword(string[] args)
	{
		Run<CloudSave_ServerCoroutine_SendResetPassword>(CloudSave_ServerCoroutine.CoroutineType.SendResetPassword, args[1], c => c.InitParams(args[2]));
	}

	public static bool RunFramesUntil(Func<bool> done, int ms)
	{
		// done is checked before each frame, and the thread sleeps 5 ms between frames so
		// background work, such as a WWW request, gets time. The last call reports whether done
		// holds at the end. With a done that is always false, this simply runs frames for ms
		// milliseconds.
		for (Stopwatch clock = Stopwatch.StartNew(); !done() && clock.ElapsedMilliseconds < ms; Thread.Sleep(5))
			Engine.RunFrame();
		return done();
	}

	static void Chat(string[] args)
	{
		// The operands are HOST, PORT, ID and NAME; every later argument is sent as one chat
		// message.
		NetConfig.chatHost = args[1];
		NetChatRoomTask room = new NetChatRoomTask(int.Parse(args[2]), uint.Parse(args[3]), args[4],
			(port, count) => Console.WriteLine("players in the room: " + count),
			(port, id, name, chat) => Console.WriteLine(name + " (" + id + "): " + chat));
		Networking.Instance.AddTask(room);
		for (int i = 5; i < args.Length; ++i)
			room.Send(args[i]);
		// Three seconds of frames give the messages time to go out and the relayed ones time to
		// come back; after Disconnect, another 100 ms of frames give it time to be carried out.
		RunFramesUntil(() => false, 3000);
		room.Disconnect();
		RunFramesUntil(() => false, 100);
	}
}
