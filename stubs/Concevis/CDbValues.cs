// Stands in for the Concevis typed column values (Concevis.Data.Common).
using System;
using System.Data;
using System.Globalization;
using System.Linq;

namespace Concevis.Data.Common
{
	/// <summary>SQL dialect a value is written for.</summary>
	public enum CDbDatabaseType
	{
		SqlServer
	}

	/// <summary>One named column value; Value is null for SQL NULL.</summary>
	public abstract class CDbValueBase
	{
		private object m_value;

		protected CDbValueBase(string name, object value)
		{
			Name = name;
			m_value = value == null || value is DBNull ? null : Convert(value);
		}

		public string Name { get; internal set; }

		internal bool Modified { get; set; }

		public virtual object Value
		{
			get { return m_value; }
			set
			{
				object v = value == null || value is DBNull ? null : Convert(value);
				if (!Equals(v, m_value) && !(v is byte[] a && m_value is byte[] b && a.SequenceEqual(b)))
				{
					m_value = v;
					Modified = true;
				}
			}
		}

		/// <summary>Converts an incoming value to this column's .NET type.</summary>
		protected virtual object Convert(object value)
		{
			return value;
		}

		internal abstract DbType DbType { get; }

		/// <summary>Value as it goes into a parameter.</summary>
		internal virtual object ParameterValue
		{
			get { return m_value ?? DBNull.Value; }
		}

		/// <summary>SQL literal of the value, NULL when null.</summary>
		public string GetSqlString(CDbDatabaseType db)
		{
			return m_value == null ? "NULL" : Literal(m_value);
		}

		protected virtual string Literal(object value)
		{
			return "'" + System.Convert.ToString(value, CultureInfo.InvariantCulture).Replace("'", "''") + "'";
		}

		/// <summary>Value object of the type that fits a .NET type (column type of a reader or property type).</summary>
		internal static CDbValueBase Create(string name, Type type, object value)
		{
			type = Nullable.GetUnderlyingType(type) ?? type;
			if (type == typeof(int) || type == typeof(short) || type == typeof(byte) || type == typeof(long))
				return new CDbValueInt32(name, value);
			if (type == typeof(DateTime))
				return new CDbValueDateTime(name, value);
			if (type == typeof(string))
				return new CDbValueString(name, value);
			if (type == typeof(double) || type == typeof(float))
				return new CDbValueDouble(name, value);
			if (type == typeof(decimal))
				return new CDbValueDecimal(name, value);
			if (type == typeof(bool))
				return new CDbValueBool(name, value);
			if (type == typeof(Guid))
				return new CDbValueGuid(name, value);
			if (type == typeof(byte[]))
				return new CDbValueBinary(name, value);
			return new CDbValueObject(name, value);
		}
	}

	public class CDbValueInt32 : CDbValueBase
	{
		public CDbValueInt32() : base(null, null) { }
		public CDbValueInt32(string name, int value) : base(name, value) { }
		public CDbValueInt32(string name, object value) : base(name, value) { }

		/// <summary>The value as int (0 when NULL).</summary>
		public new int Value
		{
			get { return base.Value == null ? 0 : (int)base.Value; }
			set { base.Value = value; }
		}

		protected override object Convert(object value) { return System.Convert.ToInt32(value, CultureInfo.InvariantCulture); }
		internal override DbType DbType { get { return DbType.Int32; } }
		protected override string Literal(object value) { return ((int)value).ToString(CultureInfo.InvariantCulture); }
	}

	public class CDbValueDateTime : CDbValueBase
	{
		/// <summary>Date stores only the day; DateTime keeps the time part.</summary>
		public enum DtFormat
		{
			Date,
			DateTime
		}

		public CDbValueDateTime() : base(null, null) { }
		public CDbValueDateTime(string name, object value) : base(name, value) { }

		public DtFormat DateTimeFormat { get; set; }

