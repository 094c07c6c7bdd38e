// SQL Server stand-in: TDS 7.4 data types, message reading and token writing
using System.Numerics;
using System.Text;

namespace SqlServer
{
	// TYPE_INFO of a column, parameter or TVP column
	class TypeInfo
	{
		public byte Type;
		public int Len;
		public byte Prec, Scale;
		public byte[] Collation;
		public string TvpSchema, TvpName;
		public List<TypeInfo> TvpCols;

		public bool IsPlp => Type == 0xF1 || (Len == 0xFFFF && (Type == 0xE7 || Type == 0xA5 || Type == 0xA7 || Type == 0xEF || Type == 0xAD || Type == 0xAF));

		public static readonly byte[] DefaultCollation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };

		public static TypeInfo Int(int len) => new TypeInfo { Type = 0x26, Len = len };
		public static TypeInfo NVarChar(int chars) => new TypeInfo { Type = 0xE7, Len = chars > 0 && chars <= 4000 ? chars * 2 : 0xFFFF, Collation = DefaultCollation };
	}

	class TdsReader
	{
		readonly byte[] b;
		public int Pos;

		public TdsReader(byte[] data, int pos = 0)
		{
			b = data;
			Pos = pos;
		}

		public bool End => Pos >= b.Length;
		public byte U8() => b[Pos++];
		public ushort U16() { var v = BitConverter.ToUInt16(b, Pos); Pos += 2; return v; }
		public int I32() { var v = BitConverter.ToInt32(b, Pos); Pos += 4; return v; }
		public long I64() { var v = BitConverter.ToInt64(b, Pos); Pos += 8; return v; }
		public byte[] Bytes(int n) { var v = new byte[n]; Buffer.BlockCopy(b, Pos, v, 0, n); Pos += n; return v; }
		public string UStr(int chars) { var s = Encoding.Unicode.GetString(b, Pos, chars * 2); Pos += chars * 2; return s; }
		public string BVarChar() => UStr(U8());

		public TypeInfo ReadType()
		{
			var t = new TypeInfo { Type = U8() };
			switch (t.Type)
			{
				case 0x24: case 0x26: case 0x68: case 0x6D: case 0x6E: case 0x6F:
					t.Len = U8();
					break;
				case 0x6A: case 0x6C:
					t.Len = U8();
					t.Prec = U8();
					t.Scale = U8();
					break;
				case 0x29: case 0x2A: case 0x2B:
					t.Scale = U8();
					break;
				case 0xA5: case 0xAD:
					t.Len = U16();
					break;
				case 0xA7: case 0xAF: case 0xE7: case 0xEF:
					t.Len = U16();
					t.Collation = Bytes(5);
					break;
				case 0x28:
					break;
				case 0xF1:
					if (U8() != 0)
					{
						BVarChar();
						BVarChar();
						UStr(U16());
					}
					break;
				case 0xF3:
					BVarChar();
					t.TvpSchema = BVarChar();
					t.TvpName = BVarChar();
					break;
				default:
					t.Len = FixedLen(t.Type);
					break;
			}
			return t;
		}

		static int FixedLen(byte type)
		{
			switch (type)
			{
				case 0x30: case 0x32: return 1;
				case 0x34: return 2;
				case 0x38: case 0x3A: case 0x3B: case 0x7A: return 4;
				case 0x3C: case 0x3D: case 0x3E: case 0x7F: return 8;
				case 0x1F: return 0;
			}
			throw new NotSupportedException($"TDS type 0x{type:X2}");
		}

		byte[] ReadPlp()
		{
			if ((ulong)I64() == ulong.MaxValue)
			{
				return null;
			}
			var ms = new MemoryStream();
			for (int n; (n = I32()) != 0;)
			{
				ms.Write(b, Pos, n);
				Pos += n;
			}
			return ms.ToArray();
		}

		// a value as .NET object (DBNull for NULL); a TVP gives List<object[]>
		public object ReadValue(TypeInfo t)
		{
			if (t.Type == 0xF3)
			{
				return ReadTvp(t);
			}
			byte[] raw;
			if (t.IsPlp)
			{
				raw = ReadPlp();
			}
			else
			{
				int len;
				switch (t.Type)
				{
					case 0xA5: case 0xAD: case 0xA7: case 0xAF: case 0xE7: case 0xEF:
						len = U16();
						len = len == 0xFFFF ? -1 : len;
						break;
					case 0x24: case 0x26: case 0x68: case 0x6D: case 0x6E: case 0x6F: case 0x6A: case 0x6C: case 0x28: case 0x29: case 0x2A: case 0x2B:
						len = U8();
						len = len == 0 ? -1 : len;
						break;
					default:
						len = t.Len;
						break;
				}
				raw = len < 0 ? null : Bytes(len);
			}
			return raw == null ? DBNull.Value : Decode(t, raw);
		}

		static object Decode(TypeInfo t, byte[] v)
		{
			switch (t.Type)
			{
				case 0x30: case 0x34: case 0x38: case 0x7F: case 0x26:
					return v.Length == 1 ? (short)v[0] : v.Length == 2 ? BitConverter.ToInt16(v) : v.Length == 4 ? BitConverter.ToInt32(v) : (object)BitConverter.ToInt64(v);
				case 0x32: case 0x68:
					return v[0] != 0;
				case 0x3B: case 0x3E: case 0x6D:
					return v.Length == 4 ? BitConverter.ToSingle(v) : (object)BitConverter.ToDouble(v);
				case 0x3C: case 0x7A: case 0x6E:
					return (v.Length == 4 ? BitConverter.ToInt32(v) : ((long)BitConverter.ToInt32(v) << 32) | BitConverter.ToUInt32(v, 4)) / 10000m;
				case 0x6A: case 0x6C:
					var mant = new BigInteger(v.AsSpan(1), true);
					var d = (decimal)mant / (decimal)BigInteger.Pow(10, t.Scale);
					return v[0] == 1 ? d : -d;
				case 0x3A: case 0x3D: case 0x6F:
					return v.Length == 4
						? new DateTime(1900, 1, 1).AddDays(BitConverter.ToUInt16(v)).AddMinutes(BitConverter.ToUInt16(v, 2))
						: new DateTime(1900, 1, 1).AddDays(BitConverter.ToInt32(v)).AddTicks((long)Math.Round(BitConverter.ToUInt32(v, 4) * 10000000.0 / 300));
				case 0x28:
					return DateOnly.FromDayNumber(v[0] | v[1] << 8 | v[2] << 16);
				case 0x29: case 0x2A: case 0x2B:
					int tl = t.Scale <= 2 ? 3 : t.Scale <= 4 ? 4 : 5;
					long units = 0;
					for (int i = tl - 1; i >= 0; i--)
					{
						units = units << 8 | v[i];
					}
					var time = new TimeSpan(units * (long)Math.Pow(10, 7 - t.Scale));
					if (t.Type == 0x29)
					{
						return time;
					}
					var dt = new DateTime((long)(v[tl] | v[tl + 1] << 8 | v[tl + 2] << 16) * TimeSpan.TicksPerDay) + time;
					return t.Type == 0x2A ? dt : DateTime.SpecifyKind(dt, DateTimeKind.Utc);
				case 0x24:
					return new Guid(v);
				case 0xE7: case 0xEF:
					return Encoding.Unicode.GetString(v);
				// These bytes are always decoded as Latin-1, whatever collation was read with the
				// type, whereas SQL Server decodes non-Unicode character data by the code page of
				// its collation.
				case 0xA7: case 0xAF:
					return Encoding.Latin1.GetString(v);
				case 0xF1:
					return Encoding.Unicode.GetString(v);
			}
			return v;
		}

		List<object[]> ReadTvp(TypeInfo t)
		{
			int n = U16();
			if (n == 0xFFFF)
			{
				return null;
			}
			t.TvpCols = new List<TypeInfo>();
			for (int i = 0; i < n; i++)
			{
				I32();
				U16();
				t.TvpCols.Add(ReadType());
				BVarChar();
			}
			for (byte tok; (tok = U8()) != 0;)
			{
				int k = U16();
				Pos += tok == 0x10 ? k * 3 : k * 2;
			}
			var rows = new List<object[]>();
			while (U8() == 0x01)
			{
				var row = new object[n];
				for (int i = 0; i < n; i++)
				{
					row[i] = ReadValue(t.TvpCols[i]);
				}
				rows.Add(row);
			}
			return rows;
		}
	}

	class TdsWriter
	{
		public readonly MemoryStream Buf = new MemoryStream();

		public void U8(int v) => Buf.WriteByte((byte)v);
		public void U16(int v) => Buf.Write(BitConverter.GetBytes((ushort)v));
		public void I32(int v) => Buf.Write(BitConverter.GetBytes(v));
		public void I64(long v) => Buf.Write(BitConverter.GetBytes(v));
		public void Bytes(byte[] v) => Buf.Write(v);
		public void UStr(string s) => Buf.Write(Encoding.Unicode.GetBytes(s));
		public void BVarChar(string s) { s ??= ""; if (s.Length > 255) s = s.Substring(0, 255); U8(s.Length); UStr(s); }
		public void USVarChar(string s) { U16(s.Length); UStr(s); }

		public void Done(int token, int status, int curCmd, long count)
		{
			U8(token);
			U16(status);
			U16(curCmd);
			I64(count);
		}

		public void Message(bool error, int number, int cls, string text)
		{
			var w = new TdsWriter();
			w.I32(number);
			// The state byte is always 1, the procedure name is always empty and the line number
			// is always 1 in this stub, whereas SQL Server sends each message's own state and the
			// line of the batch or procedure that raised it.
			w.U8(1);
			w.U8(cls);
			w.USVarChar(text.Length > 4000 ? text.Substring(0, 4000) : text);
			w.BVarChar("SQLSTANDIN");
			w.BVarChar("");
			w.I32(1);
			U8(error ? 0xAA : 0xAB);
			U16((int)w.Buf.Length);
			Bytes(w.Buf.ToArray());
		}

		public void EnvChange(int type, byte[] newVal, byte[] oldVal)
		{
			U8(0xE3);
			U16(3 + newVal.Length + oldVal.Length);
			U8(type);
			U8(newVal.Length);
			Bytes(newVal);
			U8(oldVal.Length);
			Bytes(oldVal);
		}

		public void EnvChange(int type, string newVal, string oldVal)
		{
			U8(0xE3);
			U16(3 + 2 * (newVal.Length + oldVal.Length));
			U8(type);
			BVarChar(newVal);
			BVarChar(oldVal);
		}

		public void Type(TypeInfo t)
		{
			U8(t.Type);
			switch (t.Type)
			{
				case 0x24: case 0x26: case 0x68: case 0x6D: case 0x6E: case 0x6F:
					U8(t.Len);
					break;
				case 0x6A: case 0x6C:
					U8(t.Len);
					U8(t.Prec);
					U8(t.Scale);
					break;
				case 0x29: case 0x2A: case 0x2B:
					U8(t.Scale);
					break;
				case 0xA5: case 0xAD:
					U16(t.Len);
					break;
				case 0xA7: case 0xAF: case 0xE7: case 0xEF:
					U16(t.Len);
					Bytes(t.Collation ?? TypeInfo.DefaultCollation);
					break;
			}
		}

		public void ColMetaData(IList<(TypeInfo type, string name, int flags)> cols)
		{
			U8(0x81);
			U16(cols.Count);
			foreach (var c in cols)
			{
				I32(0);
				U16(c.flags);
				Type(c.type);
				BVarChar(c.name);
			}
		}

		void Sized(TypeInfo t, byte[] v)
		{
			if (t.IsPlp)
			{
				I64(v.Length);
				if (v.Length > 0)
				{
					I32(v.Length);
					Bytes(v);
				}
				I32(0);
			}
			else if (t.Type == 0xE7 || t.Type == 0xEF || t.Type == 0xA5 || t.Type == 0xAD || t.Type == 0xA7 || t.Type == 0xAF)
			{
				U16(v.Length);
				Bytes(v);
			}
			else
			{
				U8(v.Length);
				Bytes(v);
			}
		}

		// a value in the given type; the value is converted to it
		public void Value(TypeInfo t, object v)
		{
			if (v == null || v is DBNull)
			{
				if (t.IsPlp)
				{
					I64(-1);
				}
				else if (t.Type == 0xE7 || t.Type == 0xEF || t.Type == 0xA5 || t.Type == 0xAD || t.Type == 0xA7 || t.Type == 0xAF)
				{
					U16(0xFFFF);
				}
				else
				{
					U8(0);
				}
				return;
			}
			var ci = System.Globalization.CultureInfo.InvariantCulture;
			switch (t.Type)
			{
				case 0x26:
					long l = Convert.ToInt64(v is bool bo ? (bo ? 1 : 0) : v, ci);
					var ib = BitConverter.GetBytes(l);
					Sized(t, ib[..t.Len]);
					break;
				case 0x68:
					Sized(t, new[] { (byte)(Convert.ToBoolean(v, ci) ? 1 : 0) });
					break;
				case 0x6D:
					Sized(t, t.Len == 4 ? BitConverter.GetBytes(Convert.ToSingle(v, ci)) : BitConverter.GetBytes(Convert.ToDouble(v, ci)));
					break;
				case 0x6A: case 0x6C:
					var d = decimal.Round(Convert.ToDecimal(v, ci), Math.Min((int)t.Scale, 28), MidpointRounding.AwayFromZero);
					var bits = decimal.GetBits(d);
					var mant = (new BigInteger((uint)bits[2]) << 64) | (new BigInteger((uint)bits[1]) << 32) | (uint)bits[0];
					mant *= BigInteger.Pow(10, t.Scale - ((bits[3] >> 16) & 0xFF));
					var mb = new byte[17];
					mb[0] = (byte)(d < 0 ? 0 : 1);
					mant.TryWriteBytes(mb.AsSpan(1), out _, true);
					Sized(t, mb[..t.Len]);
					break;
				case 0x6F:
					var dt = v switch
					{
						DateOnly o => o.ToDateTime(TimeOnly.MinValue),
						DateTime x => x.Kind == DateTimeKind.Utc ? x.ToLocalTime() : x,
						DateTimeOffset o => o.LocalDateTime,
						_ => Convert.ToDateTime(v, ci)
					};
					int days = (int)Math.Floor((dt - new DateTime(1900, 1, 1)).TotalDays);
					long ticks = (long)Math.Round(dt.TimeOfDay.Ticks * 300.0 / TimeSpan.TicksPerSecond);
					if (ticks >= 25920000)
					{
						days++;
						ticks = 0;
					}
					var db = new byte[8];
					BitConverter.GetBytes(days).CopyTo(db, 0);
					BitConverter.GetBytes((uint)ticks).CopyTo(db, 4);
					Sized(t, db);
					break;
				case 0x28:
					int dn = v is DateOnly dOn ? dOn.DayNumber : (int)(Convert.ToDateTime(v, ci).Ticks / TimeSpan.TicksPerDay);
					Sized(t, new[] { (byte)dn, (byte)(dn >> 8), (byte)(dn >> 16) });
					break;
				case 0x29:
					long tt = v is TimeOnly to ? to.Ticks : v is TimeSpan ts ? ts.Ticks : Convert.ToDateTime(v, ci).TimeOfDay.Ticks;
					Sized(t, BitConverter.GetBytes(tt / (long)Math.Pow(10, 7 - t.Scale))[..(t.Scale <= 2 ? 3 : t.Scale <= 4 ? 4 : 5)]);
					break;
				case 0x2A:
					var d2 = v is DateOnly d2o ? d2o.ToDateTime(TimeOnly.MinValue) : Convert.ToDateTime(v, ci);
					int tl = t.Scale <= 2 ? 3 : t.Scale <= 4 ? 4 : 5;
					int dd = (int)(d2.Ticks / TimeSpan.TicksPerDay);
					var b2 = BitConverter.GetBytes(d2.TimeOfDay.Ticks / (long)Math.Pow(10, 7 - t.Scale))[..tl].Concat(new[] { (byte)dd, (byte)(dd >> 8), (byte)(dd >> 16) }).ToArray();
					Sized(t, b2);
					break;
				case 0x24:
					Sized(t, (v is Guid g ? g : Guid.Parse(v.ToString())).ToByteArray());
					break;
				case 0xA5: case 0xAD:
					Sized(t, v as byte[] ?? Encoding.UTF8.GetBytes(Convert.ToString(v, ci)));
					break;
				// Text is always encoded as Latin-1 here, whatever collation the type carries,
				// whereas SQL Server encodes non-Unicode character data by the code page of its
				// collation.
				case 0xA7: case 0xAF:
					Sized(t, Encoding.Latin1.GetBytes(Text(v)));
					break;
				default:
					Sized(t, Encoding.Unicode.GetBytes(Text(v)));
					break;
			}
		}

		public static string Text(object v)
		{
			switch (v)
			{
				case string s: return s;
				case bool b: return b ? "1" : "0";
				case DateTime d: return d.ToString("yyyy-MM-dd HH:mm:ss.FFFFFFF", System.Globalization.CultureInfo.InvariantCulture);
				case byte[] bytes: return "0x" + Convert.ToHexString(bytes);
			}
			return Convert.ToString(v, System.Globalization.CultureInfo.InvariantCulture);
		}
	}
}
