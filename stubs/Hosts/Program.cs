// Stands in for the remote services' web servers: serves every stand-in service on one port of 127.0.0.1, plus the internet check URL.
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;

namespace Hosts
{
	public static class Program
	{
		// Each service answers the requests whose path it owns and returns false for all others.
		private static readonly Func<HttpListenerContext, bool>[] s_services =
		{
			UpdateService.Handle,
			MasterDataService.Handle,
			PlausexService.Handle,
		};

		/// <summary>
		/// Folder where the services keep what they receive: env HOSTS_DATA, default the temp folder.
		/// </summary>
		public static readonly string DataDir = string.IsNullOrEmpty(Environment.GetEnvironmentVariable("HOSTS_DATA")) ? Path.GetTempPath() : Environment.GetEnvironmentVariable("HOSTS_DATA");

		public static async Task Main(string[] args)
		{
			string sPort = args.Length > 0 ? args[0] : Environment.GetEnvironmentVariable("HOSTS_PORT");
			int nPort = string.IsNullOrEmpty(sPort) ? 18080 : int.Parse(sPort);
			Directory.CreateDirectory(DataDir);
			HttpListener listener = new HttpListener();
			listener.Prefixes.Add($"http://127.0.0.1:{nPort}/");
			listener.Start();
			Console.WriteLine($"Hosts listening on http://127.0.0.1:{nPort}/, data in {DataDir}");
			_ = Task.Run(() => SedexAdapter.Run(Environment.GetEnvironmentVariable("SEDEX_HOME")));
			while (true)
			{
				HttpListenerContext ctx = await listener.GetContextAsync();
				_ = Task.Run(() => Serve(ctx));
			}
		}

		private static void Serve(HttpListenerContext ctx)
		{
			Console.WriteLine($"{DateTime.Now:HH:mm:ss} {ctx.Request.HttpMethod} {ctx.Request.Url.PathAndQuery}");
			try
			{
				// GET /check: the URL the client opens to see whether it is online (app setting CheckInternetConnection).
				if (ctx.Request.Url.AbsolutePath == "/check")
				{
					Reply(ctx, 200, "text/plain", "online");
				}
				else if (!Array.Exists(s_services, service => service(ctx)))
				{
					Reply(ctx, 404, "text/plain", "not found");
				}
			}
			catch (Exception ex)
			{
				Console.Error.WriteLine(ex);
				Reply(ctx, 500, "text/plain", ex.Message);
			}
		}

		public static void Reply(HttpListenerContext ctx, int nStatus, string sContentType, string sBody)
		{
			byte[] body = Encoding.UTF8.GetBytes(sBody);
			ctx.Response.StatusCode = nStatus;
			ctx.Response.ContentType = sContentType + "; charset=utf-8";
			ctx.Response.ContentLength64 = body.Length;
			ctx.Response.OutputStream.Write(body, 0, body.Length);
			ctx.Response.Close();
		}
	}
}
