// Stands in for the Unity engine: UnityEngine.WWW, a real HTTP request (System.Net.Http) that runs in the
// background; a coroutine can yield it. file:// URLs read the file. EngineHost.Step waits for requests in
// flight (EngineHost.WaitForNetwork) so that game time doesn't run ahead of the network.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
	public class WWW : CustomYieldInstruction, IDisposable
	{
		static readonly HttpClient s_Client = new HttpClient { Timeout = TimeSpan.FromSeconds(60) };
		static readonly List<WWW> s_Pending = new List<WWW>();

		readonly string m_Url;
		readonly CancellationTokenSource m_Cancel = new CancellationTokenSource();
		Task m_Task;
		byte[] m_Bytes = new byte[0];
		string m_Error;
		volatile bool m_Done;

		public WWW(string url) : this(url, null, null) { }
		public WWW(string url, WWWForm form) : this(url, form.data, form.headers) { }

		WWW(string url, byte[] postData, Dictionary<string, string> headers)
		{
			m_Url = url;
			lock (s_Pending) s_Pending.Add(this);
			m_Task = Task.Run(() => Run(postData, headers));
		}

		async Task Run(byte[] postData, Dictionary<string, string> headers)
		{
			try
			{
				if (m_Url.StartsWith("file://", StringComparison.OrdinalIgnoreCase))
				{
					m_Bytes = File.ReadAllBytes(new Uri(m_Url).LocalPath);
					return;
				}
				HttpRequestMessage request = new HttpRequestMessage(postData != null ? HttpMethod.Post : HttpMethod.Get, m_Url);
				string contentType = null;
				if (headers != null)
					foreach (KeyValuePair<string, string> h in headers)
					{
						if (string.Equals(h.Key, "Content-Type", StringComparison.OrdinalIgnoreCase)) contentType = h.Value;
						else request.Headers.TryAddWithoutValidation(h.Key, h.Value);
					}
				if (postData != null)
				{
					request.Content = new ByteArrayContent(postData);
					request.Content.Headers.TryAddWithoutValidation("Content-Type", contentType ?? "application/x-www-form-urlencoded");
				}
				using (HttpResponseMessage response = await s_Client.SendAsync(request, m_Cancel.Token))
				{
					m_Bytes = await response.Content.ReadAsByteArrayAsync();
					if ((int)response.StatusCode >= 400) m_Error = (int)response.StatusCode + " " + response.ReasonPhrase;
				}
			}
			catch (Exception e)
			{
				m_Error = e is OperationCanceledException ? "Request aborted" : e.Message;
			}
			finally
			{
				m_Done = true;
				lock (s_Pending) s_Pending.Remove(this);
			}
		}

		public bool isDone { get { return m_Done; } }
		/// <summary>
		/// Only 0 or 1 here; Unity reports partial download progress.
		/// </summary>
		public float progress { get { return m_Done ? 1f : 0f; } }
		public string error { get { return m_Done ? m_Error : null; } }
		public byte[] bytes { get { return m_Done ? m_Bytes : new byte[0]; } }
		public string text
		{
			get
			{
				byte[] b = bytes;
				int start = b.Length >= 3 && b[0] == 0xEF && b[1] == 0xBB && b[2] == 0xBF ? 3 : 0;
				return Encoding.UTF8.GetString(b, start, b.Length - start);
			}
		}
		public Texture2D textureNonReadable
		{
			get
			{
				Texture2D tex = new Texture2D(2, 2);
				tex.LoadImage(bytes);
				return tex;
			}
		}

		public override bool keepWaiting { get { return !m_Done; } }

		public void Dispose()
		{
			if (!m_Done) m_Cancel.Cancel();
		}

		public static string UnEscapeURL(string s) { return WebUtility.UrlDecode(s); }

		// Blocks until every request in flight has an answer (or WWW's own timeout ends it).
		internal static void WaitForPending()
		{
			Task[] tasks;
			lock (s_Pending)
			{
				tasks = new Task[s_Pending.Count];
				for (int i = 0; i < tasks.Length; i++) tasks[i] = s_Pending[i].m_Task;
			}
			foreach (Task t in tasks)
				if (t != null) t.Wait();
		}
	}
}
