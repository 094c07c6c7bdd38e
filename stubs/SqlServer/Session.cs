// SQL Server stand-in: one client connection, served by one PostgreSQL connection
using System.Data;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using Npgsql;
using NpgsqlTypes;

namespace SqlServer
{
	class Session
	{
		const int PacketSize = 4096;
		const int DoneMore = 0x01, DoneError = 0x02, DoneCount = 0x10, DoneAttn = 0x20;
		readonly TcpClient client;
		readonly NetworkStream net;
		readonly string pgConnectionString;
		NpgsqlConnection pg;
		NpgsqlTransaction tx;
		long txId;
		string bulkTable;
		TdsWriter w = new TdsWriter();

		public Session(TcpClient client, string pgConnectionString)
		{
			this.client = client;
			this.pgConnectionString = pgConnectionString;
			net = client.GetStream();
		}

		public void Run()
		{
			try
			{
				for (var msg = Read(); msg != null; msg = Read())
				{
					var (type, status, data) = msg.Value;
					if ((status & 0x08) != 0 && tx != null)
					{
						tx.Rollback();
						tx = null;
					}
					try
					{
						switch (type)
						{
							case 18: PreLogin(); break;
							case 16: Login(data); break;
							case 1: Batch(Encoding.Unicode.GetString(data, BitConverter.ToInt32(data, 0), data.Length - BitConverter.ToInt32(data, 0))); break;
							case 3: Rpc(new TdsReader(data, BitConverter.ToInt32(data, 0))); break;
							case 14: Transaction(new TdsReader(data, BitConverter.ToInt32(data, 0))); break;
							case 7: BulkLoad(new TdsReader(data)); break;
							case 6: w.Done(0xFD, DoneAttn, 0, 0); break;
							default: throw new InvalidDataException($"TDS message type {type}");
						}
					}
					catch (Exception e) when (!(e is IOException || e is SocketException || e is InvalidDataException))
					{
						w = new TdsWriter();
						w.Message(true, 50000, 16, e.Message);
						w.Done(0xFD, DoneError, 0, 0);
					}
					Send();
				}
			}
			catch (Exception e) when (e is IOException || e is SocketException || e is ObjectDisposedException || e is InvalidDataException)
			{
				Console.Error.WriteLine($"client gone: {e.Message}");
			}
			finally
			{
				pg?.Dispose();
				client.Dispose();
			}
		}

		byte[] ReadExact(int n)
		{
			var b = new byte[n];
			for (int got = 0, r; got < n; got += r)
			{
				if ((r = net.Read(b, got, n - got)) == 0)
				{
					return null;
				}
			}
			return b;
		}

		(byte type, byte status, byte[] data)? Read()
		{
			var ms = new MemoryStream();
			byte type = 0, status = 0;
			for (bool first = true; ; first = false)
			{
				var h = ReadExact(8);
				var body = h == null ? null : ReadExact((h[2] << 8 | h[3]) - 8);
				if (body == null)
				{
					return null;
				}
				if (first)
				{
					type = h[0];
					status = h[1];
				}
				ms.Write(body);
				if ((h[1] & 0x01) != 0)
				{
					return (type, status, ms.ToArray());
				}
			}
		}

		void Send()
		{
			var data = w.Buf.ToArray();
			w = new TdsWriter();
			byte id = 1;
			for (int pos = 0; pos < data.Length || pos == 0; id++)
			{
				int n = Math.Min(PacketSize - 8, data.Length - pos);
				var p = new byte[n + 8];
				p[0] = 4;
				p[1] = (byte)(pos + n >= data.Length ? 1 : 0);
				p[2] = (byte)((n + 8) >> 8);
				p[3] = (byte)(n + 8);
				p[6] = id;
				Buffer.BlockCopy(data, pos, p, 8, n);
				net.Write(p);
				pos += n;
				if (n == 0)
				{
					break;
				}
			}
		}

