// Stands in for the master-data (Stammdaten) JSON web service: serves the code collections from the files in data/stammdaten/.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.Json;
using System.Text.RegularExpressions;

namespace Hosts
{
	public static class MasterDataService
	{
		// One folder per data set, one file {code}.json per collection ({"metadata":{...},"items":[...]}).
		// A set other than "ws" serves the files of "ws" for the collections it has no file of its own.
		private static readonly string DataDir = Path.Combine(AppContext.BaseDirectory, "..", "..", "..", "data", "stammdaten");

		// GET /stammdatenwebservice/v3/data/assessment/{set}/list/ and .../{set}/get/{code}
		public static bool Handle(HttpListenerContext ctx)
		{
			Match m = Regex.Match(ctx.Request.Url.AbsolutePath, "^/stammdatenwebservice/v3/data/assessment/([A-Za-z0-9_-]+)/(list/|get/([A-Za-z0-9_]+))$");
			if (!m.Success || ctx.Request.HttpMethod != "GET")
			{
				return false;
			}
			Dictionary<string, string> files = new Dictionary<string, string>();
			foreach (string set in new[] { "ws", m.Groups[1].Value })
			{
				foreach (string file in Directory.Exists(Path.Combine(DataDir, set)) ? Directory.GetFiles(Path.Combine(DataDir, set), "*.json") : new string[0])
				{
					files[Path.GetFileNameWithoutExtension(file)] = file;
				}
			}
			object response;
			if (m.Groups[3].Success)
			{
				if (!files.TryGetValue(m.Groups[3].Value, out string file))
				{
					Reply(ctx, "NOT_FOUND", $"Unknown collection {m.Groups[3].Value}", null);
					return true;
				}
				response = JsonDocument.Parse(File.ReadAllText(file)).RootElement;
			}
			else
			{
				response = new
				{
					collections = files.OrderBy(f => f.Key, StringComparer.Ordinal).Select(f =>
					{
						JsonElement metadata = JsonDocument.Parse(File.ReadAllText(f.Value)).RootElement.GetProperty("metadata");
						return new { code = f.Key, name = metadata.GetProperty("name").GetString(), lastupdate = metadata.GetProperty("lastupdate").GetString(), estimatedsize = (int)new FileInfo(f.Value).Length };
					}).ToList()
				};
			}
			Reply(ctx, "OK", "", response);
			return true;
		}

		private static void Reply(HttpListenerContext ctx, string sStatus, string sMessage, object response)
		{
			Program.Reply(ctx, 200, "application/json", JsonSerializer.Serialize(new { result = new { status = sStatus, message = sMessage }, response }));
		}
	}
}
