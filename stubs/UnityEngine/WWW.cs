// Plain stand-in for the Unity engine (UnityEngine): WWW and WWWForm post a form for real, in the background,
// and UnityEngine.UI.Text holds a text. Not Unity: only what the game's scripts call.
using System;
using System.Collections.Specialized;
using System.Net;
using System.Text;
using System.Threading;

namespace UnityEngine
{
	public class WWWForm
	{
		internal NameValueCollection fields = new NameValueCollection();

		public void AddField(string fieldName, string value) { fields.Add(fieldName, value); }
	}

	public class WWW : YieldInstruction
	{
		volatile bool done;

		public string text { get; private set; }
		public string error { get; private set; }
		public bool isDone { get { return done; } }

		public WWW(string url, WWWForm form)
		{
			text = string.Empty;
			ThreadPool.QueueUserWorkItem(state =>
			{
				try
				{
					using (WebClient client = new WebClient())
						text = Encoding.UTF8.GetString(client.UploadValues(url, "POST", form.fields));
				}
				catch (Exception e)
				{
					error = e.Message;
				}
				done = true;
			});
		}

		internal override bool keepWaiting { get { return !done; } }

		public void Dispose() { }
	}
}

namespace UnityEngine.UI
{
	public class Text : Component
	{
		public string text = string.Empty;
	}
}