		void PreLogin()
		{
			// VERSION 13.0.4001, ENCRYPTION NOT_SUP, INSTOPT 0, THREADID, MARS 0
			byte[][] opts = { new byte[] { 13, 0, 0x0F, 0xA1, 0, 0 }, new byte[] { 2 }, new byte[] { 0 }, new byte[4], new byte[] { 0 } };
			int off = opts.Length * 5 + 1;
			for (int i = 0; i < opts.Length; i++)
			{
				w.U8(i);
				w.U8(off >> 8);
				w.U8(off);
				w.U8(0);
				w.U8(opts[i].Length);
				off += opts[i].Length;
			}
			w.U8(0xFF);
			foreach (var o in opts)
			{
				w.Bytes(o);
			}
		}

		void Login(byte[] login7)
		{
			// the login's database (Initial Catalog) names the PostgreSQL database
			string database = Encoding.Unicode.GetString(login7, BitConverter.ToUInt16(login7, 68), 2 * BitConverter.ToUInt16(login7, 70));
			// The login's user name and password are never read, so any login is accepted and the
			// PostgreSQL credentials come from the connection string, whereas SQL Server checks
			// them.
			var csb = new NpgsqlConnectionStringBuilder(pgConnectionString);
			if (database.Length > 0)
			{
				csb.Database = database;
			}
			pg = new NpgsqlConnection(csb.ConnectionString);
			try
			{
				pg.Open();
				Program.Setup(pg);
			}
			catch (Exception e)
			{
				w.Message(true, 18456, 14, "Login failed: " + e.Message);
				w.Done(0xFD, DoneError, 0, 0);
				return;
			}
			w.EnvChange(1, pg.Database, "master");
			w.EnvChange(7, TypeInfo.DefaultCollation, Array.Empty<byte>());
			w.EnvChange(2, "us_english", "");
			// The packet size is always reported as 4096, whatever size the client asked for in
			// its login, while SQL Server takes on the requested size.
			w.EnvChange(4, PacketSize.ToString(), PacketSize.ToString());
			var ack = new TdsWriter();
			ack.U8(1);
			ack.Bytes(new byte[] { 0x74, 0, 0, 4 });
			ack.BVarChar("Microsoft SQL Server");
			ack.Bytes(new byte[] { 13, 0, 0x0F, 0xA1 });
			w.U8(0xAD);
			w.U16((int)ack.Buf.Length);
			w.Bytes(ack.Buf.ToArray());
			w.Done(0xFD, 0, 0, 0);
		}

		void Transaction(TdsReader r)
		{
			int type = r.U16();
			var descriptor = BitConverter.GetBytes(txId);
			// Only begin (5), commit (7) and rollback (8) act here, and the flag asking to begin a
			// new transaction after a commit or rollback is not read; any other
			// transaction-manager request, such as saving a transaction, just gets a DONE, while
			// SQL Server carries it out.
			if (type == 5)
			{
				var iso = r.U8() switch
				{
					1 => IsolationLevel.ReadUncommitted,
					3 => IsolationLevel.RepeatableRead,
					4 => IsolationLevel.Serializable,
					5 => IsolationLevel.Snapshot,
					_ => IsolationLevel.ReadCommitted,
				};
				tx = pg.BeginTransaction(iso);
				w.EnvChange(8, BitConverter.GetBytes(++txId), Array.Empty<byte>());
			}
			else if (type == 7 || type == 8)
			{
				if (tx != null)
				{
					if (type == 7) tx.Commit();
					else tx.Rollback();
					tx = null;
				}
				w.EnvChange(type == 7 ? 9 : 10, Array.Empty<byte>(), descriptor);
			}
			w.Done(0xFD, 0, 0, 0);
		}

