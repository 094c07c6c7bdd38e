// SQL Server stand-in: accepts TDS 7.4 clients on 127.0.0.1 and runs their requests on PostgreSQL
using System.Net;
using System.Net.Sockets;
using Npgsql;

namespace SqlServer
{
	static class Program
	{
		static readonly HashSet<string> s_setUp = new HashSet<string>();

		// applies the stand-in's own setup SQL once per database
		public static void Setup(NpgsqlConnection pg)
		{
			lock (s_setUp)
			{
				if (s_setUp.Add(pg.Database))
				{
					using (var setup = new StreamReader(typeof(Program).Assembly.GetManifestResourceStream("setup.sql")))
					{
						new NpgsqlCommand(setup.ReadToEnd(), pg).ExecuteNonQuery();
					}
				}
			}
		}

		static void Main(string[] args)
		{
			// The default port is 14330 rather than SQL Server's usual 1433, and the listener
			// accepts only loopback connections.
			int port = int.Parse(args.Length > 0 ? args[0] : Environment.GetEnvironmentVariable("SQLSTANDIN_PORT") ?? "14330");
			var csb = new NpgsqlConnectionStringBuilder(Environment.GetEnvironmentVariable("SQLSTANDIN_PG") ?? "Host=127.0.0.1;Port=5432;Username=sostat;Password=sostat;Database=sostat")
			{
				SearchPath = "dbo, pg_catalog, public",
			};
			using (var pg = new NpgsqlConnection(csb.ConnectionString))
			{
				pg.Open();
				Setup(pg);
			}
			var listener = new TcpListener(IPAddress.Loopback, port);
			listener.Start();
			Console.WriteLine($"SQL Server stand-in listening on 127.0.0.1:{port}");
			while (true)
			{
				var client = listener.AcceptTcpClient();
				new Thread(() => new Session(client, csb.ConnectionString).Run()) { IsBackground = true }.Start();
			}
		}
	}
}
