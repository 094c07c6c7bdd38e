// SQL Server stand-in: token-level rewrite of the T-SQL constructs the code uses into PostgreSQL
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;

namespace SqlServer
{
	static class Translator
	{
		enum K { Space, Comment, Str, Ident, Bracket, Num, Var, Sym }

		class Tok
		{
			public K Kind;
			public string Text;
			public string Up => Kind == K.Ident ? Text.ToUpperInvariant() : null;
			public Tok(K kind, string text) { Kind = kind; Text = text; }
		}

		// @@VERSION in SQL Server's shape: product and version on line 1, edition and the OS the stand-in runs on on line 4
		static readonly string VersionText = "('SQL Server stand-in - 13.0.4001.0 on ' || version() || '\n\tstand-in of stubs/SqlServer\n\tT-SQL run on PostgreSQL\n\tStand-in Edition on "
			+ RuntimeInformation.OSDescription.Replace("'", "''") + " <" + RuntimeInformation.OSArchitecture + ">\n')";

		/// <summary>
		/// TINYINT becomes smallint, so a column declared TINYINT accepts negative values and
		/// values above 255, which SQL Server's tinyint (0 to 255) rejects.
		/// </summary>
		static readonly Dictionary<string, string> TypeWords = new Dictionary<string, string>
		{
			["DATETIME"] = "timestamp", ["DATETIME2"] = "timestamp", ["SMALLDATETIME"] = "timestamp", ["NVARCHAR"] = "varchar",
			["NCHAR"] = "char", ["NTEXT"] = "text", ["TINYINT"] = "smallint", ["UNIQUEIDENTIFIER"] = "uuid", ["VARBINARY"] = "bytea",
		};

		static readonly HashSet<string> SessionOptions = new HashSet<string>
		{
			"FMTONLY", "NO_BROWSETABLE", "NOCOUNT", "ANSI_NULLS", "ANSI_WARNINGS", "ANSI_PADDING", "QUOTED_IDENTIFIER", "ARITHABORT",
			"XACT_ABORT", "CONCAT_NULL_YIELDS_NULL", "DATEFORMAT", "LANGUAGE", "DEADLOCK_PRIORITY", "LOCK_TIMEOUT", "TEXTSIZE",
		};

		static readonly HashSet<string> StatementWords = new HashSet<string> { "UPDATE", "INSERT", "DELETE", "SELECT", "SET", "IF", "BEGIN", "END", "DECLARE", "EXEC", "ELSE" };

		static List<Tok> Tokenize(string s)
		{
			var r = new List<Tok>();
			for (int i = 0; i < s.Length;)
			{
				char c = s[i];
				int j = i + 1;
				K k;
				if (char.IsWhiteSpace(c))
				{
					while (j < s.Length && char.IsWhiteSpace(s[j])) j++;
					k = K.Space;
				}
				else if (c == '-' && j < s.Length && s[j] == '-')
				{
					while (j < s.Length && s[j] != '\n') j++;
					k = K.Comment;
				}
				else if (c == '/' && j < s.Length && s[j] == '*')
				{
					j = s.IndexOf("*/", j + 1, StringComparison.Ordinal);
					j = j < 0 ? s.Length : j + 2;
					k = K.Comment;
				}
				else if (c == '\'' || c == '"' || c == '[')
				{
					char end = c == '[' ? ']' : c;
					while (j < s.Length && (s[j] != end || (j + 1 < s.Length && s[j + 1] == end && j++ >= 0))) j++;
					j = Math.Min(j + 1, s.Length);
					k = c == '\'' ? K.Str : K.Bracket;
				}
				else if (char.IsDigit(c))
				{
					while (j < s.Length && (char.IsLetterOrDigit(s[j]) || s[j] == '.')) j++;
					k = K.Num;
				}
				else if (char.IsLetter(c) || c == '_' || c == '@' || c == '#')
				{
					while (j < s.Length && (char.IsLetterOrDigit(s[j]) || s[j] == '_' || s[j] == '@' || s[j] == '#' || s[j] == '$')) j++;
					k = c == '@' ? K.Var : K.Ident;
				}
				else
				{
					k = K.Sym;
				}
				r.Add(new Tok(k, s.Substring(i, j - i)));
				i = j;
			}
			return r;
		}