		// runs one request's SQL: in a client transaction under a savepoint; errors become ERROR tokens
		bool Exec(string sql, List<NpgsqlParameter> ps, Action<NpgsqlDataReader> onResult, out long affected)
		{
			affected = -1;
			if (tx != null) tx.Save("tsql");
			using var cmd = new NpgsqlCommand(sql, pg, tx) { CommandTimeout = 0 };
			cmd.Parameters.AddRange(ps.ToArray());
			using var watch = new Timer(_ => Watch(cmd), null, 200, 200);
			try
			{
				using (var rd = cmd.ExecuteReader())
				{
					do
					{
						if (rd.FieldCount > 0 && !(rd.FieldCount == 1 && rd.GetDataTypeName(0) == "void"))
						{
							onResult(rd);
						}
					}
					while (rd.NextResult());
					affected = rd.RecordsAffected;
				}
				if (tx != null) tx.Release("tsql");
				return true;
			}
			catch (Exception e) when (e is NpgsqlException || e is OperationCanceledException || e is InvalidCastException || e is OverflowException || e is FormatException || e is ArgumentException)
			{
				if (tx != null && pg.State == ConnectionState.Open) tx.Rollback("tsql");
				Console.Error.WriteLine($"{e.Message}\n  in: {(sql.Length > 2000 ? sql.Substring(0, 2000) : sql)}");
				// Only these four PostgreSQL states map to SQL Server error numbers (unique
				// violation 2627, foreign key 547, not null 515, cancel 3980); every other error
				// reports 50000, where SQL Server would give the number of the actual fault.
				int number = (e as PostgresException)?.SqlState switch { "23505" => 2627, "23503" => 547, "23502" => 515, "57014" => 3980, _ => 50000 };
				w.Message(true, number, 16, (e as PostgresException)?.MessageText ?? e.Message);
				return false;
			}
		}

		// a client that disappears or sends an attention cancels the running query
		void Watch(NpgsqlCommand cmd)
		{
			try
			{
				if (client.Client.Poll(0, SelectMode.SelectRead))
				{
					cmd.Cancel();
				}
			}
			catch (Exception)
			{
			}
		}

		// the TDS type of a result column; GetDataTypeName gives facets, e.g. numeric(18, 2)
		static TypeInfo PgType(NpgsqlDataReader rd, int i, List<object[]> rows)
		{
			var name = rd.GetDataTypeName(i);
			var m = Regex.Match(name, @"\((\d+)(?:,\s*(\d+))?\)");
			switch (Regex.Replace(name, @"\(.*", ""))
			{
				case "integer": return TypeInfo.Int(4);
				case "bigint": return TypeInfo.Int(8);
				case "smallint": return TypeInfo.Int(2);
				case "boolean": return new TypeInfo { Type = 0x68, Len = 1 };
				case "real": return new TypeInfo { Type = 0x6D, Len = 4 };
				case "double precision": return new TypeInfo { Type = 0x6D, Len = 8 };
				case "numeric":
				case "money":
					int scale = m.Success ? int.Parse(m.Groups[2].Value == "" ? "0" : m.Groups[2].Value)
						: rows.Select(r => r[i] is decimal d ? (decimal.GetBits(d)[3] >> 16) & 0xFF : 0).DefaultIfEmpty(0).Max();
					return new TypeInfo { Type = 0x6C, Len = 17, Prec = (byte)(m.Success ? int.Parse(m.Groups[1].Value) : 38), Scale = (byte)Math.Min(scale, 28) };
				case "timestamp without time zone":
				case "timestamp with time zone": return new TypeInfo { Type = 0x6F, Len = 8 };
				case "date": return new TypeInfo { Type = 0x28 };
				case "time without time zone": return new TypeInfo { Type = 0x29, Scale = 7 };
				case "uuid": return new TypeInfo { Type = 0x24, Len = 16 };
				case "bytea": return new TypeInfo { Type = 0xA5, Len = 0xFFFF };
			}
			return TypeInfo.NVarChar(m.Success ? int.Parse(m.Groups[1].Value) : 0);
		}

