// Stand-in for the app's content web server: a static file server on 127.0.0.1 over the webroot
// copied beside the program (stubs/server/webroot), started by the example and the tests.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace ContentServer
{
	public class StaticServer : IDisposable
	{
		readonly HttpListener listener = new HttpListener();
		readonly string root;
		public string Url { get; }

		public StaticServer(string root = null)
		{
			this.root = root ?? Path.Combine(AppContext.BaseDirectory, "webroot");
			var probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			var port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			Url = "http://127.0.0.1:" + port + "/";
			listener.Prefixes.Add(Url);
			listener.Start();
			Task.Run(Serve);
		}

		async Task Serve()
		{
			while (listener.IsListening) {
				HttpListenerContext context;
				try { context = await listener.GetContextAsync(); }
				catch { return; }
				var path = Path.Combine(root, Uri.UnescapeDataString(context.Request.Url.AbsolutePath.TrimStart('/')));
				using (var response = context.Response) {
					if (!Path.GetFullPath(path).StartsWith(Path.GetFullPath(root)) || !File.Exists(path)) {
						response.StatusCode = 404;
						continue;
					}
					var bytes = File.ReadAllBytes(path);
					response.ContentLength64 = bytes.Length;
					try { await response.OutputStream.WriteAsync(bytes, 0, bytes.Length); }
					catch (Exception e) { Console.WriteLine("Server: " + e.Message); }
				}
			}
		}

		public void Dispose()
		{
			if (listener.IsListening)
				listener.Stop();
		}
	}
}