		static int Next(List<Tok> t, int i)
		{
			for (i++; i < t.Count && (t[i].Kind == K.Space || t[i].Kind == K.Comment); i++) ;
			return i;
		}

		static int Prev(List<Tok> t, int i)
		{
			for (i--; i >= 0 && (t[i].Kind == K.Space || t[i].Kind == K.Comment); i--) ;
			return i;
		}

		static bool Is(List<Tok> t, int i, string up) => i >= 0 && i < t.Count && (t[i].Up == up || (t[i].Kind == K.Sym && t[i].Text == up));

		// CONVERT(type, expr[, style]) becomes CAST(expr AS type), or for a datetime with a style dbo.convert_style(CAST(expr AS text), style)
		static void Converts(List<Tok> t)
		{
			for (int i = 0; i < t.Count; i++)
			{
				int open = Next(t, i);
				if (t[i].Up != "CONVERT" || !Is(t, open, "("))
				{
					continue;
				}
				var args = new List<List<Tok>> { new List<Tok>() };
				int depth = 0, j = open + 1;
				for (; j < t.Count; j++)
				{
					var s = t[j].Kind == K.Sym ? t[j].Text : null;
					if (s == "(") depth++;
					if (s == ")" && depth-- == 0) break;
					if (s == "," && depth == 0) args.Add(new List<Tok>());
					else args[^1].Add(t[j]);
				}
				if (args.Count < 2)
				{
					continue;
				}
				var type = string.Concat(args[0].Select(x => x.Text)).Trim();
				var rep = new List<Tok>();
				// Only a datetime, datetime2 or smalldatetime target keeps its style; with any
				// other target the style argument is dropped, so CONVERT(varchar(8), d, 112) gives
				// PostgreSQL's default text form of d, not SQL Server's styled yyyymmdd text.
				bool styled = args.Count > 2 && Regex.IsMatch(type, "^(small)?datetime2?$", RegexOptions.IgnoreCase);
				rep.Add(new Tok(K.Ident, styled ? "dbo.convert_style" : "CAST"));
				rep.Add(new Tok(K.Sym, "("));
				if (styled) rep.AddRange(new[] { new Tok(K.Ident, "CAST"), new Tok(K.Sym, "(") });
				rep.AddRange(args[1]);
				rep.AddRange(new[] { new Tok(K.Space, " "), new Tok(K.Ident, "AS"), new Tok(K.Space, " ") });
				rep.AddRange(styled ? new List<Tok> { new Tok(K.Ident, "text"), new Tok(K.Sym, ")"), new Tok(K.Sym, ",") } : args[0]);
				if (styled) rep.AddRange(args[2]);
				rep.Add(new Tok(K.Sym, ")"));
				t.RemoveRange(i, Math.Min(j, t.Count - 1) - i + 1);
				t.InsertRange(i, rep);
			}
		}

		// UPDATE .. SET col = <integer> .. WHERE col = <integer>: the literal goes as an untyped string, so that it converts to the column's type as in T-SQL (e.g. to a bit or a varchar column)
		static void SetLiterals(List<Tok> t)
		{
			int depth = 0, setDepth = -1;
			bool update = false;
			for (int i = 0; i < t.Count; i++)
			{
				var u = t[i].Up;
				if (t[i].Kind == K.Sym && t[i].Text == "(") depth++;
				if (t[i].Kind == K.Sym && t[i].Text == ")") depth--;
				if (u == "UPDATE") update = true;
				else if (u == "SET" && update) { setDepth = depth; update = false; }
				else if (u != null && depth == setDepth && (u == "FROM" || StatementWords.Contains(u))) setDepth = -1;
				int n = Next(t, i), a = Next(t, n);
				if (depth == setDepth && Is(t, i, "=") && n < t.Count && t[n].Kind == K.Num && Regex.IsMatch(t[n].Text, "^[0-9]+$") && (a >= t.Count || Is(t, a, ",") || Is(t, a, ";") || t[a].Kind == K.Ident))
				{
					t[n] = new Tok(K.Str, "'" + t[n].Text + "'");
				}
			}
		}

