/*
 * Converts loosely typed values, such as database fields that may be null or DBNull, into strings,
 * numbers, dates or booleans, and returns a caller-given default when the value is missing.
 * AppDefaults forwards plain calls to the extension methods, so both forms behave alike.
 */
using System;

namespace MyApp
{
	public static class AppExtensions
	{
		/// <summary>
		/// Present values are trimmed, but the default is returned as given, so DefaultString(null,
		/// " x ") yields " x ".
		/// </summary>
		public static string DefaultString(this object value, string defaultValue = "")
		{
			if (value == null || value == Convert.DBNull)
			{
				return defaultValue;
			}

			return value.ToString().Trim();
		}

		/// <summary>
		/// Convert.ToDecimal(null) gives 0, so a missing value with no default yields 0m; a
		/// non-numeric string throws FormatException.
		/// </summary>
		public static decimal DefaultDecimal(this object value, object defaultValue = null)
		{
			if (value == null || value == Convert.DBNull)
			{
				return Convert.ToDecimal(defaultValue);
			}

			return Convert.ToDecimal(value);
		}

		public static double DefaultDouble(this object value, object defaultValue = null)
		{
			if (value == null || value == Convert.DBNull)
			{
				return Convert.ToDouble(defaultValue);
			}

			return Convert.ToDouble(value);
		}

		/// <summary>
		/// Convert rounds to even, so a double 2.5 becomes 2 and 3.5 becomes 4; values outside the
		/// int range throw OverflowException.
		/// </summary>
		public static int DefaultInt(this object value, object defaultValue = null)
		{
			if (value == null || value == Convert.DBNull)
			{
				return Convert.ToInt32(defaultValue);
			}

			return Convert.ToInt32(value);
		}

		public static long DefaultLong(this object value, object defaultValue = null)
		{
			if (value == null || value == Convert.DBNull)
			{
				return Convert.ToInt64(defaultValue);
			}

			return Convert.ToInt64(value);
		}

		/// <summary>
		/// A missing value with no default becomes DateTime.MinValue, which is what
		/// Convert.ToDateTime(null) returns.
		/// </summary>
		public static DateTime DefaultDateTime(this object value, object defaultValue = null)
		{
			if (value == null || value == Convert.DBNull)
			{
				return Convert.ToDateTime(defaultValue);
			}

			return Convert.ToDateTime(value);
		}

		/// <summary>
		/// A missing value with no default is false; the default also passes through Convert, so an
		/// unconvertible default throws.
		/// </summary>
		public static bool DefaultBoolean(this object value, object defaultValue = null)
		{
			if (value == null || value == Convert.DBNull)
			{
				return Convert.ToBoolean(defaultValue);
			}

			return Convert.ToBoolean(value);
		}
	}

	// Plain-call form, DefaultString(valor, padrao), for the files that import it with
	// "using static": that directive brings extension methods in only for the valor.Metodo() form.
	public static class AppDefaults
	{
		public static string DefaultString(object value, string defaultValue = "") => value.DefaultString(defaultValue);
		public static decimal DefaultDecimal(object value, object defaultValue = null) => value.DefaultDecimal(defaultValue);
		public static double DefaultDouble(object value, object defaultValue = null) => value.DefaultDouble(defaultValue);
		public static int DefaultInt(object value, object defaultValue = null) => value.DefaultInt(defaultValue);
		public static long DefaultLong(object value, object defaultValue = null) => value.DefaultLong(defaultValue);
		public static DateTime DefaultDateTime(object value, object defaultValue = null) => value.DefaultDateTime(defaultValue);
		public static bool DefaultBoolean(object value, object defaultValue = null) => value.DefaultBoolean(defaultValue);
	}
}
