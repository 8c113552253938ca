/*
 * Formats nullable amounts with Danish number grouping and decimals, and nullable dates as
 * day-month-year with dashes; null gives an empty string.
 */
using System;
using System.Globalization;

namespace KonvBririZaToolbox.Generel
{
	public class StringHelper
	{
		public static string ToBoligBelobString(double? belob)
		{
			if (belob == null) return string.Empty;

			var culture = CultureInfo.CreateSpecificCulture("da-DK");

			return belob?.ToString("N", culture);
		}

		public static string ToBoligDatoString(DateTime? dato)
		{
			if (dato == null) return string.Empty;
			return dato?.ToString("dd-MM-yyyy");
		}
	}
}