		protected override object Convert(object value) { return System.Convert.ToDateTime(value, CultureInfo.InvariantCulture); }
		internal override DbType DbType { get { return DbType.DateTime; } }

		internal override object ParameterValue
		{
			get { return base.Value == null ? DBNull.Value : (object)(DateTimeFormat == DtFormat.Date ? ((DateTime)base.Value).Date : (DateTime)base.Value); }
		}

		protected override string Literal(object value)
		{
			DateTime d = (DateTime)value;
			return "'" + (DateTimeFormat == DtFormat.Date ? d.ToString("yyyyMMdd", CultureInfo.InvariantCulture) : d.ToString("yyyy-MM-ddTHH:mm:ss.fff", CultureInfo.InvariantCulture)) + "'";
		}
	}

	public class CDbValueString : CDbValueBase
	{
		public CDbValueString() : base(null, null) { }
		public CDbValueString(string name, object value) : base(name, value) { }

		protected override object Convert(object value) { return System.Convert.ToString(value, CultureInfo.InvariantCulture); }
		internal override DbType DbType { get { return DbType.String; } }
	}

	public class CDbValueDouble : CDbValueBase
	{
		public CDbValueDouble() : base(null, null) { }
		public CDbValueDouble(string name, object value) : base(name, value) { }

		protected override object Convert(object value) { return System.Convert.ToDouble(value, CultureInfo.InvariantCulture); }
		internal override DbType DbType { get { return DbType.Double; } }
		protected override string Literal(object value) { return ((double)value).ToString("R", CultureInfo.InvariantCulture); }
	}

	public class CDbValueDecimal : CDbValueBase
	{
		public CDbValueDecimal() : base(null, null) { }
		public CDbValueDecimal(string name, object value) : base(name, value) { }

		protected override object Convert(object value) { return System.Convert.ToDecimal(value, CultureInfo.InvariantCulture); }
		internal override DbType DbType { get { return DbType.Decimal; } }
		protected override string Literal(object value) { return ((decimal)value).ToString(CultureInfo.InvariantCulture); }
	}

	public class CDbValueBool : CDbValueBase
	{
		public CDbValueBool() : base(null, null) { }
		public CDbValueBool(string name, object value) : base(name, value) { }

		protected override object Convert(object value) { return System.Convert.ToBoolean(value, CultureInfo.InvariantCulture); }
		internal override DbType DbType { get { return DbType.Boolean; } }
		protected override string Literal(object value) { return (bool)value ? "1" : "0"; }
	}

	public class CDbValueGuid : CDbValueBase
	{
		public CDbValueGuid() : base(null, null) { }
		public CDbValueGuid(string name, object value) : base(name, value) { }

		protected override object Convert(object value) { return value is Guid ? value : Guid.Parse(value.ToString()); }
		internal override DbType DbType { get { return DbType.Guid; } }
	}

	public class CDbValueBinary : CDbValueBase
	{
		public CDbValueBinary() : base(null, null) { }
		public CDbValueBinary(string name, object value) : base(name, value) { }

		protected override object Convert(object value) { return (byte[])value; }
		internal override DbType DbType { get { return DbType.Binary; } }
		protected override string Literal(object value) { return "0x" + BitConverter.ToString((byte[])value).Replace("-", ""); }
	}

	/// <summary>Untyped value for a column an entity never declared.</summary>
	public class CDbValueObject : CDbValueBase
	{
		public CDbValueObject(string name, object value) : base(name, value) { }

		internal override DbType DbType { get { return DbType.Object; } }

		protected override string Literal(object value)
		{
			return value is DateTime || value is string || value is Guid ? base.Literal(value is DateTime d ? d.ToString("yyyy-MM-ddTHH:mm:ss.fff", CultureInfo.InvariantCulture) : value)
				: value is bool b ? (b ? "1" : "0") : System.Convert.ToString(value, CultureInfo.InvariantCulture);
		}
	}
}
