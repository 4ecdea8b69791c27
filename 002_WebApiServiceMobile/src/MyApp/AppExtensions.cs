using System;

namespace MyApp
{
	public static class AppExtensions
	{
		public static string DefaultString(this object value, string defaultValue = "")
		{
			// DBNull.Value is a singleton, so this reference comparison catches database nulls;
			// anything else reaching here is converted or throws.
			if (value == null || value == Convert.DBNull)
			{
				return defaultValue;
			}

			// Only the stored value is trimmed; the default comes back as given.
			return value.ToString().Trim();
		}

		public static decimal DefaultDecimal(this object value, object defaultValue = null)
		{
			if (value == null || value == Convert.DBNull)
			{
				// The default also goes through Convert, so a string default like "0" parses with
				// the current culture, and a null default yields zero.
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

		public static int DefaultInt(this object value, object defaultValue = null)
		{
			if (value == null || value == Convert.DBNull)
			{
				return Convert.ToInt32(defaultValue);
			}

			// Fractional values round to even (2.5 gives 2), and out-of-range values throw
			// OverflowException.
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

		public static DateTime DefaultDateTime(this object value, object defaultValue = null)
		{
			if (value == null || value == Convert.DBNull)
			{
				return Convert.ToDateTime(defaultValue);
			}

			return Convert.ToDateTime(value);
		}

		public static bool DefaultBoolean(this object value, object defaultValue = null)
		{
			if (value == null || value == Convert.DBNull)
			{
				return Convert.ToBoolean(defaultValue);
			}

			return Convert.ToBoolean(value);
		}
	}
}
