/*
 * Adds string extensions that cut text to a maximum length, remove every occurrence of a given
 * substring, and return the text after the first dot minus the final character.
 */
using System;

namespace WebApiServiceMobile.Models.Util
{
	public static class StringExtensions
	{
		public static string LimitLength(this string source, int maxLength)
		{
			if (source.Length <= maxLength)
				return source;

			return source.Substring(0, maxLength);
		}

		public static string RemoveDataHora(this string source, string dataHora)
		{
			if (!String.IsNullOrEmpty(dataHora))
			{
				return source.Replace(dataHora, String.Empty);
			}

			return source;
		}

		public static string ExtrairNomeVariavel(this string variavel)
		{
			return variavel.Substring(
				variavel.IndexOf(".") + 1,
				variavel.Length - variavel.IndexOf(".") - 2);
		}
	}
}