		static List<object[]> ReadRows(NpgsqlDataReader rd)
		{
			var rows = new List<object[]>();
			while (rd.Read())
			{
				var row = new object[rd.FieldCount];
				for (int i = 0; i < row.Length; i++)
				{
					row[i] = rd.IsDBNull(i) ? DBNull.Value : rd.GetValue(i);
				}
				rows.Add(row);
			}
			return rows;
		}

		// one result set: COLMETADATA, ROWs, DONE(INPROC) with the row count; aliases: the request's aliases as written, as PostgreSQL gives them in lower case
		void Result(NpgsqlDataReader rd, int doneToken, int[] flags = null, Dictionary<string, string> aliases = null)
		{
			var rows = ReadRows(rd);
			var cols = Enumerable.Range(0, rd.FieldCount).Select(i => (PgType(rd, i, rows), rd.GetName(i) == "?column?" ? "" : aliases != null && aliases.TryGetValue(rd.GetName(i), out var a) ? a : rd.GetName(i), flags?[i] ?? 0x09)).ToList();
			// the client reads a NOT NULL column of a nullable type as its fixed-length type (only the bulk copy's empty result has such columns)
			foreach (var c in cols.Where(c => (c.Item3 & 1) == 0))
			{
				var fixedType = c.Item1.Type switch { 0x26 => c.Item1.Len switch { 1 => 0x30, 2 => 0x34, 4 => 0x38, _ => 0x7F }, 0x68 => 0x32, 0x6D => c.Item1.Len == 4 ? 0x3B : 0x3E, 0x6F => 0x3D, _ => c.Item1.Type };
				c.Item1.Type = (byte)fixedType;
			}
			w.ColMetaData(cols);
			foreach (var row in rows)
			{
				w.U8(0xD1);
				for (int i = 0; i < row.Length; i++)
				{
					w.Value(cols[i].Item1, row[i]);
				}
			}
			w.Done(doneToken, DoneMore | DoneCount, 0xC1, rows.Count);
		}

		void Batch(string sql)
		{
			var fmt = Regex.Match(sql, @"SET FMTONLY ON select \* from (.+?) SET FMTONLY OFF", RegexOptions.IgnoreCase | RegexOptions.Singleline);
			// Only the table name is taken from INSERT BULK; its column list and WITH options such
			// as CHECK_CONSTRAINTS or KEEP_NULLS are not read, while SQL Server applies them.
			var bulk = Regex.Match(sql, @"^\s*insert bulk (.+?)\s*\(", RegexOptions.IgnoreCase | RegexOptions.Singleline);
			if (fmt.Success)
			{
				BulkMetadata(Translator.Translate(fmt.Groups[1].Value.Trim(), (_, _) => null, new Dictionary<string, string>()));
			}
			else if (bulk.Success)
			{
				bulkTable = Translator.Translate(bulk.Groups[1].Value, (_, _) => null, new Dictionary<string, string>());
				w.Done(0xFD, 0, 0, 0);
			}
			else
			{
				var aliases = Translator.Aliases(sql);
				bool ok = Exec(Translator.Translate(sql, (_, _) => null, new Dictionary<string, string>()), new List<NpgsqlParameter>(), rd => Result(rd, 0xFD, aliases: aliases), out long n);
				w.Done(0xFD, ok ? (n >= 0 ? DoneCount : 0) : DoneError, 0xC3, Math.Max(n, 0));
			}
		}