		// a batch with IF or DECLARE runs as a PL/pgSQL block
		static bool NeedsBlock(List<Tok> t)
		{
			for (int i = 0; i < t.Count; i++)
			{
				if (t[i].Up == "DECLARE" || (t[i].Up == "IF" && !new[] { "TABLE", "VIEW", "INDEX", "SCHEMA", "SEQUENCE", "TYPE", "FUNCTION", "TRIGGER", "EXISTS" }.Contains(Prev(t, i) >= 0 ? t[Prev(t, i)].Up : null)))
				{
					return true;
				}
			}
			return false;
		}

		// the aliases as written (AS Name, AS [Name]) by their lower-case form, which PostgreSQL gives the columns; the types of CAST and CONVERT are no aliases
		public static Dictionary<string, string> Aliases(string sql)
		{
			var t = Tokenize(sql);
			var r = new Dictionary<string, string>();
			var casts = new Stack<bool>();
			for (int i = 0; i < t.Count; i++)
			{
				int n = Next(t, i), before = Prev(t, i);
				if (Is(t, i, "("))
				{
					casts.Push(before >= 0 && (t[before].Up == "CAST" || t[before].Up == "CONVERT"));
				}
				else if (Is(t, i, ")") && casts.Count > 0)
				{
					casts.Pop();
				}
				else if (Is(t, i, "AS") && !(casts.Count > 0 && casts.Peek()) && n < t.Count && (t[n].Kind == K.Ident || (t[n].Kind == K.Bracket && t[n].Text[0] == '[')))
				{
					var name = t[n].Kind == K.Bracket ? t[n].Text[1..^1].Replace("]]", "]") : t[n].Text;
					r[name.ToLowerInvariant()] = name;
				}
			}
			return r;
		}

