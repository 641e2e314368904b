// Stands in for UnityEngine.WWW: a real HTTP GET, started when the object is made. The scheme and host of
// the URL are replaced by GAME_SERVER_URL (default http://127.0.0.1:8787), so no request leaves this machine.
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine
{
	public class WWW : CustomYieldInstruction, IDisposable
	{
		static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
		readonly Task<string> request;
		string failure;

		public WWW(string url)
		{
			this.url = url;
			string server = Environment.GetEnvironmentVariable("GAME_SERVER_URL");
			if (string.IsNullOrEmpty(server)) server = "http://127.0.0.1:8787";
			string path = Uri.TryCreate(url, UriKind.Absolute, out Uri u) ? u.PathAndQuery : "/" + url.TrimStart('/');
			request = Get(server.TrimEnd('/') + path);
		}

		async Task<string> Get(string target)
		{
			try
			{
				using (HttpResponseMessage r = await client.GetAsync(target).ConfigureAwait(false))
				{
					string body = await r.Content.ReadAsStringAsync().ConfigureAwait(false);
					if (!r.IsSuccessStatusCode) failure = (int)r.StatusCode + " " + r.ReasonPhrase;
					return body;
				}
			}
			catch (Exception e)
			{
				failure = e.InnerException?.Message ?? e.Message;
				return "";
			}
		}

		public string url { get; }
		public bool isDone { get { return request.IsCompleted; } }
		public override bool keepWaiting { get { return !isDone; } }
		public string error { get { return isDone ? failure : null; } }
		public string text { get { return isDone ? request.Result : ""; } }
		public void Dispose() { }
	}
}