		// SqlBulkCopy's first batch: @@trancount, the table's columns, their collations
		void BulkMetadata(string table)
		{
			w.ColMetaData(new List<(TypeInfo, string, int)> { (TypeInfo.Int(4), "", 1) });
			w.U8(0xD1);
			w.Value(TypeInfo.Int(4), tx != null ? 1 : 0);
			w.Done(0xFD, DoneMore | DoneCount, 0xC1, 1);
			var info = new List<object[]>();
			var ps = new List<NpgsqlParameter> { new NpgsqlParameter("t", table) };
			bool ok = Exec("select a.attname::text, (case when a.attnotnull then 0 else 1 end) | (case when a.attidentity <> '' then 16 else 8 end) from pg_attribute a"
				+ " where a.attrelid = @t::regclass and a.attnum > 0 and not a.attisdropped order by a.attnum", ps, rd => info = ReadRows(rd), out _)
				&& Exec($"select * from {table} limit 0", new List<NpgsqlParameter>(), rd => Result(rd, 0xFD, info.Select(r => (int)r[1]).ToArray()), out _);
			if (!ok)
			{
				w.Done(0xFD, DoneError, 0, 0);
				return;
			}
			var nv = TypeInfo.NVarChar(128);
			var bin = new TypeInfo { Type = 0xAD, Len = 5 };
			w.ColMetaData(new List<(TypeInfo, string, int)> { (TypeInfo.Int(4), "colid", 1), (nv, "name", 1), (bin, "tds_collation", 1), (nv, "collation_name", 1) });
			for (int i = 0; i < info.Count; i++)
			{
				w.U8(0xD1);
				w.Value(TypeInfo.Int(4), i + 1);
				w.Value(nv, info[i][0]);
				w.Value(bin, TypeInfo.DefaultCollation);
				// Every column, including non-character ones, is given this collation name,
				// whereas SQL Server reports NULL as the collation of a non-character column.
				w.Value(nv, "SQL_Latin1_General_CP1_CI_AS");
			}
			w.Done(0xFD, DoneCount, 0xC1, info.Count);
		}