		// paramText: the PostgreSQL text standing for a parameter (or null when the name is no parameter); tvpTypes: TVP parameters and their table types
		public static string Translate(string sql, Func<string, bool, string> paramText, Dictionary<string, string> tvpTypes)
		{
			var t = Tokenize(sql);
			Converts(t);
			SetLiterals(t);
			bool block = NeedsBlock(t);
			var o = new List<Tok>();
			var tops = new Stack<(int depth, string n, int select, bool wrap)>();
			int depth = 0;

			void CloseTops(bool wrap)
			{
				while (tops.Count > 0 && tops.Peek().depth == depth)
				{
					var top = tops.Pop();
					wrap |= top.wrap;
					int last = Prev(o, o.Count) + 1;
					o.Insert(last, new Tok(K.Ident, $" LIMIT {top.n}" + (wrap ? ")" : "")));
					if (wrap)
					{
						o.Insert(top.select, new Tok(K.Sym, "("));
					}
				}
			}

			for (int i = 0; i < t.Count; i++)
			{
				var k = t[i];
				var u = k.Up;
				int n = Next(t, i);
				if (k.Kind == K.Sym && (k.Text == ")" || k.Text == ";"))
				{
					CloseTops(false);
					if (k.Text == ")") depth--;
				}
				else if (k.Kind == K.Sym && k.Text == "(")
				{
					depth++;
				}
				else if (u == "UNION" || u == "EXCEPT" || u == "INTERSECT")
				{
					CloseTops(true);
				}
				else if (block && depth == 0 && u != null && StatementWords.Contains(u) && u != "SELECT")
				{
					CloseTops(false);
				}
				if (u == "N" && i + 1 < t.Count && t[i + 1].Kind == K.Str)
				{
					continue;
				}
				if (k.Kind == K.Str && Is(o, Prev(o, o.Count), "AS"))
				{
					o.Add(new Tok(K.Bracket, "\"" + k.Text[1..^1].Replace("''", "'").Replace("\"", "\"\"") + "\""));
					continue;
				}
				if (k.Kind == K.Bracket && k.Text[0] == '[' && k.Text.Length > 2)
				{
					var name = k.Text[1..^1].Replace("]]", "]");
					o.Add(new Tok(K.Ident, Regex.IsMatch(name, "^[A-Za-z_][A-Za-z0-9_]*$") ? name : "\"" + name.Replace("\"", "\"\"") + "\""));
					continue;
				}
				if ((u == "DATEPART" || u == "DATEADD" || u == "DATEDIFF") && Is(t, n, "(") && t[Next(t, n)].Kind == K.Ident)
				{
					o.Add(new Tok(K.Ident, "dbo." + k.Text.ToLowerInvariant() + "('" + t[Next(t, n)].Text + "'"));
					i = Next(t, n);
					continue;
				}
				if (u == "TOP" && (Is(o, Prev(o, o.Count), "SELECT") || Is(o, Prev(o, o.Count), "DISTINCT")))
				{
					bool paren = Is(t, n, "(");
					int num = paren ? Next(t, n) : n;
					int sel = Prev(o, o.Count);
					if (o[sel].Up == "DISTINCT") sel = Prev(o, sel);
					tops.Push((depth, t[num].Text, sel, new[] { "UNION", "ALL", "EXCEPT", "INTERSECT" }.Contains(Prev(o, sel) >= 0 ? o[Prev(o, sel)].Up : null)));
					i = paren ? Next(t, num) : num;
					continue;
				}
				if (u != null && TypeWords.TryGetValue(u, out var pgType))
				{
					o.Add(new Tok(K.Ident, pgType));
					if (Is(t, n, "(") && (u == "VARBINARY" || Is(t, Next(t, n), "MAX")))
					{
						i = Next(t, Next(t, n));
					}
					continue;
				}
				if ((u == "VARCHAR" || u == "CHAR") && Is(t, n, "(") && Is(t, Next(t, n), "MAX"))
				{
					o.Add(new Tok(K.Ident, "text"));
					i = Next(t, Next(t, n));
					continue;
				}
				if (u == "BIT" && Is(o, Prev(o, o.Count), "AS"))
				{
					o.Add(new Tok(K.Ident, "boolean"));
					continue;
				}
				if (u == "DELETE" && t[n].Kind == K.Ident && t[n].Up != "FROM")
				{
					o.Add(new Tok(K.Ident, "DELETE FROM"));
					continue;
				}
				// SET NOCOUNT, SET ANSI_NULLS, SET DATEFORMAT and the other listed options, and
				// SET IDENTITY_INSERT ... ON, are removed from the batch and have no effect,
				// whereas SQL Server applies them to the session; only IDENTITY_INSERT ... OFF
				// leaves a dbo.sync_identity call in their place.
				if (u == "SET" && n < t.Count && (SessionOptions.Contains(t[n].Up ?? "") || t[n].Up == "IDENTITY_INSERT"))
				{
					int end = Next(t, n);
					var table = new StringBuilder();
					for (; end < t.Count && t[end].Up != "ON" && t[end].Up != "OFF" && t[n].Up == "IDENTITY_INSERT"; end = Next(t, end))
					{
						table.Append(t[end].Kind == K.Bracket ? t[end].Text[1..^1] : t[end].Text);
					}
					if (t[n].Up == "IDENTITY_INSERT" && Is(t, end, "OFF"))
					{
						o.Add(new Tok(K.Ident, $"SELECT dbo.sync_identity('{table.ToString().Replace("'", "''")}')"));
					}
					i = end;
					continue;
				}
				if (k.Kind == K.Var)
				{
					var lower = k.Text.ToLowerInvariant();
					if (lower == "@@version") o.Add(new Tok(K.Ident, VersionText));
					else if (lower == "@@identity") o.Add(new Tok(K.Ident, "lastval()"));
					else if (lower == "@@rowcount" && block) o.Add(new Tok(K.Ident, "_rc"));
					else if (paramText(lower, block) is string p) o.Add(new Tok(K.Ident, tvpTypes.TryGetValue(lower, out var tt) ? $"unnest(CAST({p} AS {tt}[]))" : p));
					else o.Add(new Tok(K.Ident, block ? "v_" + lower.TrimStart('@') : lower));
					continue;
				}
				o.Add(block && k.Kind == K.Comment ? new Tok(K.Space, " ") : k);
			}
			CloseTops(false);
			return block ? Block(o) : string.Concat(o.Select(x => x.Text));
		}

		// T-SQL statements, IF..BEGIN..END [ELSE BEGIN..END], DECLARE/SET and @@ROWCOUNT into a DO block
		static string Block(List<Tok> t)
		{
			var body = new StringBuilder();
			var decl = new StringBuilder("_rc bigint := 0; ");
			var blocks = new Stack<string>();
			string stmt = null;
			int depth = 0, cases = 0;
			bool cond = false, assign = false;

			void Close()
			{
				if (stmt != null)
				{
					// Only INSERT, UPDATE and DELETE refresh _rc, so @@ROWCOUNT after a SELECT or
					// a SET still holds the count of the last such statement, whereas SQL Server
					// resets @@ROWCOUNT after every statement.
					body.Append(stmt == "dml" || stmt == "insert" || stmt == "update" ? "; GET DIAGNOSTICS _rc = ROW_COUNT;" : ";");
				}
				stmt = null;
			}

			for (int i = 0; i < t.Count; i++)
			{
				var k = t[i];
				var u = k.Up;
				if (k.Kind == K.Sym)
				{
					if (k.Text == "(") depth++;
					if (k.Text == ")") depth--;
					if (k.Text == ";" && depth == 0)
					{
						Close();
						continue;
					}
					if (k.Text == "=" && assign && depth == 0)
					{
						body.Append(":=");
						assign = false;
						continue;
					}
				}
				if (u == "CASE") cases++;
				if (depth == 0 && u != null && cond && u != "BEGIN")
				{
					body.Append(k.Text);
					continue;
				}
				if (depth == 0 && u != null && (u != "END" || cases == 0))
				{
					switch (u)
					{
						case "UPDATE": case "INSERT": case "DELETE":
							Close();
							stmt = u.ToLowerInvariant();
							break;
						case "SELECT":
							if (stmt != "insert" && !new[] { "UNION", "ALL", "EXCEPT", "INTERSECT" }.Contains(t[Math.Max(Prev(t, i), 0)].Up))
							{
								Close();
								stmt = "other";
								// A SELECT in a block runs as PERFORM and its rows are discarded,
								// whereas SQL Server returns a SELECT inside an IF or DECLARE
								// batch to the client as a result set.
								body.Append("PERFORM");
								continue;
							}
							break;
						case "SET":
							if (stmt != "update")
							{
								Close();
								stmt = "other";
								assign = true;
								continue;
							}
							break;
						case "IF":
							Close();
							cond = true;
							break;
						case "BEGIN":
							int nb = Next(t, i);
							// BEGIN TRAN and BEGIN TRANSACTION are skipped in a block, so no
							// transaction is opened, unlike SQL Server, where they start one that
							// lasts until COMMIT or ROLLBACK.
							if (Is(t, nb, "TRAN") || Is(t, nb, "TRANSACTION"))
							{
								i = nb;
								continue;
							}
							Close();
							body.Append(cond ? " THEN " : " BEGIN ");
							blocks.Push(cond ? "if" : "block");
							cond = false;
							continue;
						case "END":
							Close();
							int ne = Next(t, i);
							if (blocks.Pop() == "block")
							{
								body.Append(" END");
							}
							else if (Is(t, ne, "ELSE"))
							{
								body.Append(" ELSE ");
								i = Is(t, Next(t, ne), "BEGIN") ? Next(t, ne) : ne;
								blocks.Push("if");
								continue;
							}
							else
							{
								body.Append(" END IF");
							}
							stmt = "other";
							continue;
						case "DECLARE":
							Close();
							int j = Next(t, i), dd = 0;
							bool first = true;
							for (; j < t.Count && !(dd == 0 && (Is(t, j, ";") || StatementWords.Contains(t[j].Up ?? ""))); j++)
							{
								var s = t[j].Kind == K.Sym ? t[j].Text : null;
								if (s == "(") dd++;
								if (s == ")") dd--;
								if (dd == 0 && s == "," ) { decl.Append("; "); first = true; continue; }
								if (dd == 0 && s == "=" && first) { decl.Append(":="); first = false; continue; }
								decl.Append(t[j].Text);
							}
							decl.Append("; ");
							i = j - 1;
							continue;
					}
				}
				if (u == "END" && cases > 0) cases--;
				if (stmt == null && !cond && k.Kind != K.Space && k.Kind != K.Comment)
				{
					stmt = "other";
				}
				body.Append(k.Text);
			}
			Close();
			return $"DO $tsql$ DECLARE {decl}BEGIN {body} END $tsql$";
		}
	}
}
