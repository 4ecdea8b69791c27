/*
 * Supplies the Visual Basic string conversions compiled into this assembly. ToString(object) first
 * unwraps an enum to its underlying integer, then dispatches on the runtime type to a typed
 * overload. Those overloads format numbers and dates with the current culture, while booleans use
 * the fixed True and False strings.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Runtime.CompilerServices;
using Microsoft.VisualBasic;

namespace Microsoft.VisualBasic.CompilerServices
{
    [
    Microsoft.VisualBasic.Embedded(),
    EditorBrowsable(EditorBrowsableState.Never),
    DebuggerNonUserCode(),
    ]
    internal sealed class Conversions
    {
        /// <summary>
        /// The private constructor leaves only static members.
        /// </summary>
        private Conversions() { }

        /// <summary>
        /// Unboxes the enum as its underlying integral type, so an enum based on byte comes back as
        /// a boxed byte and later prints as a number, not a name. A non-enum argument throws from
        /// Enum.GetUnderlyingType.
        /// </summary>
        private static object GetEnumValue(object Value)
        {
            Type enumDecl = Enum.GetUnderlyingType(Value.GetType());

            if (enumDecl.Equals(typeof(sbyte)))
            {
                return ((sbyte)Value);
            }
            else if (enumDecl.Equals(typeof(byte)))
            {
                return ((byte)Value);
            }
            else if (enumDecl.Equals(typeof(short)))
            {
                return ((short)Value);
            }
            else if (enumDecl.Equals(typeof(ushort)))
            {
                return ((ushort)Value);
            }
            else if (enumDecl.Equals(typeof(int)))
            {
                return ((int)Value);
            }
            else if (enumDecl.Equals(typeof(uint)))
            {
                return ((uint)Value);
            }
            else if (enumDecl.Equals(typeof(long)))
            {
                return ((long)Value);
            }
            else if (enumDecl.Equals(typeof(ulong)))
            {
                return ((ulong)Value);
            }
            else
            {
                throw new InvalidCastException();
            }
        }

        /// <summary>
        /// Integer overloads use the default format of the current culture.
        /// </summary>
        public static string ToString(int Value)
        {
            return Value.ToString();
        }

        [CLSCompliant(false)]
        public static string ToString(uint Value)
        {
            return Value.ToString();
        }

        public static string ToString(long Value)
        {
            return Value.ToString();
        }

        [CLSCompliant(false)]
        public static string ToString(ulong Value)
        {
            return Value.ToString();
        }

        public static string ToString(float Value)
        {
            return Value.ToString();
        }

        /// <summary>
        /// The general format follows the current culture, so 1.5 prints as 1,5 under a culture
        /// with a comma decimal separator.
        /// </summary>
        public static string ToString(double Value)
        {
            return Value.ToString("G");
        }

        /// <summary>
        /// Chooses what to print from what the value carries. A value with no date part, where
        /// total ticks equal time-of-day ticks, prints only the time; for example,
        /// DateTime.MinValue gives 0 equal to 0. A value at exactly midnight prints only the short
        /// date, and anything else prints both.
        /// </summary>
        public static string ToString(DateTime Value)
        {
            long TimeTicks = Value.TimeOfDay.Ticks;

            // The second test treats the OLE Automation base date as time-only as well.
            if (TimeTicks == Value.Ticks || (Value.Year == 1899 && Value.Month == 12 && Value.Day == 30))
            {
                return Value.ToString("T");
            }
            else if (TimeTicks == 0L)
            {
                return Value.ToString("d");
            }
            else
            {
                return Value.ToString("G");
            }
        }

        /// <summary>
        /// G keeps a decimal's scale, so 1.50m prints as 1.50 rather than 1.5.
        /// </summary>
        public static string ToString(decimal Value)
        {
            return Value.ToString("G");
        }

        /// <summary>
        /// Null returns null rather than "", and a string passes through unchanged. A char array
        /// becomes a string of its characters, and any other type, such as Guid, throws
        /// InvalidCastException.
        /// </summary>
        public static string ToString(object Value)
        {
            if (Value == null)
            {
                return null;
            }

            if ((Value is string))
            {
                return (string)Value;
            }

            if (Value is Enum)
            {
                // After this the value is a plain integral type, so the chain below never sees an
                // Enum.
                Value = RuntimeHelpers.GetObjectValue(GetEnumValue(RuntimeHelpers.GetObjectValue(Value)));
            }

            if (Value is bool)
            {
                return Conversions.ToString((bool)Value);
            }
            else if (Value is sbyte)
            {
                return Conversions.ToString((sbyte)Value);
            }
            else if (Value is byte)
            {
                return Conversions.ToString((byte)Value);
            }
            else if (Value is short)
            {
                return Conversions.ToString((short)Value);
            }
            else if (Value is ushort)
            {
                return Conversions.ToString((ushort)Value);
            }
            else if (Value is int)
            {
                return Conversions.ToString((int)Value);
            }
            else if (Value is uint)
            {
                return Conversions.ToString((uint)Value);
            }
            else if (Value is long)
            {
                return Conversions.ToString((long)Value);
            }
            else if (Value is ulong)
            {
                return Conversions.ToString((ulong)Value);
            }
            else if (Value is decimal)
            {
                return Conversions.ToString((decimal)Value);
            }
            else if (Value is float)
            {
                return Conversions.ToString((float)Value);
            }
            else if (Value is double)
            {
                return Conversions.ToString((double)Value);
            }
            else if (Value is char)
            {
                return Conversions.ToString((char)Value);
            }
            else if (Value is DateTime)
            {
                return Conversions.ToString((DateTime)Value);
            }
            else if (Value is char[])
            {
                return new string((char[])Value);
            }
            else
            {
                throw new InvalidCastException();
            }
        }

        /// <summary>
        /// Returns bool.TrueString or FalseString, which do not depend on culture.
        /// </summary>
        public static string ToString(bool Value)
        {
            if (Value)
            {
                return bool.TrueString;
            }
            else
            {
                return bool.FalseString;
            }
        }

        public static string ToString(byte Value)
        {
            return Value.ToString();
        }

        public static string ToString(char Value)
        {
            return Value.ToString();
        }

        /// <summary>
        /// The culture-sensitive comparison in EmbeddedOperators reads this, so it follows the
        /// thread's current culture at the moment of the call.
        /// </summary>
        internal static CultureInfo GetCultureInfo()
        {
            return CultureInfo.CurrentCulture;
        }
    }
}