		// the BulkLoad message: COLMETADATA, ROWs, DONE; copied in with COPY, then the identity sequence follows the rows
		void BulkLoad(TdsReader r)
		{
			r.U8();
			int n = r.U16();
			var types = new List<TypeInfo>();
			var names = new List<string>();
			for (int i = 0; i < n; i++)
			{
				r.I32();
				r.U16();
				types.Add(r.ReadType());
				names.Add(r.BVarChar());
			}
			var sb = new StringBuilder();
			long count = 0;
			while (r.U8() == 0xD1)
			{
				for (int i = 0; i < n; i++)
				{
					var v = r.ReadValue(types[i]);
					sb.Append(i > 0 ? "\t" : "").Append(v is DBNull ? "\\N" : CopyText(v));
				}
				sb.Append('\n');
				count++;
			}
			if (tx != null) tx.Save("tsql");
			try
			{
				using (var copy = pg.BeginTextImport($"COPY {bulkTable} ({string.Join(", ", names.Select(x => "\"" + x + "\""))}) FROM STDIN"))
				{
					copy.Write(sb.ToString());
				}
				new NpgsqlCommand("select dbo.sync_identity(@t)", pg, tx) { Parameters = { new NpgsqlParameter("t", bulkTable) } }.ExecuteNonQuery();
				if (tx != null) tx.Release("tsql");
				w.Done(0xFD, DoneCount, 0, count);
			}
			catch (NpgsqlException e)
			{
				if (tx != null) tx.Rollback("tsql");
				// Every failed COPY reports error 4815, while SQL Server reports the number of the
				// particular failure, such as a key violation.
				w.Message(true, 4815, 16, (e as PostgresException)?.MessageText ?? e.Message);
				w.Done(0xFD, DoneError, 0, 0);
			}
		}

		// a value in PostgreSQL's text input form
		static string PgText(object v)
		{
			switch (v)
			{
				case bool b: return b ? "t" : "f";
				case byte[] bytes: return "\\x" + Convert.ToHexString(bytes);
				case DateOnly d: return d.ToString("yyyy-MM-dd");
			}
			return TdsWriter.Text(v);
		}

		static string CopyText(object v) => PgText(v).Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r");

		static NpgsqlParameter PgParam(string name, TypeInfo t, object v)
		{
			var p = new NpgsqlParameter { ParameterName = name, Value = v ?? DBNull.Value };
			p.NpgsqlDbType = t.Type switch
			{
				0x30 or 0x34 => NpgsqlDbType.Smallint,
				0x38 => NpgsqlDbType.Integer,
				0x7F => NpgsqlDbType.Bigint,
				0x26 => t.Len <= 2 ? NpgsqlDbType.Smallint : t.Len == 4 ? NpgsqlDbType.Integer : NpgsqlDbType.Bigint,
				0x32 or 0x68 => NpgsqlDbType.Boolean,
				0x3B => NpgsqlDbType.Real,
				0x3E => NpgsqlDbType.Double,
				0x6D => t.Len == 4 ? NpgsqlDbType.Real : NpgsqlDbType.Double,
				0x3C or 0x7A or 0x6E or 0x6A or 0x6C => NpgsqlDbType.Numeric,
				0x3A or 0x3D or 0x6F or 0x2A => NpgsqlDbType.Timestamp,
				0x28 => NpgsqlDbType.Date,
				0x29 => NpgsqlDbType.Time,
				0x2B => NpgsqlDbType.TimestampTz,
				0x24 => NpgsqlDbType.Uuid,
				0xA5 or 0xAD => NpgsqlDbType.Bytea,
				_ => NpgsqlDbType.Unknown,
			};
			if (t.Type == 0xF3)
			{
				p.Value = v is List<object[]> rows ? TvpLiteral(rows) : DBNull.Value;
			}
			return p;
		}

		// a TVP's rows as a PostgreSQL array-of-composite literal
		static string TvpLiteral(List<object[]> rows)
		{
			string Quote(string s) => "\"" + s.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"";
			return "{" + string.Join(",", rows.Select(r => Quote("(" + string.Join(",", r.Select(v => v is DBNull ? "" : Quote(PgText(v)))) + ")"))) + "}";
		}

		static string Literal(NpgsqlParameter p)
		{
			var v = p.Value;
			if (v is DBNull) return "NULL";
			var text = "'" + PgText(v).Replace("'", "''") + "'";
			return p.NpgsqlDbType switch
			{
				NpgsqlDbType.Boolean => (bool)v ? "true" : "false",
				NpgsqlDbType.Unknown => text,
				NpgsqlDbType.Smallint or NpgsqlDbType.Integer or NpgsqlDbType.Bigint or NpgsqlDbType.Numeric or NpgsqlDbType.Real or NpgsqlDbType.Double => TdsWriter.Text(v),
				_ => $"CAST({text} AS {p.DataTypeName})",
			};
		}

		void Rpc(TdsReader r)
		{
			while (!r.End)
			{
				int nameLen = r.U16();
				string proc = nameLen == 0xFFFF ? "#" + r.U16() : r.UStr(nameLen);
				r.U16();
				var ps = new List<(string name, byte status, TypeInfo type, object value)>();
				while (!r.End && r.U8() is var len && len != 0xFF && len != 0x80)
				{
					r.Pos--;
					var name = r.BVarChar();
					var status = r.U8();
					var type = r.ReadType();
					ps.Add((name, status, type, r.ReadValue(type)));
				}
				// Of the numbered system procedures only sp_executesql (10) is run as SQL; any
				// other ID reaches Procedure as a function name such as #13, while SQL Server runs
				// those procedures itself.
				if (proc == "#10" || proc.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase))
				{
					ExecuteSql(ps);
				}
				else
				{
					Procedure(proc, ps);
				}
			}
			// the last DONEPROC of the request is final
			var buf = w.Buf.GetBuffer();
			buf[w.Buf.Length - 12] &= unchecked((byte)~DoneMore);
		}

		void ExecuteSql(List<(string name, byte status, TypeInfo type, object value)> ps)
		{
			var pgPs = new List<NpgsqlParameter>();
			var tvps = new Dictionary<string, string>();
			foreach (var p in ps.Skip(2))
			{
				var name = p.name.ToLowerInvariant();
				pgPs.Add(PgParam(name.TrimStart('@'), p.type, p.value));
				if (p.type.Type == 0xF3)
				{
					tvps[name] = $"{p.type.TvpSchema}.{p.type.TvpName}".TrimStart('.');
				}
			}
			string ParamText(string name, bool block)
			{
				var p = pgPs.FirstOrDefault(x => "@" + x.ParameterName == name);
				return p == null ? null : block ? Literal(p) : name;
			}
			var text = ps.Count > 0 ? ps[0].value as string ?? "" : "";
			var aliases = Translator.Aliases(text);
			var sql = Translator.Translate(text, ParamText, tvps);
			if (sql.StartsWith("DO ", StringComparison.Ordinal))
			{
				pgPs.Clear();
			}
			bool ok = Exec(sql, pgPs, rd => Result(rd, 0xFF, aliases: aliases), out long n);
			w.Done(0xFF, ok ? (n >= 0 ? DoneCount : 0) : DoneError, 0xC3, Math.Max(n, 0));
			w.U8(0x79);
			w.I32(0);
			w.Done(0xFE, DoneMore | (ok ? 0 : DoneError), 0xE0, 0);
		}

		// a stored procedure is a function of the same name: select * from name(p => @p, ...)
		void Procedure(string proc, List<(string name, byte status, TypeInfo type, object value)> ps)
		{
			var name = string.Join(".", proc.Split('.').Select(x => x.Trim('[', ']').ToLowerInvariant()).Where(x => x != ""));
			var pgPs = new List<NpgsqlParameter>();
			var args = new List<string>();
			foreach (var p in ps.Where(x => (x.status & 0x01) == 0))
			{
				var pn = p.name.TrimStart('@').ToLowerInvariant();
				pgPs.Add(PgParam(pn, p.type, p.value));
				args.Add(p.type.Type == 0xF3 ? $"{pn} => CAST(@{pn} AS {p.type.TvpSchema}.{p.type.TvpName}[])".Replace(" .", " ") : $"{pn} => @{pn}");
			}
			bool hasOut = ps.Any(x => (x.status & 0x01) != 0);
			List<object[]> first = null;
			string[] colNames = null;
			int returnStatus = 0;
			bool ok = Exec($"select * from {name}({string.Join(", ", args)})", pgPs, rd =>
			{
				var cols = Enumerable.Range(0, rd.FieldCount).Select(rd.GetName).ToArray();
				if (first == null && (hasOut || cols.Contains("return_value")))
				{
					first = ReadRows(rd);
					colNames = cols;
				}
				else
				{
					Result(rd, 0xFF);
				}
			}, out long n);
			object Col(string c) => first != null && first.Count > 0 && Array.IndexOf(colNames, c) is int i && i >= 0 ? first[0][i] : DBNull.Value;
			if (Col("return_value") is not DBNull)
			{
				returnStatus = Convert.ToInt32(Col("return_value"));
			}
			w.Done(0xFF, ok ? (n >= 0 ? DoneCount : 0) : DoneError, 0xC3, Math.Max(n, 0));
			w.U8(0x79);
			w.I32(returnStatus);
			for (int i = 0; i < ps.Count; i++)
			{
				if ((ps[i].status & 0x01) != 0)
				{
					w.U8(0xAC);
					w.U16(i);
					w.BVarChar(ps[i].name);
					w.U8(1);
					w.I32(0);
					w.U16(0);
					w.Type(ps[i].type);
					w.Value(ps[i].type, Col(ps[i].name.TrimStart('@').ToLowerInvariant()));
				}
			}
			w.Done(0xFE, DoneMore | (ok ? 0 : DoneError), 0xE0, 0);
		}
	}
}
