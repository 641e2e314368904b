// Stand-in for the game's time web service: a tiny HTTP server on 127.0.0.1 (a free port) that answers every
// request with the current unix time in seconds, as plain text. Start() launches it once and returns its base
// URL; the host points the WWW stand-in at it (GAME_SERVER_URL).
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

public static class TimeServer
{
	static string url;
	static readonly object gate = new object();

	public static string Start()
	{
		lock (gate)
		{
			if (url != null)
				return url;
			var probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			int port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			var listener = new HttpListener();
			listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
			listener.Start();
			new Thread(() => Serve(listener)) { IsBackground = true, Name = "TimeServer" }.Start();
			url = "http://127.0.0.1:" + port;
			return url;
		}
	}

	static void Serve(HttpListener listener)
	{
		while (true)
		{
			var context = listener.GetContext();
			byte[] body = Encoding.ASCII.GetBytes(DateTimeOffset.UtcNow.ToUnixTimeSeconds().ToString());
			context.Response.ContentType = "text/plain";
			context.Response.ContentLength64 = body.Length;
			context.Response.OutputStream.Write(body, 0, body.Length);
			context.Response.Close();
		}
	}
}
