namespace SOSTAT.Services.PlausexCentral
{
	/// <summary>
	/// Settings of the sedex transfers: common ones, the synchronous web-service path and the
	/// asynchronous adapter folders. Times are in seconds, RetryDelay in minutes.
	/// </summary>
	public class SedexSettings
	{
		public SedexSettings()
		{
			Common = new CommonSettings();
			Sync = new SyncSettings();
			Async = new AsyncSettings();
		}

		public CommonSettings Common { get; }
		public SyncSettings Sync { get; }
		public AsyncSettings Async { get; }

		public class CommonSettings
		{
			public string SenderId { get; set; }
			public string MessageIdPrefix { get; set; }
			public string MonitoringUrl { get; set; }
			public int RetryLimit { get; set; }
			public int RetryDelay { get; set; }
		}

		public class SyncSettings
		{
			public string UrlBase { get; set; }
			public int MessageType { get; set; }
			public int ResponseTimeout { get; set; }
			public int ResponseTimeoutTest { get; set; }
		}

		public class AsyncSettings
		{
			public string Home { get; set; }
			public string Inbox { get; set; }
			public string Outbox { get; set; }
			public string Receipt { get; set; }
			public string RecipientId { get; set; }
			public int MessageType { get; set; }
			public int ResponseTimeout { get; set; }
			public int ResponseTimeoutTest { get; set; }
		}
	}
}
