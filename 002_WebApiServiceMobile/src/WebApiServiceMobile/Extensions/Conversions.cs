/*
 * Extension that turns any object into a bool, mapping unparseable text to false.
 */
using System;

namespace WebApiServiceMobile.Extensions
{
  public static class Conversions
  {
    public static bool ToBoolean(this object obj)
    {
      try
      {
        // Null gives false, a nonzero number true, and "true"/"false" text parses
        // case-insensitively; an InvalidCastException for a type without conversion is not caught
        // here.
        return Convert.ToBoolean(obj);
      }
      catch (FormatException)
      {
        return false;
      }
    }
  }
}
